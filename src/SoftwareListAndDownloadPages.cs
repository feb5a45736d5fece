/*
 * Two wizard pages for choosing and downloading software packages, with their text loaded from an
 * IniManager through SetIniData. SoftwareListPage holds a SoftwareViewModel and subscribes to each
 * of its thirteen selectable items in the constructor. Any change on one of those items recomputes
 * the total download size and the visibility of that item's group heading. Its three presets and
 * its Clear command set IsDownloaded on the items, and those changes feed back through the same
 * handlers. DownloadPage keeps a download counter, byte size and progress, and rebuilds two status
 * strings from them whenever any of the three is set. It also filters its software collection so
 * that only items with a name are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Net.NetworkInformation;

using Ionic.Zip;
using Microsoft.Win32;
using System.Xml.Schema;

namespace RennoNia
{
    /// <summary>
    /// Page where the user picks packages. Its state is the per-item IsDownloaded flags inside
    /// SoftwareList, and every derived value here is recomputed from those flags.
    /// </summary>
    public class SoftwareListPage : PageBase
    {
        private string _SoftwareDescription;
        /// <summary>
        /// Total of the counted item sizes. DownloadSizeMessage shows it divided by 1024 twice, so
        /// it is treated as bytes.
        /// </summary>
        private long _DownloadSize;
        
        private string _DownloadSizeMessage;
        /// <summary>
        /// The four group visibilities hold the last value computed from the items' own Visibility;
        /// whatever a caller assigns is ignored.
        /// </summary>
        private Visibility _AppDriverVisibility;
        private Visibility _LibraryVisibility;
        private Visibility _ToolManualVisibility;
        private Visibility _OtherVisibility;
        /// <summary>
        /// Preset flags: the setters act only when one of them becomes true, so they record the
        /// last preset applied.
        /// </summary>
        private bool _IcpSelected;
        private bool _TwainSelected;
        private bool _IsisSelected;

        private ICommand _PresetCommand;
        private ICommand _ClearCommand;

        /// <summary>
        /// These text properties are assigned only in SetIniData and raise no PropertyChanged,
        /// unlike SoftwareDescription, so a later SetIniData call does not notify listeners.
        /// </summary>
        public string TxtDefaultDescription { get; set; }
        public string TxtIcpDescription { get; set; }
        public string TxtTwainDescription { get; set; }
        public string TxtIsisDescription { get; set; }
        public string TxtMiniDriverDescription { get; set; }
        public string TxtMcdDescription { get; set; }
        public string TxtIdrEngineDescription { get; set; }
        public string TxtOcrEngineDescription { get; set; }
        public string TxtUserUtilityDescription { get; set; }
        public string TxtScanButtonDescription { get; set; }
        public string TxtExportImportToolDescription { get; set; }
        public string TxtManualDescription { get; set; }
        public string TxtBizCardDescription { get; set; }
        public string TxtPageManagerDescription { get; set; }

        public string TxtIcpName { get; set; }
        public string TxtTwainName { get; set; }
        public string TxtIsisName { get; set; }
        public string TxtMiniDriverName { get; set; }
        public string TxtMcdName { get; set; }
        public string TxtIdrEngineName { get; set; }
        public string TxtOcrEngineName { get; set; }
        public string TxtUserUtilityName { get; set; }
        public string TxtScanButtonName { get; set; }
        public string TxtExportImportToolName { get; set; }
        public string TxtManualName { get; set; }
        public string TxtBizCardName { get; set; }
        public string TxtPageManagerName { get; set; }

        public string TxtAppDriver { get; set; }
        public string TxtLibrary { get; set; }
        public string TxtToolManual { get; set; }
        public string TxtOther { get; set; }

        public string TxtPreset { get; set; }
        public string TxtPresetIcp { get; set; }
        public string TxtPresetTwain { get; set; }
        public string TxtPresetIsis { get; set; }
        //Preset software list

        public string TxtSoftwareDescription { get; set; }
        public string TxtClear { get; set; }

        public string TxtSilentMode { get; set; }
        public string TxtNoNetworkMode { get; set; }
        public string DescriptionAll { get; set; }
        public string DescriptionCustom { get; set; }

        /// <summary>
        /// Created once in the constructor, and the item handlers are attached to that instance's
        /// items. Assigning a new SoftwareViewModel here would leave the new items without
        /// handlers, so sizes and headings would stop updating.
        /// </summary>
        public SoftwareViewModel SoftwareList { get; set; }

        public string SoftwareDescription
        {
            get
            {
                return _SoftwareDescription;
            }
            set
            {
                _SoftwareDescription = value;
                OnPropertyChanged("SoftwareDescription");
            }
        }

        public long DownloadSize
        {
            get
            {
                return _DownloadSize;
            }
            set
            {
                _DownloadSize = value;
                OnPropertyChanged("DownloadSize");
                // Reformats the message on every assignment, so it always matches the current
                // total. With 52,428,800 bytes the argument is 52428800 / 1024 / 1024 = 50.0. The
                // template is empty until SetIniData runs, and formatting an empty template yields
                // an empty message.
                DownloadSizeMessage = string.Format(downloadMessageTemplate,
                    (double)_DownloadSize / 1024 / 1024);
            }
        }

        /// <summary>
        /// Format template taken from the ini key TxtDownloadSize; its placeholder {0} receives the
        /// size in megabytes as a double.
        /// </summary>
        private string downloadMessageTemplate = "";

        public string DownloadSizeMessage
        {
            get
            {
                return _DownloadSizeMessage;
            }
            set
            {
                _DownloadSizeMessage = value;
                OnPropertyChanged("DownloadSizeMessage");
            }
        }

        public Visibility AppDriverVisibility
        {
            get
            {
                return _AppDriverVisibility;
            }
            set
            {
                // The assigned value is only a trigger: the heading is Visible if any of Icp,
                // MiniDriver, Isis or Twain is visible, otherwise Collapsed. PropertyChanged is
                // raised every time, even if the result did not change.
                if (SoftwareList.Icp.Visibility == Visibility.Visible ||
                    SoftwareList.MiniDriver.Visibility == Visibility.Visible ||
                    SoftwareList.Isis.Visibility == Visibility.Visible ||
                    SoftwareList.Twain.Visibility == Visibility.Visible)
                {
                    _AppDriverVisibility = Visibility.Visible;
                }
                else
                {
                    _AppDriverVisibility = Visibility.Collapsed;
                }
                OnPropertyChanged("AppDriverVisibility");
            }
        }

        public Visibility LibraryVisibility
        {
            get
            {
                return _LibraryVisibility;
            }
            set
            {
                // Heading for IdrEngine, OcrEngine and Mcd, recomputed the same way as
                // AppDriverVisibility regardless of the value assigned.
                if (SoftwareList.IdrEngine.Visibility == Visibility.Visible ||
                    SoftwareList.OcrEngine.Visibility == Visibility.Visible ||
                    SoftwareList.Mcd.Visibility == Visibility.Visible)
                {
                    _LibraryVisibility = Visibility.Visible;
                }
                else
                {
                    _LibraryVisibility = Visibility.Collapsed;
                }
                OnPropertyChanged("LibraryVisibility");
            }
        }

        public Visibility ToolManualVisibility
        {
            get
            {
                return _ToolManualVisibility;
            }
            set
            {
                // Heading for UserUtility, ScanButton, ExportImportTool and Manual; Visible if at
                // least one of the four is visible.
                if (SoftwareList.UserUtility.Visibility == Visibility.Visible ||
                    SoftwareList.ScanButton.Visibility == Visibility.Visible ||
                    SoftwareList.ExportImportTool.Visibility == Visibility.Visible ||
                    SoftwareList.Manual.Visibility == Visibility.Visible)
                {
                    _ToolManualVisibility = Visibility.Visible;
                }
                else
                {
                    _ToolManualVisibility = Visibility.Collapsed;
                }
                OnPropertyChanged("ToolManualVisibility");
            }
        }

        public Visibility OtherVisibility
        {
            get
            {
                return _OtherVisibility;
            }
            set
            {
                // Heading for BizCard and PageManager; Collapsed only when both are not visible.
                if (SoftwareList.BizCard.Visibility == Visibility.Visible ||
                    SoftwareList.PageManager.Visibility == Visibility.Visible)
                {
                    _OtherVisibility = Visibility.Visible;
                }
                else
                {
                    _OtherVisibility = Visibility.Collapsed;
                }
                OnPropertyChanged("OtherVisibility");
            }
        }

        public bool IcpSelected
        {
            get
            {
                return _IcpSelected;
            }
            set
            {
                _IcpSelected = value;
                OnPropertyChanged("IcpSelected");
                // Setting false only stores the flag and leaves the items alone. Setting true
                // selects Icp, MiniDriver, the three library items and the three tools, and
                // deselects Twain, Isis, Manual, BizCard and PageManager. Only items whose
                // Visibility is Visible are touched, so hidden items keep whatever state they had.
                // If an item raises PropertyChanged for IsDownloaded, the constructor's handler
                // reruns SetDownloadSize for each change.
                if (_IcpSelected)
                {
                    //Icp
                    if (SoftwareList.Icp.Visibility == Visibility.Visible)
                        SoftwareList.Icp.IsDownloaded = true;

                    //MiniDriver
                    if (SoftwareList.MiniDriver.Visibility == Visibility.Visible)
                        SoftwareList.MiniDriver.IsDownloaded = true;

                    //Twain
                    if (SoftwareList.Twain.Visibility == Visibility.Visible)
                        SoftwareList.Twain.IsDownloaded = false;

                    //Isis
                    if (SoftwareList.Isis.Visibility == Visibility.Visible)
                        SoftwareList.Isis.IsDownloaded = false;

                    //IDREngine
                    if (SoftwareList.IdrEngine.Visibility == Visibility.Visible)
                        SoftwareList.IdrEngine.IsDownloaded = true;

                    //OcrEngine
                    if (SoftwareList.OcrEngine.Visibility == Visibility.Visible)
                        SoftwareList.OcrEngine.IsDownloaded = true;

                    //Mcd
                    if (SoftwareList.Mcd.Visibility == Visibility.Visible)
                        SoftwareList.Mcd.IsDownloaded = true;

                    //UserUtility
                    if (SoftwareList.UserUtility.Visibility == Visibility.Visible)
                        SoftwareList.UserUtility.IsDownloaded = true;

                    //ScanButton
                    if (SoftwareList.ScanButton.Visibility == Visibility.Visible)
                        SoftwareList.ScanButton.IsDownloaded = true;

                    //ExportImportTool
                    if (SoftwareList.ExportImportTool.Visibility == Visibility.Visible)
                        SoftwareList.ExportImportTool.IsDownloaded = true;

                    //Manual
                    if (SoftwareList.Manual.Visibility == Visibility.Visible)
                        SoftwareList.Manual.IsDownloaded = false;

                    //BizCard
                    if (SoftwareList.BizCard.Visibility == Visibility.Visible)
                        SoftwareList.BizCard.IsDownloaded = false;

                    //PageManager
                    if (SoftwareList.PageManager.Visibility == Visibility.Visible)
                        SoftwareList.PageManager.IsDownloaded = false;
                }
            }
        }

        public bool TwainSelected
        {
            get
            {
                return _TwainSelected;
            }
            set
            {
                _TwainSelected = value;
                OnPropertyChanged("TwainSelected");
                // Same selection as the ICP preset except that Twain is set to true. Isis, Manual,
                // BizCard and PageManager are still cleared, and items that are not visible are
                // skipped.
                if (_TwainSelected)
                {
                    //Icp
                    if (SoftwareList.Icp.Visibility == Visibility.Visible)
                        SoftwareList.Icp.IsDownloaded = true;

                    //MiniDriver
                    if (SoftwareList.MiniDriver.Visibility == Visibility.Visible)
                        SoftwareList.MiniDriver.IsDownloaded = true;

                    //Twain
                    if (SoftwareList.Twain.Visibility == Visibility.Visible)
                        SoftwareList.Twain.IsDownloaded = true;

                    //Isis
                    if (SoftwareList.Isis.Visibility == Visibility.Visible)
                        SoftwareList.Isis.IsDownloaded = false;

                    //IDREngine
                    if (SoftwareList.IdrEngine.Visibility == Visibility.Visible)
                        SoftwareList.IdrEngine.IsDownloaded = true;

                    //OcrEngine
                    if (SoftwareList.OcrEngine.Visibility == Visibility.Visible)
                        SoftwareList.OcrEngine.IsDownloaded = true;

                    //Mcd
                    if (SoftwareList.Mcd.Visibility == Visibility.Visible)
                        SoftwareList.Mcd.IsDownloaded = true;

                    //UserUtility
                    if (SoftwareList.UserUtility.Visibility == Visibility.Visible)
                        SoftwareList.UserUtility.IsDownloaded = true;

                    //ScanButton
                    if (SoftwareList.ScanButton.Visibility == Visibility.Visible)
                        SoftwareList.ScanButton.IsDownloaded = true;

                    //ExportImportTool
                    if (SoftwareList.ExportImportTool.Visibility == Visibility.Visible)
                        SoftwareList.ExportImportTool.IsDownloaded = true;

                    //Manual
                    if (SoftwareList.Manual.Visibility == Visibility.Visible)
                        SoftwareList.Manual.IsDownloaded = false;

                    //BizCard
                    if (SoftwareList.BizCard.Visibility == Visibility.Visible)
                        SoftwareList.BizCard.IsDownloaded = false;

                    //PageManager
                    if (SoftwareList.PageManager.Visibility == Visibility.Visible)
                        SoftwareList.PageManager.IsDownloaded = false;
                }
            }
        }

        public bool IsisSelected
        {
            get
            {
                return _IsisSelected;
            }
            set
            {
                _IsisSelected = value;
                OnPropertyChanged("IsisSelected");
                // Same as the ICP preset but with Isis set to true and Twain cleared. Manual,
                // BizCard and PageManager are still cleared, and only visible items change.
                if (_IsisSelected)
                {
                    //Icp
                    if (SoftwareList.Icp.Visibility == Visibility.Visible)
                        SoftwareList.Icp.IsDownloaded = true;

                    //MiniDriver
                    if (SoftwareList.MiniDriver.Visibility == Visibility.Visible)
                        SoftwareList.MiniDriver.IsDownloaded = true;

                    //Twain
                    if (SoftwareList.Twain.Visibility == Visibility.Visible)
                        SoftwareList.Twain.IsDownloaded = false;

                    //Isis
                    if (SoftwareList.Isis.Visibility == Visibility.Visible)
                        SoftwareList.Isis.IsDownloaded = true;

                    //IDREngine
                    if (SoftwareList.IdrEngine.Visibility == Visibility.Visible)
                        SoftwareList.IdrEngine.IsDownloaded = true;

                    //OcrEngine
                    if (SoftwareList.OcrEngine.Visibility == Visibility.Visible)
                        SoftwareList.OcrEngine.IsDownloaded = true;

                    //Mcd
                    if (SoftwareList.Mcd.Visibility == Visibility.Visible)
                        SoftwareList.Mcd.IsDownloaded = true;

                    //UserUtility
                    if (SoftwareList.UserUtility.Visibility == Visibility.Visible)
                        SoftwareList.UserUtility.IsDownloaded = true;

                    //ScanButton
                    if (SoftwareList.ScanButton.Visibility == Visibility.Visible)
                        SoftwareList.ScanButton.IsDownloaded = true;

                    //ExportImportTool
                    if (SoftwareList.ExportImportTool.Visibility == Visibility.Visible)
                        SoftwareList.ExportImportTool.IsDownloaded = true;

                    //Manual
                    if (SoftwareList.Manual.Visibility == Visibility.Visible)
                        SoftwareList.Manual.IsDownloaded = false;

                    //BizCard
                    if (SoftwareList.BizCard.Visibility == Visibility.Visible)
                        SoftwareList.BizCard.IsDownloaded = false;

                    //PageManager
                    if (SoftwareList.PageManager.Visibility == Visibility.Visible)
                        SoftwareList.PageManager.IsDownloaded = false;
                }
            }
        }

        /// <summary>
        /// Builds the view model first, because every handler below is attached to one of its
        /// items. Each handler ignores which property changed, so any change on an item recomputes
        /// the whole total and that item's group heading.
        /// </summary>
        public SoftwareListPage(IniManager iniData)
            : base(iniData)
        {
            SoftwareList = new SoftwareViewModel();

            // Icp
            SoftwareList.Icp.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                // The value Visible is arbitrary; the setter recomputes the heading from all four
                // driver items.
                AppDriverVisibility = Visibility.Visible;
            };

            // Device Driver
            SoftwareList.MiniDriver.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                AppDriverVisibility = Visibility.Visible;
            };

            // Twain
            SoftwareList.Twain.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                AppDriverVisibility = Visibility.Visible;
            };

            // Isis
            SoftwareList.Isis.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                AppDriverVisibility = Visibility.Visible;
            };

            // IDR Engine
            SoftwareList.IdrEngine.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                // Library group: the setter decides from IdrEngine, OcrEngine and Mcd together.
                LibraryVisibility = Visibility.Visible;
            };

            //OCR Engine
            SoftwareList.OcrEngine.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                LibraryVisibility = Visibility.Visible;
            };

            // MCD
            SoftwareList.Mcd.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                LibraryVisibility = Visibility.Visible;
            };

            // User Utility
            SoftwareList.UserUtility.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                // Tool and manual group: the setter looks at all four items, so hiding one still
                // leaves the heading up while another is visible.
                ToolManualVisibility = Visibility.Visible;
            };

            // Scan Button Setting Tool
            SoftwareList.ScanButton.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                ToolManualVisibility = Visibility.Visible;
            };

            // Export Import Tool
            SoftwareList.ExportImportTool.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                ToolManualVisibility = Visibility.Visible;
            };

            // Manual
            SoftwareList.Manual.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                ToolManualVisibility = Visibility.Visible;
            };

            // Biz Card
            SoftwareList.BizCard.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                // Other group, decided from BizCard and PageManager.
                OtherVisibility = Visibility.Visible;
            };

            // Page Manager
            SoftwareList.PageManager.PropertyChanged += (s, e) =>
            {
                SetDownloadSize();
                OtherVisibility = Visibility.Visible;
            };

            // Runs after the handlers are attached. It only loads texts and does not touch the
            // items or DownloadSize.
            SetIniData(iniData);
        }

        /// <summary>
        /// Loads every caption and description. With a null IniManager it returns before the base
        /// call, so all earlier texts stay as they were.
        /// </summary>
        public override void SetIniData(IniManager iniData)
        {
            if (iniData == null) return;

            base.SetIniData(iniData);
            
            // Must be loaded before the size message is meaningful; DownloadSize assignments made
            // before this point produce an empty message.
            downloadMessageTemplate = iniData["SoftwareListPage", "TxtDownloadSize"];
            
            Title = iniData["SoftwareListPage", "Title"];
            DescriptionAll = iniData["SoftwareListPage", "DescriptionAll"];
            DescriptionCustom = iniData["SoftwareListPage", "DescriptionCustom"];
            Next = iniData["Wizard", "Download"];

            TxtPreset = iniData["SoftwareListPage", "TxtPreset"];
            // The three preset captions are fixed literals and are not read from the ini file.
            TxtPresetIcp = "Image Capture Plus";
            TxtPresetTwain = "TWAIN";
            TxtPresetIsis = "ISIS";

            TxtSoftwareDescription = iniData["SoftwareListPage", "TxtSoftwareDescription"];
            TxtClear = iniData["SoftwareListPage", "TxtClear"];

            TxtSilentMode = iniData["SoftwareListPage", "TxtSilentMode"];
            TxtNoNetworkMode = iniData["SoftwareListPage", "TxtNoNetworkMode"];

            // Starts the description panel on the same Default text that TxtDefaultDescription
            // holds.
            SoftwareDescription = iniData["SoftwareDescription", "Default"];

            TxtAppDriver = iniData["SoftwareList", "AppDriver"];
            TxtLibrary = iniData["SoftwareList", "Library"];
            TxtToolManual = iniData["SoftwareList", "ToolManual"];
            TxtOther = iniData["SoftwareList", "Other"];

            TxtIcpName = iniData["SoftwareList", "ICP"];
            TxtMiniDriverName = iniData["SoftwareList", "DeviceDriver"];
            TxtTwainName = iniData["SoftwareList", "TWAIN"];
            TxtIsisName = iniData["SoftwareList", "ISIS"];
            TxtIdrEngineName = iniData["SoftwareList", "IDREngine"];
            TxtOcrEngineName = iniData["SoftwareList", "OCREngine"];
            TxtMcdName = iniData["SoftwareList", "MCD"];
            TxtUserUtilityName = iniData["SoftwareList", "UserUtility"];
            TxtScanButtonName = iniData["SoftwareList", "ScanButtonSettingTool"];
            TxtExportImportToolName = iniData["SoftwareList", "ExportImportTool"];
            TxtManualName = iniData["SoftwareList", "Manual"];
            TxtPageManagerName = iniData["SoftwareList", "PageManager"];
            TxtBizCardName = iniData["SoftwareList", "BizCard"];

            TxtDefaultDescription = iniData["SoftwareDescription", "Default"];
            // The ICP description is two ini values joined with no separator between them.
            TxtIcpDescription = iniData["SoftwareDescription", "ICP"] + iniData["SoftwareDescription", "ICP2"];
            TxtMiniDriverDescription = iniData["SoftwareDescription", "DeviceDriver"];
            TxtTwainDescription = iniData["SoftwareDescription", "TWAIN"];
            TxtIsisDescription = iniData["SoftwareDescription", "ISIS"];
            TxtIdrEngineDescription = iniData["SoftwareDescription", "IDREngine"];
            TxtOcrEngineDescription = iniData["SoftwareDescription", "OCREngine"];
            TxtMcdDescription = iniData["SoftwareDescription", "MCD"];
            TxtUserUtilityDescription = iniData["SoftwareDescription", "UserUtility"];
            TxtScanButtonDescription = iniData["SoftwareDescription", "ScanButtonSettingTool"];
            TxtExportImportToolDescription = iniData["SoftwareDescription", "ExportImportTool"];
            TxtManualDescription = iniData["SoftwareDescription", "Manual"];
            TxtPageManagerDescription = iniData["SoftwareDescription", "PageManager"];
            TxtBizCardDescription = iniData["SoftwareDescription", "BizCard"];
        }

        /// <summary>
        /// Hands the URL list, product and suffix data to the view model in one call; all three are
        /// required together.
        /// </summary>
        public void SetSoftwareData(XmlUrlList urlList, XmlProduct product, XmlSuffix suffix)
        {
            if (urlList != null && product != null && suffix != null)
            {
                // The items are refilled in place, so the handlers attached in the constructor stay
                // on them. If any argument is null, the current list stays.
                SoftwareList.SetProperties(urlList, product, suffix);
            }
        }

        /// <summary>
        /// Recomputes the total from scratch rather than adjusting it by a delta, so the result
        /// stays correct however many items changed. Each step below goes through the DownloadSize
        /// setter, so listeners see intermediate totals before the final sum. For example,
        /// AutoSetup 2 MB, Root 1 MB and only Icp selected at 30 MB gives 33 MB.
        /// </summary>
        public void SetDownloadSize()
        {
            DownloadSize = 0;
            // AutoSetup and the Root entry are counted unconditionally, so the total is never
            // below their combined size even when nothing is selected.
            DownloadSize += SoftwareList.AutoSetup.Size;
            // A new Software is built from the Root entry of MainModel.XmlUrlList on every
            // recompute, only to read its Size.
            DownloadSize += new Software(MainModel.XmlUrlList["Root"]).Size;
            // Each item's size counts only while its IsDownloaded flag is true, whatever its
            // Visibility or IsEnabled.
            if (SoftwareList.Icp.IsDownloaded)
                DownloadSize += SoftwareList.Icp.Size;
            if (SoftwareList.MiniDriver.IsDownloaded)
                DownloadSize += SoftwareList.MiniDriver.Size;
            if (SoftwareList.Twain.IsDownloaded)
                DownloadSize += SoftwareList.Twain.Size;
            if (SoftwareList.Isis.IsDownloaded)
                DownloadSize += SoftwareList.Isis.Size;
            if (SoftwareList.IdrEngine.IsDownloaded)
                DownloadSize += SoftwareList.IdrEngine.Size;
            if (SoftwareList.OcrEngine.IsDownloaded)
                DownloadSize += SoftwareList.OcrEngine.Size;
            if (SoftwareList.Mcd.IsDownloaded)
                DownloadSize += SoftwareList.Mcd.Size;
            if (SoftwareList.UserUtility.IsDownloaded)
                DownloadSize += SoftwareList.UserUtility.Size;
            if (SoftwareList.ScanButton.IsDownloaded)
                DownloadSize += SoftwareList.ScanButton.Size;
            if (SoftwareList.ExportImportTool.IsDownloaded)
                DownloadSize += SoftwareList.ExportImportTool.Size;
            if (SoftwareList.Manual.IsDownloaded)
                DownloadSize += SoftwareList.Manual.Size;
            if (SoftwareList.BizCard.IsDownloaded)
                DownloadSize += SoftwareList.BizCard.Size;
            if (SoftwareList.PageManager.IsDownloaded)
                DownloadSize += SoftwareList.PageManager.Size;
        }

        public ICommand PresetCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                if (_PresetCommand == null)
                {
                    _PresetCommand = new DelegateCommand(this, ExecutePresetCommand);
                }
                return _PresetCommand;
            }
        }

        /// <summary>
        /// The command parameter is the preset key. A null parameter falls to the default branch,
        /// while a non-string parameter makes the cast throw InvalidCastException.
        /// </summary>
        public void ExecutePresetCommand(object selected)
        {
            switch ((string)selected)
            {
                case "ICP":
                    // Order within each case does not change the result: the true assignment
                    // applies the preset, and the false assignments only reset their flags because
                    // those setters act only on true.
                    IcpSelected = true;
                    TwainSelected = false;
                    IsisSelected = false;
                    break;

                case "TWAIN":
                    IcpSelected = false;
                    TwainSelected = true;
                    IsisSelected = false;
                    break;

                case "ISIS":
                    IcpSelected = false;
                    TwainSelected = false;
                    IsisSelected = true;
                    break;

                // An unknown key clears all three preset flags but leaves every item's
                // IsDownloaded unchanged.
                default:
                    IcpSelected = false;
                    TwainSelected = false;
                    IsisSelected = false;
                    break;
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                // Lazily created and cached like PresetCommand.
                if (_ClearCommand == null)
                {
                    _ClearCommand = new DelegateCommand(this, ExecuteClearCommand);
                }
                return _ClearCommand;
            }
        }

        /// <summary>
        /// Deselects only items whose IsEnabled is true, so disabled items keep their current
        /// selection and their size stays in the total. This test differs from the presets, which
        /// check Visibility instead.
        /// </summary>
        public void ExecuteClearCommand()
        {
            if (SoftwareList.Icp.IsEnabled)
                SoftwareList.Icp.IsDownloaded = false;

            if (SoftwareList.MiniDriver.IsEnabled)
                SoftwareList.MiniDriver.IsDownloaded = false;

            if (SoftwareList.Twain.IsEnabled)
                SoftwareList.Twain.IsDownloaded = false;

            if (SoftwareList.Isis.IsEnabled)
                SoftwareList.Isis.IsDownloaded = false;

            if (SoftwareList.IdrEngine.IsEnabled)
                SoftwareList.IdrEngine.IsDownloaded = false;

            if (SoftwareList.OcrEngine.IsEnabled)
                SoftwareList.OcrEngine.IsDownloaded = false;

            if (SoftwareList.Mcd.IsEnabled)
                SoftwareList.Mcd.IsDownloaded = false;

            if (SoftwareList.UserUtility.IsEnabled)
                SoftwareList.UserUtility.IsDownloaded = false;

            if (SoftwareList.ScanButton.IsEnabled)
                SoftwareList.ScanButton.IsDownloaded = false;

            if (SoftwareList.ExportImportTool.IsEnabled)
                SoftwareList.ExportImportTool.IsDownloaded = false;

            if (SoftwareList.Manual.IsEnabled)
                SoftwareList.Manual.IsDownloaded = false;

            if (SoftwareList.BizCard.IsEnabled)
                SoftwareList.BizCard.IsDownloaded = false;

            if (SoftwareList.PageManager.IsEnabled)
                SoftwareList.PageManager.IsDownloaded = false;

            // Resets the preset flags afterwards. Assigning false does not touch the items, so
            // this step only updates the flags for listeners.
            IcpSelected = false;
            TwainSelected = false;
            IsisSelected = false;
        }
    }

    /// <summary>
    /// Progress page. Three counters feed two formatted status strings, and a filtered view hides
    /// unnamed software.
    /// </summary>
    public class DownloadPage : PageBase
    {
        private string _StatusMessageStep1;
        private string _StatusMessageStep2;
        private Visibility _VisibilityStep1;
        private Visibility _VisibilityStep2;
        /// <summary>
        /// The status setters below each format from all three values DownloadNumber, Size and
        /// Progress, so any one of them can be updated alone.
        /// </summary>
        private int _DownloadNumber;
        private int _Progress;
        private long _Size;
        private ObservableCollection<Software> _DownloadSoftwareList;

        /// <summary>
        /// Format strings from the ini keys TxtStep1 and TxtStep2. They stay empty, and so do the
        /// status strings, until SetIniData supplies them.
        /// </summary>
        private string messageFormatStep1 = "";
        private string messageFormatStep2 = "";

        public string StatusMessageStep1
        {
            get
            {
                return _StatusMessageStep1;
            }
            set
            {
                _StatusMessageStep1 = value;
                OnPropertyChanged("StatusMessageStep1");
            }
        }

        public string StatusMessageStep2
        {
            get
            {
                return _StatusMessageStep2;
            }
            set
            {
                _StatusMessageStep2 = value;
                OnPropertyChanged("StatusMessageStep2");
            }
        }

        public Visibility VisibilityStep1
        {
            get
            {
                return _VisibilityStep1;
            }
            set
            {
                _VisibilityStep1 = value;
                OnPropertyChanged("VisibilityStep1");
            }
        }

        public Visibility VisibilityStep2
        {
            get
            {
                return _VisibilityStep2;
            }
            set
            {
                _VisibilityStep2 = value;
                OnPropertyChanged("VisibilityStep2");
            }
        }

        public int DownloadNumber
        {
            get
            {
                return _DownloadNumber;
            }
            set
            {
                _DownloadNumber = value;
                OnPropertyChanged("DownloadNumber");
                // Step 1 takes {0} as the count, {1} as megabytes and {2} as progress. For
                // example, 3, 10,485,760 bytes and 40 give the arguments 3, 10.0 and 40.
                StatusMessageStep1 = string.Format(messageFormatStep1, DownloadNumber, (double)Size / 1024 / 1024, Progress);
            }
        }

        public int Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
                StatusMessageStep1 = string.Format(messageFormatStep1, DownloadNumber, (double)Size / 1024 / 1024, Progress);
                // Progress is the only value that updates both status strings; Step 2 receives it
                // alone as {0}.
                StatusMessageStep2 = string.Format(messageFormatStep2, Progress);
            }
        }

        public long Size
        {
            get
            {
                return _Size;
            }
            set
            {
                _Size = value;
                OnPropertyChanged("Size");
                // Size is divided by 1024 twice, so a value in bytes appears in megabytes in the
                // message.
                StatusMessageStep1 = string.Format(messageFormatStep1, DownloadNumber, (double)Size / 1024 / 1024, Progress);
            }
        }

        /// <summary>
        /// Plain property with no change notification and no effect on the status strings.
        /// </summary>
        public long DownloadedSize { get; set; }

        public ObservableCollection<Software> DownloadSoftwareList
        {
            get
            {
                return _DownloadSoftwareList;
            }
            set
            {
                _DownloadSoftwareList = value;
                // The filter is attached to the default view of the collection being assigned, so
                // a replacement collection gets the filter too. A collection that was replaced
                // keeps its own view and filter.
                UpdateFilter();
            }
        }


        public DownloadPage(IniManager iniData)
            : base(iniData)
        {
            // Loads the format strings before any counter or collection is set. CanNext, CanBack
            // and CanVersion are then turned off for this page.
            SetIniData(iniData);
            CanNext = false;
            CanBack = false;
            CanVersion = false;
            // Assigning through the property installs the filter on the new empty collection.
            DownloadSoftwareList = new ObservableCollection<Software>();
        }

        public override void SetIniData(IniManager iniData)
        {
            if (iniData == null) return;

            base.SetIniData(iniData);
            Title = iniData["DownloadPage", "Title"];
            Description = iniData["DownloadPage", "Description"];
            messageFormatStep1 = iniData["DownloadPage", "TxtStep1"];
            messageFormatStep2 = iniData["DownloadPage", "TxtStep2"];
        }

        /// <summary>
        /// Accepts only Software objects with a non-empty Name. Null entries, other types and items
        /// whose Name is null or "" are hidden from the view.
        /// </summary>
        private bool SoftwareFilter(object sender)
        {
            var software = sender as Software;
            
            if(software != null)
            {
                if (software.Name == null || software.Name == "")
                {
                    return false;
                }                
                return true;
            }
            return false;
        }

        private void UpdateFilter()
        {
            // The default view is shared by everything that binds to this same collection, so the
            // filter applies to all of them.
            var view = CollectionViewSource.GetDefaultView(DownloadSoftwareList);
            
            if (view != null)
            {
                view.Filter = SoftwareFilter;
                // Refresh reapplies the filter to items already in the collection.
                view.Refresh();
            }
        }
    }
}
