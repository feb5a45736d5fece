/*
 * xUnit tests of the option-CD packages built by MainModel.CreatePackage. The tests wait for its
 * outcome through the static CreatePackageCompleted and CreatePackageError events. A helper
 * subscribes to both, waits up to 60 seconds for either, and unsubscribes in finally. The tests
 * check the package name and its numbered second copy. They also check the option.ini or
 * serverOption.ini written into the download folder, that the exe is the SFX stub followed by a
 * zip, and the error path when the stub is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;
using Xunit;

namespace RennoNia.Tests
{
    public class PackageTests
    {
        /// <summary>
        /// Runs MainModel.CreatePackage for an option CD as MainViewModel calls it, and returns the
        /// package path that CreatePackageCompleted (or, prefixed "Error:", CreatePackageError) gives.
        /// </summary>
        private static string CreatePackage(string targetFolder, string destination, string productCode, string suffixCode)
        {
            // Single throws if the product or suffix code is missing or appears twice in the
            // served series, so a bad code fails the test here.
            XmlProduct product = XmlDataTests.ServedSeries(productCode).ProductList.Single(p => p.ProductCode == productCode);
            XmlSuffix suffix = product.SuffixList.Single(s => s.SuffixCode == suffixCode);

            // TrySetResult keeps only the first event, so a later second event cannot throw. The
            // "Error:" prefix lets one string carry either outcome back to the caller.
            var outcome = new TaskCompletionSource<string>();
            Action<string> completed = path => outcome.TrySetResult(path);
            Action<string, Exception> error = (path, ex) => outcome.TrySetResult("Error:" + path);
            MainModel.CreatePackageCompleted += completed;
            MainModel.CreatePackageError += error;
            try
            {
                MainModel.CreatePackage(targetFolder, destination, product, suffix, PackageType.Exe, true);
                // Wait returns false after 60 seconds, so a package that never reports fails with
                // a message instead of hanging the run.
                Assert.True(outcome.Task.Wait(TimeSpan.FromSeconds(60)), "no package event");
                return outcome.Task.Result;
            }
            finally
            {
                // The events are static, so handlers left attached would stay subscribed through
                // later tests.
                MainModel.CreatePackageCompleted -= completed;
                MainModel.CreatePackageError -= error;
            }
        }

        [Fact]
        public void OptionCdExe_IsTheSfxStubFollowedByAZipOfTheFolderWithItsOcrLicence()
        {
            using (var program = new ProgramFolder())
            {
                MainModel.Initialize();
                string target = program.Folder("download");
                string destination = program.Folder("destination");
                File.WriteAllText(Path.Combine(target, "OCRSetup.exe"), "setup");

                string path = CreatePackage(target, destination, "SS092", "A");

                Assert.EndsWith("ScanSoftSetup_LV-OCR-CD.exe", path);
                // For SS092 suffix A the licence file goes into the download folder itself, not
                // the destination, holding LICENSE=5.
                Assert.Equal(new[] { "[Option]", "LICENSE=5" }, File.ReadAllLines(Path.Combine(target, "option.ini")));
                byte[] package = File.ReadAllBytes(Path.Combine(destination, "ScanSoftSetup_LV-OCR-CD.exe"));
                // The exe must start with exactly the SfxStub bytes. The remaining bytes are
                // opened as a zip, and its names are sorted before comparing.
                Assert.Equal(ProgramFolder.SfxStub, package.Take(ProgramFolder.SfxStub.Length));
                using (var zip = ZipFile.Read(new MemoryStream(package.Skip(ProgramFolder.SfxStub.Length).ToArray())))
                {
                    Assert.Equal(new[] { "OCRSetup.exe", "option.ini" }, zip.EntryFileNames.OrderBy(n => n));
                }

                // A second package of the same name in the same destination is expected to get
                // "_001" added rather than overwrite the first.
                Assert.EndsWith("ScanSoftSetup_LV-OCR-CD_001.exe", CreatePackage(target, destination, "SS092", "A"));
            }
        }

        [Fact]
        public void ServerOptionCd_AppendsTheMsiOptionsToServerOptionIni()
        {
            using (var program = new ProgramFolder())
            {
                MainModel.Initialize();
                string target = program.Folder("download");
                Directory.CreateDirectory(Path.Combine(target, "OCREngine"));
                Directory.CreateDirectory(Path.Combine(target, "ServerOptionSetup"));
                File.WriteAllText(Path.Combine(target, "ServerOptionSetup", "serverOption.ini"), "[Server]\n");

                // For SS094 the licence goes into the OCREngine subfolder as LICENSE=2. The two
                // MSI options are appended to the existing serverOption.ini after its [Server]
                // line.
                CreatePackage(target, program.Folder("destination"), "SS094", "A");

                Assert.Equal(new[] { "[Option]", "LICENSE=2" }, File.ReadAllLines(Path.Combine(target, "OCREngine", "option.ini")));
                Assert.Equal(new[] { "[Server]", "noRestart", "noInstallVCRedist" },
                    File.ReadAllLines(Path.Combine(target, "ServerOptionSetup", "serverOption.ini")));
            }
        }

        [Fact]
        public void MissingSfxStub_RaisesTheErrorWithThePackagePath()
        {
            // Without the stub, the error event is expected, and it must still carry the intended
            // package path.
            using (var program = new ProgramFolder(withSfxStub: false))
            {
                MainModel.Initialize();
                string path = CreatePackage(program.Folder("download"), program.Folder("destination"), "SS092", "A");

                Assert.StartsWith("Error:", path);
                Assert.EndsWith("ScanSoftSetup_LV-OCR-CD.exe", path);
            }
        }
    }
}
