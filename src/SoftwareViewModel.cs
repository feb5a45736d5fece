/*
 * Builds the full set of software entries offered for one verified product and suffix, using the
 * URL list. Every entry starts as a hidden placeholder. SetProperties then fills or resets each
 * one according to the product code, and the suffix's SupportOCR and SupportPresto flags decide
 * the OCR engine, BizCard and PageManager entries. Lookups use the URL list indexers, some keyed
 * by software code alone and some also by product code. The overload that takes an IniManager also
 * fills localized names and descriptions and always disables MiniDriver and UserUtility; the other
 * overload disables them only when a marker file is absent.
 */
using System;
using System.IO;

namespace RennoNia
{
    public class SoftwareViewModel
    {
        #region プロパティ・メンバ変数
        // ダウンロード開始～ダウンロード終了(または中断)までの
        // downloadNumber と downloadSize

        public int DownloadNumber { get; set; }
        public int DownloadSize { get; set; }

        /// <summary>
        /// One entry per software kind. Each is always non-null, because the parameterless
        /// constructor creates them and SetProperties only refills them in place.
        /// </summary>
        public Software AutoSetup { get; set; }
        public Software Icp { get; set; }
        public Software IdrEngine { get; set; }
        public Software Manual { get; set; }
        public Software MiniDriver { get; set; }
        public Software Mcd { get; set; }
        public Software OcrEngine { get; set; }
        public Software ScanButton { get; set; }
        public Software Twain { get; set; }
        public Software UserUtility { get; set; }
        public Software Isis { get; set; }
        public Software BizCard { get; set; }
        public Software PageManager { get; set; }
        public Software ExportImportTool { get; set; }

        #endregion

