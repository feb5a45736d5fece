/*
 * Reads command-line options, downloads the URL-list and product-list XML, downloads the chosen
 * software and turns it into an installer package, and raises events at each stage for the UI to
 * handle. Initialize must run first, because it sets the language, the IniManager and the log file
 * that every later step uses. DownloadFiles stores the full target list and the still-missing
 * subset in static fields, and CreatePackage later reads both to write the setup and installer INI
 * files. Packaging builds either a self-extracting EXE (an extractor stub followed by a zip) or an
 * MSI through the WiX heat, candle and light tools, all on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Ionic.Zip;
using Microsoft.VisualBasic.FileIO;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Windows.Forms;

namespace RennoNia{
#region common module
    /// <summary>
    /// All state is static and shared by every caller, and results are reported only through the
    /// events below. Handlers attached to the package events run on a thread-pool thread, so UI
    /// code must marshal back to its own thread.
    /// </summary>
    internal static class MainModel{
        #region Variable
        #region Limit XmlSoftwareList
        /// <summary>
        /// Entries of the last list passed to DownloadFiles whose Status was not Complete.
        /// CreatePackage passes it on when it writes the installer INI file.
        /// </summary>
        private static IEnumerable<Software> downloadList;
        /// <summary>
        /// The full list last passed to DownloadFiles, completed entries included. The setup INI
        /// and installer INI writers list their entries from this field.
        /// </summary>
        private static IEnumerable<Software> targetSoftwareList;
        #endregion
        /// <summary>
        /// Set only after the URL-list XML has been deserialized and passed the version check. The
        /// product-list handler raises DownloadXmlCompleted only while this is true.
        /// </summary>
        private static bool _isXmlUrlListCompleted = false;
        /// <summary>
        /// Path of the temporary zip for the EXE package, set to the output path plus ".zip" just
        /// before the zip is saved.
        /// </summary>
        public static string tempZipPath = "";
        /// <summary>
        /// Built once, when the class is first used, under the common application data folder, with
        /// the current local time in the file name. Each run therefore writes to its own log file.
        /// </summary>
        private static string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Lorvolin\\ScannerSoftwareDownloadTool\\log\\ScSwDlToolLog_" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
        #endregion
        #region Event
        #region XmlData events
        /// <summary>
        /// Raised by the XML download chain: Completed after both lists load, Error on any download
        /// or parse failure, NeedUpdate when an XML major version is newer than this program's.
        /// </summary>
        public static event Action DownloadXmlCompleted;
        public static event Action DownloadXmlError;
        public static event Action DownloadXmlNeedUpdate;
        #endregion
        #region Software events
        /// <summary>
        /// Not raised in this class directly: DownloadFiles copies whatever handlers these events
        /// hold at that moment onto the HttpManager that performs the downloads.
        /// </summary>
        public static event Action<Software> DownloadSoftwareCompleted;
        public static event Action<Software> DownloadSoftwareStart;
        public static event Action<long> DownloadEachFileCompleted;
        public static event Action DownloadAllFilesCompleted;
        public static event Action DownloadFileError;
        #endregion
        #region Package events
        /// <summary>
        /// A property, not an event, so a single handler set here is attached to the zip's
        /// SaveProgress while the EXE package is being written.
        /// </summary>
        public static EventHandler<SaveProgressEventArgs> CreatePackageProcess { get; set; }
        /// <summary>
        /// Carries a percentage: 50 to 100 while the zip is appended to the EXE, and 30, 50 and 100
        /// after the heat, candle and light steps of an MSI build.
        /// </summary>
        public static event Action<int> CreateSfx;
        public static event Action<string> CreatePackageCompleted;
        public static event Action<string, Exception> CreatePackageError;
        #endregion
        #region Exception
        public static event Action<Exception> FileAccessError;
        #endregion
        #endregion
        #region Property
        public static string LogPath { get { return logPath; } }
        public static XmlUrlList XmlUrlList { get; private set; }
        public static XmlProductList XmlProductList { get; private set; }
        public static IniManager IniManager { get; private set; }
        /// <summary>
        /// Defaults to the current culture's LCID and can be replaced by "/lcid=&lt;number&gt;". It
        /// selects the language of the IniManager built at the end of Initialize.
        /// </summary>
        public static int Lcid { get; set; }
        public static string SetupDir { get; set; }
        public static string UninstallDir { get; set; }
        public static bool NoNetwork { get; set; }
        public static bool AllSelectable { get; set; }
        public static string MsiName { get; set; }
        #endregion
        #region static method
        /// <summary>
        /// Resets the flags, reads the command line, then builds the localized IniManager and
        /// creates the log file if it is missing. A bad argument throws ArgumentException before
        /// the log file is created.
        /// </summary>
        public static void Initialize(){
            NoNetwork = false;
            AllSelectable = false;
            Lcid = CultureInfo.CurrentCulture.LCID;
            string[] args = Environment.GetCommandLineArgs();
            string cmd = String.Join(" ", args);
            WriteLog(cmd);
            // Each argument is split on '='. Arguments without a known key, such as the program
            // path in args[0], are skipped, and only the text between the first and second '=' is
            // used as the value.
            foreach (string str in args){
                string[] strSplit = str.Split('=');
                int tempLcid;
                switch (strSplit[0]){
                    case "/lcid":
                        tempLcid = 1033;
                        if (strSplit.Length == 1){
                            // The culture is not settled yet, so the IniManager is built without
                            // one, only to look up a localized message for the exception.
                            IniManager = new IniManager("..\\Common\\Languages");
                            throw new ArgumentException(IniManager["Exception", "ErrorInvalidArgument"]);
                        }
                        break;
                    case "/setup":
                        if (strSplit.Length == 1){
                            IniManager = new IniManager("..\\Common\\Languages");
                            throw new ArgumentException(IniManager["Exception", "ErrorInvalidArgument"]);
                        }
                        // "/setup=<dir>" is accepted only if that folder holds Setup.bat.
                        // CreatePackage later copies the whole folder into the package as "Bat".
                        SetupDir = strSplit[1];
                        string setupBatPath = Path.Combine(SetupDir, "Setup.bat");
                        if (!File.Exists(setupBatPath)){
                            IniManager = new IniManager("..\\Common\\Languages");
                            throw new ArgumentException(IniManager["Exception", "ErrorNotExistSetupBat"]);
                        }
                        continue;
                    case "/afteruninstall":
                        if (strSplit.Length == 1){
                            IniManager = new IniManager("..\\Common\\Languages");
                            throw new ArgumentException(IniManager["Exception", "ErrorInvalidArgument"]);
                        }
                        UninstallDir = strSplit[1];
                        string uninstallBatPath = Path.Combine(UninstallDir, "uninstall.bat");
                        if (!File.Exists(uninstallBatPath)){
                            IniManager = new IniManager("..\\Common\\Languages");
                            throw new ArgumentException(IniManager["Exception", "ErrorNotExistUninstallBat"]);
                        }
                        continue;
                    case "/nonetwork":
                        NoNetwork = true;
                        continue;
                    case "/allselectable":
                        AllSelectable = true;
                        continue;
                    case "/msiname":
                        if (strSplit.Length == 1){
                            IniManager = new IniManager("..\\Common\\Languages");
                            throw new ArgumentException(IniManager["Exception", "ErrorInvalidArgument"]);
                        }
                        MsiName = strSplit[1];
                        continue;
                    default:
                        continue;
                }
                // Only "/lcid" reaches this point, because every other case either continues or
                // throws. A value that does not parse as an integer leaves Lcid at the current
                // culture's LCID.
                if (!Int32.TryParse(strSplit[1], out tempLcid))
                    continue;

                Lcid = tempLcid;
            }

            // Rebuilt with the final language. An LCID with no matching culture makes the
            // CultureInfo constructor throw here.
            IniManager = new IniManager("..\\Common\\Languages", new CultureInfo(Lcid));

            // Create logfile
            try{
                // Failures are swallowed, so a log folder that cannot be created only means
                // WriteLog calls fail silently.
                if (!Directory.Exists(Path.GetDirectoryName(logPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));

                if (!File.Exists(logPath))
                    File.Create(logPath).Dispose();
            }catch{
                /*NOP*/
            }
        }

        /// <summary>
        /// Returns right after queuing the work, so its "[END]" line can be logged before any
        /// download runs. The result arrives later as DownloadXmlCompleted, DownloadXmlError or
        /// DownloadXmlNeedUpdate.
        /// </summary>
        public static void DownloadXmlData(){
            WriteLog("Application is for .NET Framework : " + RennoNia.Properties.Settings.Default.DotNetVersion);
            WriteLog(MethodInfo.GetCurrentMethod().Name);
            ThreadPool.QueueUserWorkItem(state =>{
                try{
                    using (HttpManager httpManager = new HttpManager()){
                        WriteLog("Download URL list xml file");
                        httpManager.OpenReadCompleted += (s, e) =>{
                            if (e.Error == null){
                                WriteLog("Downloaded URL list xml file successfully");
                                XmlSerializer serializer = new XmlSerializer(typeof(XmlUrlList));
                                try{
                                    XmlUrlList = (XmlUrlList)serializer.Deserialize(e.Result);
                                    FileVersionInfo selfVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                                    // Only the part before the first '.' is compared with the
                                    // major file version of the running assembly. For example, an
                                    // XML version of "3.1" against file version 2.x raises
                                    // NeedUpdate and stops the chain; a version such as "x.1"
                                    // throws here and ends in DownloadXmlError.
                                    int xmlVersion = Int32.Parse(XmlUrlList.Version.Split('.').First());
                                    if (xmlVersion > selfVersion.FileMajorPart){
                                        WriteLog("New version available");
                                        OnDownloadXmlNeedUpdate();
                                    }else{
                                        WriteLog("Deserialized URL list xml successfully");
                                        // The flag is set before the product list is requested, so
                                        // the product-list handler sees it when it checks whether
                                        // both lists are ready.
                                        _isXmlUrlListCompleted = true;
                                        DownloadProductListXml();
                                    }
                                }catch (Exception ex){
                                    WriteLog("<<ERROR>> XML file deserialize failed : " + ex.Message);
                                    // A parse or version-format failure reports DownloadXmlError,
                                    // as a failed HTTP request does.
                                    OnDownloadXmlError();
                                }
                            }else{
                                WriteLog("<<ERROR>> XML file download failed");
                                OnDownloadXmlError();
                            }
                        };

                        // Both XML files are read from the same ServerUrl setting, under "/xml/".
                        string downloadUrl = Properties.Settings.Default.ServerUrl + "/xml/XmlUrlList.xml";

                        WriteLog("Download XMLUrlList");
                        httpManager.OpenReadAsync(new Uri(downloadUrl));
                    }
                }catch (WebException webEx){
                    WriteLog("<<ERROR>> " + webEx.Message);
                    OnDownloadXmlError();
                }catch (Exception ex){
                    WriteLog("<<ERROR>> " + ex.Message);
                    OnDownloadXmlError();
                }
            });
            WriteLog("[END]---" + MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Second step of the chain, started only by the URL-list handler after that list loads. It
        /// uses the same version rule and the same error paths as the first step.
        /// </summary>
        private static void DownloadProductListXml(){
            try{
                using (HttpManager httpManager = new HttpManager()){
                    WriteLog("Download Product list xml file");
                    httpManager.OpenReadCompleted += (s, e) =>{
                        if (e.Error == null){
                            WriteLog("Downloaded Product list xml file successfully");
                            XmlSerializer serializer = new XmlSerializer(typeof(XmlProductList));
                            try{
                                XmlProductList = (XmlProductList)serializer.Deserialize(e.Result);
                                FileVersionInfo selfVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                                int xmlVersion = Int32.Parse(XmlProductList.Version.Split('.').First());
                                if (xmlVersion > selfVersion.FileMajorPart){
                                    WriteLog("New version available");
                                    OnDownloadXmlNeedUpdate();
                                }else{
                                    WriteLog("Deserialized Product list xml successfully");
                                    // Completion is raised only here, after both lists have loaded
                                    // and passed the version check.
                                    if (_isXmlUrlListCompleted){
                                        OnDownloadXmlCompleted();
                                    }
                                }
                            }catch (Exception ex){
                                WriteLog("<<ERROR>> XML file deserialize failed : " + ex.Message);
                                OnDownloadXmlError();
                            }
                        }else{
                            WriteLog("<<ERROR>> XML file download failed");
                            OnDownloadXmlError();
                        }
                    };

                    string downloadUrl = Properties.Settings.Default.ServerUrl + "/xml/XmlProductList.xml";

                    WriteLog("Download XMLProductList");
                    httpManager.OpenReadAsync(new Uri(downloadUrl));
                }
            }catch (WebException webEx){
                WriteLog("<<ERROR>> " + webEx.Message);
                OnDownloadXmlError();
            }catch (Exception ex){
                WriteLog("<<ERROR>> " + ex.Message);
                OnDownloadXmlError();
            }
        }

        /// <summary>
        /// Prepares the download folder, records which entries still need downloading, and hands
        /// them to HttpManager, whose events report progress. A folder error is reported through
        /// FileAccessError and stops the method before any download starts.
        /// </summary>
        public static void DownloadFiles(IEnumerable<Software> softwareList, string downloadFolder, PackageType packageType){
            WriteLog(MethodInfo.GetCurrentMethod().Name);
            // Continuous plus SystemRequired asks Windows not to put the system to sleep while
            // this thread's setting stays in effect, so long downloads are not cut off.
            SetThreadExecutionState(ExecutionState.SystemRequired | ExecutionState.Continuous);

            try{
                if (!Directory.Exists(downloadFolder)){
                    Directory.CreateDirectory(downloadFolder);
                    // A newly created folder is hidden. For an MSI package its parent folder is
                    // hidden as well. A folder that already exists keeps its attributes.
                    File.SetAttributes(downloadFolder, FileAttributes.Hidden);
                    if (packageType == PackageType.Msi){
                        File.SetAttributes(Directory.GetParent(downloadFolder).ToString(), FileAttributes.Hidden);
                    }
                }
            }catch (Exception ex){
                WriteLog("<<ERROR>> " + ex.Message);
                if (FileAccessError != null){
                    FileAccessError(ex);
                }
                return;
            }

            // Entries already marked Complete are kept in the target list for the INI files but
            // left out of the download. ToList takes a snapshot, so later changes to Status do not
            // change downloadList.
            targetSoftwareList = softwareList;
            var downloadTarget = softwareList.Where(software => software.Status != DownloadStatus.Complete);
            downloadList = downloadTarget.ToList();

            using (HttpManager httpManager = new HttpManager()){
                // Adding an event's delegate copies its handler list as it is now. A handler
                // attached to MainModel after this call is not forwarded, and an event with no
                // handlers adds nothing.
                httpManager.DownloadSoftwareCompleted += DownloadSoftwareCompleted;
                httpManager.DownloadAllFilesCompleted += DownloadAllFilesCompleted;
                httpManager.DownloadSoftwareStart += DownloadSoftwareStart;
                httpManager.DownloadEachFileCompleted += DownloadEachFileCompleted;
                httpManager.DownloadFileError += DownloadFileError;
                httpManager.DownloadSoftwareAsync(downloadList.ToList(), downloadFolder);
            }
            WriteLog("[END]---" + MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Writes the INI files and copies the bat folders synchronously. Any error there raises
        /// CreatePackageError and returns; otherwise the archive or MSI is built on a thread-pool
        /// thread that ends with CreatePackageCompleted or CreatePackageError. Both events carry
        /// the output path.
        /// </summary>
        public static void CreatePackage(string targetFolder, string destinationFolder, XmlProduct product, XmlSuffix suffix, PackageType packageType, bool isOptionCD = false){
            WriteLog(MethodInfo.GetCurrentMethod().Name);

            string extension = "";
            switch (packageType){
                case PackageType.Exe: extension = ".exe"; break;
                case PackageType.Msi: extension = ".msi"; break;
                default: extension = ".exe"; break;
            }
            string defaultFileName = "ScanSoftSetup_" + product.ProductName.Trim() + extension;
            string downloadPath = Path.Combine(destinationFolder, defaultFileName);
            int i = 1;
            // An existing file is never overwritten. If "ScanSoftSetup_X.exe" and
            // "ScanSoftSetup_X_001.exe" both exist, the loop stops at "ScanSoftSetup_X_002.exe".
            while (File.Exists(downloadPath)){
                defaultFileName = "ScanSoftSetup_" + product.ProductName.Trim() + string.Format("_{0:000}", i) + extension;
                downloadPath = Path.Combine(destinationFolder, defaultFileName);
                i++;
            }
            string exeToGenerate = destinationFolder + "\\" + defaultFileName;

            try{
                if (!isOptionCD){
                    if (!Directory.Exists(targetFolder)){
                        Directory.CreateDirectory(targetFolder);
                    }
                    string iniPath = targetFolder + "\\setup.ini";
                    string setupIniPath = targetFolder + "\\AutoSetup\\setupfiles.ini";
                    // The code page comes from the language INI and is used both as the encoding
                    // of every generated INI file and as a value written into setup.ini.
                    int codepage = int.Parse(IniManager["IniData", "CodePage"]);
                    string noNetworkMode = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Lorvolin\\ScannerSoftwareDownloadTool\\NoNetworkMode.txt";
                    string silentMode = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Lorvolin\\ScannerSoftwareDownloadTool\\SilentMode.txt";
                    // The marker file only turns NoNetwork on. Because the property is static, it
                    // stays on for later packages in the same run.
                    if (File.Exists(noNetworkMode)){
                        NoNetwork = true;
                    }

                    // Silent mode comes from a marker file and applies only to EXE packages.
                    bool silent = File.Exists(silentMode) && packageType != PackageType.Msi;

                    CreateSetupIniFile(iniPath, codepage, targetSoftwareList, silent);
                    if (packageType == PackageType.Msi){
                        var wixIni = targetFolder + "\\WiX\\setup.ini";
                        CreateSetupIniFile(wixIni, codepage, targetSoftwareList, silent);
                    }

                    // Receives downloadList and the product's installer settings. The Connection
                    // and ImageSrc lines are left out when NoNetwork is set, and the MSI-only
                    // options are written for MSI packages.
                    CreateInstallerIniFile(setupIniPath, targetFolder, codepage, downloadList, product, suffix, NoNetwork, packageType == PackageType.Msi);
                }else{
                    //OptionCD
                    WriteLog("OptionCD selected!  Model : " + product.ProductName);
                    // The option-CD path writes no setup.ini. SS092 gets only an OCR option.ini at
                    // the folder root, while SS094 to SS097 get it under "OCREngine" plus the two
                    // MSI option lines appended to an existing INI, whose path depends on the
                    // product code.
                    if (product.ProductCode == "SS092"){
                        var iniPath = Path.Combine(targetFolder, "option.ini");
                        var codepage = int.Parse(IniManager["IniData", "CodePage"]);
                        CreateOcrIniFile(iniPath, codepage, suffix.OCROption);
                    }
                    if (product.ProductCode == "SS094" || product.ProductCode == "SS095" || product.ProductCode == "SS096" || product.ProductCode == "SS097"){
                        var iniPath = Path.Combine(targetFolder, "OCREngine");
                        iniPath = Path.Combine(iniPath, "option.ini");
                        var codepage = int.Parse(IniManager["IniData", "CodePage"]);
                        CreateOcrIniFile(iniPath, codepage, suffix.OCROption);

                        var setupIniPath = "";
                        if (product.ProductCode == "SS094" || product.ProductCode == "SS097"){
                            setupIniPath = targetFolder + "\\ServerOptionSetup\\serverOption.ini";
                        }else{
                            setupIniPath = targetFolder + "\\AutoSetup\\setupfiles.ini";
                        }
                        AppendMsiOptions(setupIniPath, codepage);
                    }
                }
                // Copies the folders given by "/setup" and "/afteruninstall" into the package, so
                // they end up inside the built archive or MSI.
                if (!string.IsNullOrEmpty(SetupDir)){
                    FileSystem.CopyDirectory(SetupDir, Path.Combine(targetFolder, "Bat"));
                }
                if (!string.IsNullOrEmpty(UninstallDir)){
                    FileSystem.CopyDirectory(UninstallDir, Path.Combine(targetFolder, "UninstallBat"));
                }
            }catch (AccessViolationException ex) {
                WriteLog("<<ERROR>> " + ex.Message);
                if (CreatePackageError != null){
                    CreatePackageError(exeToGenerate, ex);
                }
                return;
            }catch (Exception ex){
                WriteLog("<<ERROR>> " + ex.Message);
                if (CreatePackageError != null){
                    CreatePackageError(exeToGenerate, ex);
                }
                return;
            }

            // Everything in this delegate runs on a pool thread, so it must report only through
            // events. Any other package type is neither built nor reported as failed, and it still
            // reaches CreatePackageCompleted.
            ThreadPool.QueueUserWorkItem(delegate{
                try{
                    switch (packageType){
                        case PackageType.Exe:
                            using (ZipFile zip = new ZipFile(Encoding.UTF8)){//Unicode
                                tempZipPath = exeToGenerate + ".zip";
                                if (CreatePackageProcess != null){
                                    zip.SaveProgress += CreatePackageProcess;
                                }
                                // The whole target folder is added. For MSI builds the WiX sources
                                // sit inside that folder too, but they are used only by the MSI
                                // branch.
                                zip.AddDirectory(targetFolder);
                                byte[] buf = new byte[4000];
                                int readSize = 1;
                                Stream output;
                                // The output starts as a byte copy of UnZipSfx.exe, copied in
                                // 4000-byte blocks. The zip is saved to the temporary path while
                                // this stream stays open, so its bytes can be appended after the
                                // stub.
                                using (output = File.Open(exeToGenerate, FileMode.Create)){
                                    using (Stream exe = File.Open("..\\Common\\UnZipSfx.exe", FileMode.Open)){
                                        while (readSize != 0){
                                            readSize = exe.Read(buf, 0, buf.Length);
                                            if (readSize != 0){
                                                output.Write(buf, 0, readSize);
                                            }
                                        }
                                        zip.Save(exeToGenerate + ".zip");
                                    }

                                    readSize = 1;
                                    long value = 0;
                                    Stream zipStream;
                                    using (zipStream = File.Open(tempZipPath, FileMode.Open)){
                                        while (readSize != 0){
                                            readSize = zipStream.Read(buf, 0, buf.Length);
                                            if (readSize != 0){
                                                output.Write(buf, 0, readSize);
                                                value = value + readSize;
                                                // Appending covers the upper half of the progress
                                                // range. For an 8000-byte zip, the first 4000-byte
                                                // block gives 4000*50/8000+50 = 75, and the last
                                                // gives 100.
                                                long per = value * 50 / zipStream.Length + 50;
                                                if (CreateSfx != null){
                                                    CreateSfx((int)per);
                                                }
                                            }
                                        }
                                    }

                                    // The temporary zip is deleted only after a successful append.
                                    // If an exception is thrown first, it is left on disk.
                                    File.Delete(tempZipPath);
                                }
                            }
                            break;
                        case PackageType.Msi:
                            // The WiX tools are found relative to the application base directory,
                            // not the working directory. The EXE branch, by contrast, opens
                            // "..\Common\UnZipSfx.exe" relative to the working directory.
                            string appDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');

                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            Process process;
                            startInfo.CreateNoWindow = true;
                            startInfo.UseShellExecute = false;

                            startInfo.FileName = appDir + @"\..\Common\WiX\heat.exe";
                            // heat harvests every file under targetFolder into SampleGroup.wxs,
                            // under directory ref LorvolinDir. -gg generates component GUIDs, and
                            // -var var.dir writes source paths as $(var.dir), which candle fills
                            // from -ddir below.
                            startInfo.Arguments = "dir \"" + targetFolder + "\" -dr LorvolinDir -cg SampleGroup -out \"" + targetFolder + "\\WiX\\SampleGroup.wxs\" -gg -var var.dir";
                            startInfo.RedirectStandardOutput = true;
                            using (process = Process.Start(startInfo)){
                                // Only standard output is redirected. It is read to its end before the
                                // wait, so a tool that writes more than the pipe holds is not blocked,
                                // and it is the exception text when the tool fails.
                                string result = process.StandardOutput.ReadToEnd();
                                process.WaitForExit();
                                if (process.ExitCode != 0){
                                    throw new WiXException(result);
                                }
                            }

                            // The same ProcessStartInfo is reused for each tool, so the hidden
                            // window and the redirected output set for heat also apply to candle
                            // and light.
                            if (CreateSfx != null){
                                CreateSfx(30);
                            }

                            #region Set MsiName
                            // The default is stored back into the static MsiName, so it also
                            // applies to later packages in this run.
                            if (String.IsNullOrEmpty(MsiName)){
                                MsiName = "Lorvolin Document Scanner Software";
                            }
                            #endregion

                            startInfo.FileName = appDir + @"\..\Common\WiX\candle";
                            // The language and code page come from the language INI, and -ddir
                            // supplies the $(var.dir) paths written by heat. Double quotes are
                            // stripped from the product name so they cannot end the quoted -dname
                            // value early.
                            startInfo.Arguments = "-dlang=" + IniManager["IniData", "LcID"] + 
                                                  " \"" + targetFolder + "\\WiX\\*.wxs\" -ddir=\"" + targetFolder + 
                                                  "\" -out \"" + targetFolder + "\\WiX\\\\\" -dcode=" + IniManager["IniData", "CodePage"] + 
                                                  " -dname=\"" + MsiName.Replace("\"", "") + "\"";
                            using (process = Process.Start(startInfo)){
                                string result = process.StandardOutput.ReadToEnd();
                                process.WaitForExit();
                                if (process.ExitCode != 0){
                                    throw new WiXException(result);
                                }
                            }
                            if (CreateSfx != null){
                                CreateSfx(50);
                            }

                            // Links every wixobj in the WiX folder into the uniquely named
                            // downloadPath. -spdb skips writing a .wixpdb file.
                            startInfo.FileName = appDir + @"\..\Common\WiX\light.exe";
                            startInfo.Arguments = "\"" + targetFolder + "\\WiX\\*wixobj\" -spdb -o \"" + downloadPath + "\"";
                            using (process = Process.Start(startInfo)){
                                string result = process.StandardOutput.ReadToEnd();
                                process.WaitForExit();

                                // 100 is reported before the exit code is checked, so a failing
                                // link still shows full progress just before CreatePackageError is
                                // raised.
                                if (CreateSfx != null){
                                    CreateSfx(100);
                                }

                                if (process.ExitCode != 0){
                                    throw new WiXException(result);
                                }
                            }
                            break;
                    }
                }catch (ZipException ex){
                    WriteLog("<<ERROR>> " + ex.Message);
                    if (CreatePackageError != null){
                        CreatePackageError(exeToGenerate, ex);
                    }
                    return;
                }catch (UnauthorizedAccessException ex){
                    WriteLog("<<ERROR>> " + ex.Message);
                    if (CreatePackageError != null){
                        CreatePackageError(exeToGenerate, ex);
                    }
                    return;
                }catch (WiXException ex){
                    WriteLog("<<ERROR>> " + ex.Message);
                    if (CreatePackageError != null){
                        CreatePackageError(exeToGenerate, ex);
                    }
                    return;
                }catch (Exception ex){
                    WriteLog("<<ERROR>> " + ex.Message);
                    if (CreatePackageError != null){
                        CreatePackageError(exeToGenerate, ex);
                    }
                    return;
                }

                // The path passed here is the same as downloadPath for both package types.
                if (CreatePackageCompleted != null){
                    CreatePackageCompleted(exeToGenerate);
                }
            }, null);
        }

        /// <summary>
        /// installer用iniファイルを作成するメソッド
        /// </summary>
        /// <param name="filePath">パッケージ化するプロダクトのinstaller用iniファイルパス</param>
        /// <param name="codepage">コードページ番号</param>
        private static void CreateInstallerIniFile(string filePath, string targetFolder, int codepage, IEnumerable<Software> softwareList, XmlProduct product, XmlSuffix suffix, bool noNetworkMode = false, bool msi = false){
            WriteLog(MethodInfo.GetCurrentMethod().Name);

            using (StreamWriter file = new StreamWriter(filePath, false, Encoding.GetEncoding(codepage))){
                //Set File path
                file.WriteLine("[Install Setup Files]");
                // Lists every entry of the stored target list, completed ones included, except the
                // Root, AutoSetup and WiX entries, which are the installer framework itself.
                foreach (Software software in targetSoftwareList){
                    if (software.XmlSoftware.SoftwareCode == "Root" || software.XmlSoftware.SoftwareCode == "AutoSetup" || software.XmlSoftware.SoftwareCode == "WiX") continue;
                    // Only the first folder of SetupFile is kept by default, so an entry such as
                    // "Driver\setup.exe" is written as "PATH=Driver".
                    string setupFile = software.XmlSoftware.SetupFile.Split('\\').First();
                    // ManualSetup keeps its full SetupFile path and gets its own setupfiles.ini
                    // inside its first folder, which names the manual that matches the current
                    // language.
                    if(software.XmlSoftware.SoftwareCode == "ManualSetup"){
                        string manualIniPath = targetFolder + "\\" + setupFile + "\\setupfiles.ini";
                        setupFile = software.XmlSoftware.SetupFile;
                        CreateManualIniFile(manualIniPath, codepage, software.XmlSoftwareManual);
                    }
                    if (software.XmlSoftware.SoftwareCode == "OCREngine"){
                        var iniPath = Path.Combine(targetFolder, setupFile);
                        iniPath = Path.Combine(iniPath, "option.ini");
                        CreateOcrIniFile(iniPath, codepage, suffix.OCROption);
                    }
                    // MCD and UserUtility get " /silent" and ICP gets " /silent_ex" appended to
                    // the PATH value. These switches are passed on to those installers.
                    if (software.XmlSoftware.SoftwareCode == "MCD" ||
                        software.XmlSoftware.SoftwareCode == "UserUtility"){
                        setupFile += " /silent";
                    }
                    if (software.XmlSoftware.SoftwareCode == "ICP"){
                        setupFile += " /silent_ex";
                    }
                    // ISIS keeps two path levels: for "ISIS\Driver\setup.exe" the line becomes
                    // "PATH=ISIS\Driver".
                    if (software.XmlSoftware.SoftwareCode == "ISIS"){
                        setupFile = setupFile + "\\" + software.XmlSoftware.SetupFile.Split('\\')[1];
                    }
                    file.WriteLine("PATH=" + setupFile);
                }

                // Connection is written as a raw line, so its text must already be in INI form.
                // ImageSrc is written as a key.
                if (!noNetworkMode){
                    //Set internet connection
                    if (!string.IsNullOrEmpty(product.InstallerInfo.Connection)){
                        file.WriteLine(product.InstallerInfo.Connection);
                    }
                    //Set Image source when updating new software version
                    if (!string.IsNullOrEmpty(product.InstallerInfo.ImageSrc)){
                        file.WriteLine("ImageSrc="+product.InstallerInfo.ImageSrc);
                    }
                }

                // The same two lines that AppendMsiOptions adds on the option-CD path.
                if (msi){
                    file.WriteLine("noRestart");
                    file.WriteLine("noInstallVCRedist");
                }
            }
        }

        /// <summary>
        /// Manualファイルのコンポネント番号からiniファイル作成
        /// </summary>
        /// <param name="filePath">生成するini名(フルパス)</param>
        /// <param name="codepage">コードページ</param>
        /// <param name="manual">Manual</param>
        private static void CreateManualIniFile(string filePath, int codepage, XmlSoftware manual){
            WriteLog(MethodInfo.GetCurrentMethod().Name);

            using (StreamWriter manualinifile = new StreamWriter(filePath, false, Encoding.GetEncoding(codepage))){
                string manualPath = "";
                string langKey = "";

                // The low byte of an LCID is its primary language ID: 1041 (0x411) gives 0x11,
                // which is "-j", and 1033 (0x409) gives 0x09, which is "-e". This uses the current
                // culture, not the Lcid property.
                switch (CultureInfo.CurrentCulture.LCID & 0xFF){
                    case 0x04: langKey = "-c"; break;/*Chinese*/
                    case 0x09: langKey = "-e"; break;/*English*/
                    case 0x0c: langKey = "-f"; break;/*French*/
                    case 0x07: langKey = "-g"; break;/*German*/
                    case 0x10: langKey = "-i"; break;/*Italian*/
                    case 0x11: langKey = "-j"; break;/*Japanese*/
                    case 0x12: langKey = "-k"; break;/*Korean*/
                    case 0x16: langKey = "-ptb"; break;/*Portuguese*/
                    case 0x19: langKey = "-r"; break;/*Russian*/
                    case 0x0a: langKey = "-s"; break;/*Spanish*/
                    case 0x1f: langKey = "-t"; break;/*Turkish*/
                    default: langKey = "-e"; break;/*Other language*/
                }
                // File names are matched by substring, and the first match in FileList order wins.
                var manualSoftwareSelect = manual.FileList.Where(m => m.FileName.Contains(langKey)).Select(m => m.FileName);
                var manualSoftwareSelectEng = manual.FileList.Where(m => m.FileName.Contains("-e")).Select(m => m.FileName);

                // With no match for the language, the first "-e" file is used. If that is missing
                // too, First throws InvalidOperationException, which reaches CreatePackage's catch
                // and becomes CreatePackageError.
                if (manualSoftwareSelect.Count() != 0)
                    manualPath = manualSoftwareSelect.First();
                else
                    manualPath = manualSoftwareSelectEng.First();

                manualinifile.WriteLine("[Manual Setup Files]");
                manualinifile.WriteLine("PATH=" + manualPath);
            }
        }

        /// <summary>
        /// SetupファイルをSetupIniに登録するメソッド
        /// </summary>
        private static void CreateSetupIniFile(string filePath, int codepage, IEnumerable<Software> targetSoftwareList, bool silentMode = false){
            WriteLog(MethodInfo.GetCurrentMethod().Name);

            // Overwrites the file. It writes the code page, an optional SilentMode flag, localized
            // messages, then one section per software keyed by SoftwareCode with its name and
            // version.
            using (StreamWriter file = new StreamWriter(filePath, false, Encoding.GetEncoding(codepage))){
                file.WriteLine("[IniData]");
                file.WriteLine("Codepage=" + codepage);//output for codepage
                if (silentMode)
                    file.WriteLine("SilentMode=1");

                file.WriteLine("[Message]");
                file.WriteLine("Message=" + IniManager["InstallPackage", "Message"]);
                file.WriteLine("UninstallMessage=" + IniManager["InstallPackage", "UninstallMessage"]);

                foreach (Software software in targetSoftwareList){
                    file.WriteLine("[" + software.XmlSoftware.SoftwareCode + "]");
                    file.WriteLine("Name=" + software.Name);
                    file.WriteLine("Version=" + software.XmlSoftware.Version);
                }
            }
        }

        private static void CreateOcrIniFile(string filePath, int codepage, XmlOCROption ocrOption){
            WriteLog(MethodInfo.GetCurrentMethod().Name);

            using (StreamWriter file = new StreamWriter(filePath, false, Encoding.GetEncoding(codepage))){
                file.WriteLine("[Option]");
                int license = 0;
                // LICENSE is a bit sum: OfficeOutput is 4, MultiZoneOCR is 2 and Barcode is 1.
                // Office output plus barcode gives LICENSE=5, and no options gives 0.
                if (ocrOption.OfficeOutput){
                    license += 4;
                }
                if (ocrOption.MultiZoneOCR){
                    license += 2;
                }
                if (ocrOption.Barcode){
                    license += 1;
                }
                file.WriteLine("LICENSE=" + license);
            }
        }

        private static void AppendMsiOptions(string filePath, int codepage){
            WriteLog(MethodInfo.GetCurrentMethod().Name);

            // Opened in append mode, so the INI keeps its existing content. If the file does not
            // exist, StreamWriter creates it with only these two lines.
            using (StreamWriter file = new StreamWriter(filePath, true, Encoding.GetEncoding(codepage))){
                file.WriteLine("noRestart");
                file.WriteLine("noInstallVCRedist");
            }
        }

        /// <summary>
        /// ログ出力メソッド
        /// </summary>
        /// <param name="log">ログNO + 移動項目 + ログ本文</param>
        public static void WriteLog(string log = ""){
            // Timestamped to the millisecond. The file is opened and closed on every call, so
            // lines are kept even if the process ends abruptly, and any write failure is ignored.
            string outputMessage = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + log;

            try{
                using (StreamWriter sw = new StreamWriter(logPath, true)){
                    sw.WriteLine(outputMessage);
                }
            }catch{
                /*NOP*/
            }
        }
        #region DLLImports
        /// <summary>
        /// Flag values passed to the Win32 SetThreadExecutionState function. Continuous keeps the
        /// other requested flags in effect until the next call.
        /// </summary>
        [FlagsAttribute]
        private enum ExecutionState : uint{
            Null = 0x00,
            SystemRequired = 0x01,
            DisplayRequired = 0x02,
            Continuous = 0x80000000,
        }
        [DllImport("kernel32.dll")]
        static extern ExecutionState SetThreadExecutionState(ExecutionState esFlags);
        #endregion

        #region Inform event functions
        /// <summary>
        /// Each raiser checks for handlers first, because raising an event that has none would
        /// throw NullReferenceException.
        /// </summary>
        private static void OnDownloadXmlCompleted() {
            if (DownloadXmlCompleted != null) {
                DownloadXmlCompleted();
            }
        }
        private static void OnDownloadXmlError() {
            if (DownloadXmlError != null) {
                DownloadXmlError();
            }
        }
        private static void OnDownloadXmlNeedUpdate() {
            if (DownloadXmlNeedUpdate != null) {
                DownloadXmlNeedUpdate();
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