        #region コンストラクタ
        /// <summary>
        /// Every entry begins hidden, disabled and not marked for download; anything SetProperties
        /// does not touch stays that way.
        /// </summary>
        public SoftwareViewModel()
        {
            AutoSetup = new Software();
            Icp = new Software();
            IdrEngine = new Software();
            Isis = new Software();
            Manual = new Software();
            MiniDriver = new Software();
            ScanButton = new Software();
            Twain = new Software();
            Mcd = new Software();
            UserUtility = new Software();
            OcrEngine = new Software();
            BizCard = new Software();
            PageManager = new Software();
            ExportImportTool = new Software();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the entries exist before SetProperties fills
        /// them.
        /// </summary>
        public SoftwareViewModel(
            XmlUrlList source,
            XmlProduct product, XmlSuffix suffix)
            : this()
        {
            SetProperties(source, product, suffix);
        }

        public SoftwareViewModel(
            XmlUrlList source,
            XmlProduct product, XmlSuffix suffix,
            IniManager iniManager)
            : this()
        {
            SetProperties(source, product, suffix, iniManager);
        }
        #endregion

        #region メソッド
        public void SetProperties(
            XmlUrlList source,
            XmlProduct product, XmlSuffix suffix)
        {
            // ソフトウェア項目設定
            if (product.ProductCode == "SS092"
                || product.ProductCode == "SS094"
                || product.ProductCode == "SS095"
                || product.ProductCode == "SS096"
                || product.ProductCode == "SS097")
            {
                // For SS092, SS094, SS095, SS096 and SS097, the AutoSetup entry must match both
                // the software code and the product code. Other products take the first AutoSetup
                // entry, whatever its product code.
                AutoSetup.SetProperties(source["AutoSetup", product.ProductCode]);
            }
            else
            {
                AutoSetup.SetProperties(source["AutoSetup"]);
            }

            // Routing by product: SS092 offers nothing beyond AutoSetup and the OCR handled below.
            // SS095 and SS096 add only ICP. SS094 and SS097 add ICP, IDREngine, MiniDriver,
            // ScanButton, MCD and UserUtility. Every other product also gets ISIS, Manual, TWAIN
            // and ExportImportTool.
            if (product.ProductCode == "SS092")
            {
                // Entries are reset rather than skipped, so refilling the same view model for
                // another product clears whatever the previous product had made visible.
                Icp.SetProperties();
                IdrEngine.SetProperties();
                Isis.SetProperties();
                Manual.SetProperties();
                MiniDriver.SetProperties();
                ScanButton.SetProperties();
                Twain.SetProperties();
                Mcd.SetProperties();
                UserUtility.SetProperties();
                ExportImportTool.SetProperties();
            }
            else if (
                product.ProductCode == "SS095"
                || product.ProductCode == "SS096")
            {
                Icp.SetProperties(source["ICP"]);
                IdrEngine.SetProperties();
                Isis.SetProperties();
                Manual.SetProperties();
                MiniDriver.SetProperties();
                ScanButton.SetProperties();
                Twain.SetProperties();
                Mcd.SetProperties();
                UserUtility.SetProperties();
                ExportImportTool.SetProperties();
            }
            else
            {
                Icp.SetProperties(source["ICP"]);
                IdrEngine.SetProperties(source["IDREngine"]);
                MiniDriver.SetProperties(source["MiniDriver"]);
                ScanButton.SetProperties(source["ScanButton"]);

                if (
                    product.ProductCode == "SS094"
                    || product.ProductCode == "SS097")
                {
                    Isis.SetProperties();
                    Manual.SetProperties();
                    Twain.SetProperties();
                    ExportImportTool.SetProperties();
                }
                else
                {
                    // ISIS and the manual are looked up per product, while the manual setup is
                    // shared; both manual parts must be found for the manual entry to show.
                    Isis.SetProperties(source["ISIS", product.ProductCode]);
                    Manual.SetProperties(
                        source["ManualSetup"], source["Manual", product.ProductCode]);
                    Twain.SetProperties(source["TWAIN"]);
                    ExportImportTool.SetProperties(source["ExportImportTool"]);
                }

                Mcd.SetProperties(source["MCD"]);
                UserUtility.SetProperties(source["UserUtility"]);
            }

            // OCR対応の有無
            if (suffix.SupportOCR)
            {
                // Same lookup rule as AutoSetup: these five codes need an OCREngine entry tagged
                // with their own product code.
                if (product.ProductCode == "SS092"
                    || product.ProductCode == "SS094"
                    || product.ProductCode == "SS095"
                    || product.ProductCode == "SS096"
                    || product.ProductCode == "SS097")
                {
                    OcrEngine.SetProperties(source["OCREngine", product.ProductCode]);
                }
                else
                {
                    OcrEngine.SetProperties(source["OCREngine"]);
                }
            }
            else
            {
                // Without OCR support the engine entry is reset, even if an earlier call had
                // filled it.
                OcrEngine.SetProperties();
            }

            // Presto対応の有無
            if (suffix.SupportPresto)
            {
                // Both Presto entries follow the suffix flag together.
                BizCard.SetProperties(source["BizCard"]);
                PageManager.SetProperties(source["PageManager"]);
            }
            else
            {
                BizCard.SetProperties();
                PageManager.SetProperties();
            }

            // 選択式の設定
            string selectPath =
                Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData)
                + @"\Lorvolin\ScannerSoftwareDownloadTool\AllSelectableMode.txt";

            // This runs last because every fill above sets IsEnabled back to true. When
            // AllSelectableMode.txt is missing from its folder under the common application data
            // path, MiniDriver and UserUtility stay visible but disabled.
            if (!File.Exists(selectPath))
            {
                MiniDriver.IsEnabled = false;
                UserUtility.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same routing as the overload above, except that each filled entry also takes its
        /// localized name and description from iniManager.
        /// </summary>
        public void SetProperties(
            XmlUrlList source,
            XmlProduct product, XmlSuffix suffix,
            IniManager iniManager)
        {
            // ソフトウェア項目設定
            if (product.ProductCode == "SS092"
                || product.ProductCode == "SS094"
                || product.ProductCode == "SS095"
                || product.ProductCode == "SS096"
                || product.ProductCode == "SS097")
            {
                AutoSetup.SetProperties(
                    source["AutoSetup", product.ProductCode],
                    iniManager);
            }
            else
            {
                AutoSetup.SetProperties(source["AutoSetup"], iniManager);
            }

            if (product.ProductCode == "SS092")
            {
                Icp.SetProperties();
                IdrEngine.SetProperties();
                Isis.SetProperties();
                Manual.SetProperties();
                MiniDriver.SetProperties();
                ScanButton.SetProperties();
                Twain.SetProperties();
                Mcd.SetProperties();
                UserUtility.SetProperties();
                ExportImportTool.SetProperties();
            }
            else if (
                product.ProductCode == "SS095"
                || product.ProductCode == "SS096")
            {
                Icp.SetProperties(source["ICP"], iniManager);
                IdrEngine.SetProperties();
                Isis.SetProperties();
                Manual.SetProperties();
                MiniDriver.SetProperties();
                ScanButton.SetProperties();
                Twain.SetProperties();
                Mcd.SetProperties();
                UserUtility.SetProperties();
                ExportImportTool.SetProperties();
            }
            else
            {
                Icp.SetProperties(source["ICP"], iniManager);
                IdrEngine.SetProperties(source["IDREngine"], iniManager);
                MiniDriver.SetProperties(source["MiniDriver"], iniManager);
                ScanButton.SetProperties(source["ScanButton"], iniManager);

                if (
                    product.ProductCode == "SS094"
                    || product.ProductCode == "SS097")
                {
                    Isis.SetProperties();
                    Manual.SetProperties();
                    Twain.SetProperties();
                    ExportImportTool.SetProperties();
                }
                else
                {
                    Isis.SetProperties(
                        source["ISIS", product.ProductCode], iniManager);
                    Manual.SetProperties(
                        source["ManualSetup"],
                        source["Manual", product.ProductCode], iniManager);
                    Twain.SetProperties(source["TWAIN"], iniManager);
                    ExportImportTool.SetProperties(
                        source["ExportImportTool"], iniManager);
                }

                Mcd.SetProperties(source["MCD"], iniManager);
                UserUtility.SetProperties(source["UserUtility"], iniManager);
            }

            // OCR対応の有無
            if (suffix.SupportOCR)
            {
                if (product.ProductCode == "SS092"
                    || product.ProductCode == "SS094"
                    || product.ProductCode == "SS095"
                    || product.ProductCode == "SS096"
                    || product.ProductCode == "SS097")
                {
                    OcrEngine.SetProperties(source["OCREngine", product.ProductCode], iniManager);
                }
                else
                {
                    OcrEngine.SetProperties(source["OCREngine"], iniManager);
                }
            }
            else
            {
                OcrEngine.SetProperties();
            }

            // Presto対応の有無
            if (suffix.SupportPresto)
            {
                BizCard.SetProperties(source["BizCard"], iniManager);
                PageManager.SetProperties(source["PageManager"], iniManager);
            }
            else
            {
                BizCard.SetProperties();
                PageManager.SetProperties();
            }

            // Placed after all fills for the same reason as above; here the two entries are
            // disabled unconditionally, with no marker-file check.
            MiniDriver.IsEnabled = false;
            UserUtility.IsEnabled = false;
        }
        #endregion
    }
}
