/*
 * Drives a download wizard: it wires the window's controls to page models, reacts to each page
 * change, loads the product catalogue, checks the target folder and serial number, then downloads
 * the chosen software and builds a package from it. Control enters mainly through OnPageChanged,
 * which the wizard raises after every move; each branch passes the page model to
 * Wizard.SetProperty and may set CurrentPage again, which re-enters OnPageChanged for the new
 * page. DownloadSoftware and the packaging step read the product and suffix fields that
 * SerialNumber.Verify fills on the hidden serial page. Download and packaging handlers are
 * attached on the first DownloadSoftware call and reused by retries, and shared flags decide
 * whether closing the window still asks for confirmation.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Ionic.Zip;
using System.Windows.Threading;

namespace RennoNia
{
	public class MainViewModel : ViewModelBase, IView
	{
        /// <summary>
        /// Set the first time the destination page is reached, which is also when the product list
        /// gets filled. While true, arriving at the initialize page passes straight on and no new
        /// XML download is started.
        /// </summary>
        private bool xmlDownloaded = false;
        /// <summary>
        /// True only while OnCancel's confirmation box is open. The XML completion handler checks
        /// it so the wizard does not move to the destination page underneath the open dialog.
        /// </summary>
        private bool isShowingMessageBox = false;
        /// <summary>
        /// When true, OnClosing lets the window close without asking. It is set by the Finish
        /// button, by a Yes answer in OnCancel and by choosing Cancel in the download or packaging
        /// error dialogs, each of which has already settled the question.
        /// </summary>
        private bool isFinishedByButton = false;
        /// <summary>
        /// True when the verified product has one of the codes that skip the software-choice page;
        /// it fixes the Back target of the full list page and is passed to CreatePackage.
        /// </summary>
        private bool isOptionCD = false;
	    /// <summary>
	    /// Timestamped folder created under the destination for this run; the finalizer deletes it
	    /// with its contents. While it is still empty, Directory.Exists returns false, so nothing
	    /// is removed.
	    /// </summary>
	    private string tempDownloadFolder = "";
	    /// <summary>
	    /// Set on the first DownloadSoftware call; a retry downloads into the same folder.
	    /// </summary>
	    private string downloadFolder = "";
	    /// <summary>
	    /// Sum of the sizes of items finished before the current download attempt: zero on the
	    /// first attempt, replaced by the completed total when the user retries. It is added to
	    /// every progress report so the bar carries on instead of starting over.
	    /// </summary>
	    private long downloadedSoftwareSize = 0;
	    /// <summary>
	    /// Guards the one-time list building and event subscription in DownloadSoftware, so a retry
	    /// only calls DownloadFiles again.
	    /// </summary>
	    private bool isFirstDownload = true;

	    /// <summary>
	    /// Filled by SerialNumber.Verify on the hidden serial page. Its ProductCode picks list
	    /// entries, the Root URL key and the page flow, and it is passed to CreatePackage.
	    /// </summary>
	    private XmlProduct product;
	    /// <summary>
	    /// Also filled by SerialNumber.Verify, and handed along with product to the software list
	    /// and the packager.
	    /// </summary>
	    private XmlSuffix suffix;

        /// <summary>
        /// Caption for the confirmation and error dialogs shown by this class; the startup error
        /// dialog uses the same text as a literal.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return "Scanner Software Download Tool";
            }
        }

        private MainWindow _View;

        public MainWindow View
        {
            get { return _View; }
            // Wires every control event the wizard needs. A null window is stored but gets no
            // handlers. Each handler writes into a page model and, where the wizard's state may
            // depend on it, passes that page to Wizard.SetProperty.
            set
            {
                _View = value;
                if (_View == null) return;
                // Closing goes to OnClosing, which may cancel it. The wizard's Cancel goes to
                // OnCancel, which only records the answer in CancelButtonClosesWindow.
                _View.Closing += OnClosing;

                _View.wizard.Cancel += OnCancel;
                // Help opens the about dialog modally, owned by the main window.
                _View.wizard.Help += (s, e) =>
                    {
                        AboutWindow dlg = new AboutWindow();
                        dlg.Owner = this._View;
                        dlg.ShowDialog();
                    };

                _View.wizard.PageChanged += OnPageChanged;

                // The search text goes into the product page model on every change, and passing
                // the page again lets the wizard re-read it.
                _View.modelSearchTextBox.TextChanged += (s, e) =>
                    {
                        SelectProductPage.SearchBox = (s as System.Windows.Controls.TextBox).Text;
                        Wizard.SetProperty(SelectProductPage);
                    };
                _View.serialTextBox.TextChanged += (s, e) =>
                    {
                        // Each edit copies the whole text into the serial page model; verification
                        // waits until the hidden serial page is reached.
                        InputSerialPage.SerialNumber = _View.serialTextBox.Text;
                        Wizard.SetProperty(InputSerialPage);
                    };
                // Enter acts like Next. The text is stored first so CanNext reflects it, then
                // moving to InputSerialPageDummy makes OnPageChanged run the serial check.
                _View.serialTextBox.KeyDown += (s, e) =>
                    {
                        if (e.Key == System.Windows.Input.Key.Return)
                        {
                            InputSerialPage.SerialNumber = _View.serialTextBox.Text;
                            Wizard.SetProperty(InputSerialPage);
                            if (Wizard.CanNext) Wizard.CurrentPage = View.InputSerialPageDummy;
                        }
                    };

                //  Add TextBlockWithDescription
                _View.textBlockIcp.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockMiniDriver.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockTwain.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockIsis.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockMcd.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockIdrEngine.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockOcrEngine.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockUserUtility.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockScanButton.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockExportImportTool.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockManual.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockPageManager.MouseEnter += OnMouseOverTextBlock;
                _View.textBlockBizCard.MouseEnter += OnMouseOverTextBlock;
                //  Add CheckBoxWithDescription
                _View.checkBoxIcp.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxMiniDriver.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxTwain.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxIsis.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxMcd.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxIdrEngine.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxOcrEngine.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxUserUtility.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxScanButton.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxExportImportTool.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxManual.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxPageManager.MouseEnter += OnMouseOverCheckBox;
                _View.checkBoxBizCard.MouseEnter += OnMouseOverCheckBox;
                // Clicking any of these check boxes clears the list page's Icp, Twain and Isis
                // selection flags through OnClickCheckBox.
                _View.checkBoxIcp.Click += OnClickCheckBox;
                _View.checkBoxMiniDriver.Click += OnClickCheckBox;
                _View.checkBoxTwain.Click += OnClickCheckBox;
                _View.checkBoxIsis.Click += OnClickCheckBox;
                _View.checkBoxMcd.Click += OnClickCheckBox;
                _View.checkBoxIdrEngine.Click += OnClickCheckBox;
                _View.checkBoxOcrEngine.Click += OnClickCheckBox;
                _View.checkBoxUserUtility.Click += OnClickCheckBox;
                _View.checkBoxScanButton.Click += OnClickCheckBox;
                _View.checkBoxExportImportTool.Click += OnClickCheckBox;
                _View.checkBoxManual.Click += OnClickCheckBox;
                _View.checkBoxPageManager.Click += OnClickCheckBox;
                _View.checkBoxBizCard.Click += OnClickCheckBox;

                // Hovering these two grids shows fixed texts from the page model instead of a
                // control's Description.
                _View.gridMiniDriver.MouseEnter += (s, e) =>
                {
                    SoftwareListPage.SoftwareDescription = SoftwareListPage.TxtMiniDriverDescription;
                };
                _View.gridUserUtility.MouseEnter += (s, e) =>
                {
                    SoftwareListPage.SoftwareDescription = SoftwareListPage.TxtUserUtilityDescription;
                };

                // Finish marks the run as ended so closing skips the confirmation. Both options
                // may run: Explorer opens with /select so the created file is highlighted, and
                // Process.Start with the path alone hands the file to the shell to open.
                _View.wizard.Finish += (s, e) =>
                    {
                        isFinishedByButton = true;
                        if (FinishPage.OpenAfterFinishChecked)
                        {
                            Process.Start("explorer.exe", "/select," + FinishPage.DestinationPath);
                        }

                        if (FinishPage.RunInstallerChecked)
                        {
                            Process.Start(FinishPage.DestinationPath);
                        }
                    };
            }
        }

        /// <summary>
        /// Page models, each built from MainModel.IniManager in the constructor. OnPageChanged
        /// compares the wizard's current page with the view's page controls and passes the matching
        /// model to Wizard.SetProperty.
        /// </summary>
        public Wizard Wizard { get; set; }
        public WelcomePage WelcomePage { get; set; }
        public InitializePage InitializePage { get; set; }
        public SelectDestinationPage SelectDestinationPage { get; set; }
        public SelectProductPage SelectProductPage { get; set; }
        public InputSerialPage InputSerialPage { get; set; }
        public SelectSoftwarePage SelectSoftwarePage { get; set; }
        public SoftwareListPage SoftwareListPage { get; set; }
        public DownloadPage DownloadPage { get; set; }
        public FinishPage FinishPage { get; set; }

        /// <summary>
        /// Loads the model settings first. An ArgumentException from Initialize is logged with an
        /// error prefix, shown to the user, and a shutdown of the application is requested.
        /// </summary>
        public MainViewModel()
	    {
	        try
	        {
	            MainModel.Initialize();
	        }
	        catch (ArgumentException e)
	        {
                MainModel.WriteLog("<<ERROR>> " + e.Message);
	            MessageBox.Show(e.Message, "Scanner Software Download Tool", MessageBoxButton.OK,
	                            MessageBoxImage.Error);
	            Application.Current.Shutdown();
	        }

            // Every page model is built from MainModel.IniManager, so these lines come after
            // Initialize.
            this.Wizard = new Wizard(MainModel.IniManager);
            this.WelcomePage = new WelcomePage(MainModel.IniManager);
            this.InitializePage = new InitializePage(MainModel.IniManager);
            this.SelectDestinationPage = new SelectDestinationPage(MainModel.IniManager);
            this.SelectProductPage = new SelectProductPage(MainModel.IniManager);
            this.InputSerialPage = new InputSerialPage(MainModel.IniManager);
            this.SelectSoftwarePage = new SelectSoftwarePage(MainModel.IniManager);
            this.SoftwareListPage = new SoftwareListPage(MainModel.IniManager);
            this.DownloadPage = new DownloadPage(MainModel.IniManager);
            this.FinishPage = new FinishPage(MainModel.IniManager);

            // Cancel on the initialize page goes through the same Yes/No confirmation as the
            // wizard's Cancel button.
            InitializePage.ExecuteCancelCommand = OnCancelInitialize;
            // Retry puts the page back into its connecting state, then restarts the XML download
            // from a one-shot timer. The completion, error and need-update handlers attached on
            // the earlier visit are still subscribed, so they handle this attempt too.
            InitializePage.ExecuteRetryCommand = () =>
                                                     {
                                                         InitializePage.ConnectingVisibility = Visibility.Visible;
                                                         InitializePage.FailedConnectVisibility = Visibility.Hidden;
                                                         InitializePage.NeedUpdateVisibility = Visibility.Hidden;
                                                         InitializePage.FinishVisibility = Visibility.Hidden;
                                                         InitializePage.VersionVisibility = Visibility.Hidden;
                                                         Wizard.SetProperty(InitializePage);
                                                         // The timer stops itself on its first tick, so
                                                         // DownloadXmlData runs once, 500 ms after the click,
                                                         // on the dispatcher thread.
                                                         DispatcherTimer timer = new DispatcherTimer();
                                                         timer.Interval = TimeSpan.FromMilliseconds(500);
                                                         timer.Start();
                                                         timer.Tick += (s, args) =>
                                                                           {
                                                                               timer.Stop();
                                                                               MainModel.DownloadXmlData();
                                                                           };
                                                     };
            // Opens the tool's download page in the shell. The JpWebDlToolURL setting replaces the
            // default one when the current culture's LCID is 1041.
            InitializePage.ExecuteGetNewVersionCommand = () =>
                                                             {
                                                                 string downloadURL =
                                                                     Properties.Settings.Default.WebDlToolURL;
                                                                 if (CultureInfo.CurrentCulture.LCID == 1041)
                                                                 {
                                                                     downloadURL =
                                                                         Properties.Settings.Default.JpWebDlToolURL;
                                                                 }
                                                                 Process.Start(downloadURL);
                                                             };

            // A changed product choice or serial number passes the page to the wizard again so it
            // re-reads its state.
            SelectProductPage.SelectedProductChanged += () => Wizard.SetProperty(SelectProductPage);
            InputSerialPage.SerialNumberChanged += () => Wizard.SetProperty(InputSerialPage);
	        // The software-choice page reports whether everything is wanted; this picks where its
	        // Next leads, the full list page or the custom one.
	        SelectSoftwarePage.NextPageChange += selectAll =>
	                                                 {
	                                                     if (selectAll)
	                                                     {
	                                                         View.SelectSoftwarePage.NextPage = View.SoftwareListAllPage;
	                                                     }
	                                                     else
	                                                     {
	                                                         View.SelectSoftwarePage.NextPage =
	                                                             View.SoftwareListCustomPage;
	                                                     }
	                                                 };
	    }

	    /// <summary>
	    /// Runs whenever the garbage collector finalizes this object, not at a fixed point. It
	    /// removes the temporary download folder and leftover zip temp files; any error, such as a
	    /// missing destination folder, is swallowed and ends the rest of the cleanup.
	    /// </summary>
	    ~MainViewModel()
	    {
	        try
	        {
                if (Directory.Exists(tempDownloadFolder))
	            {
                    Directory.Delete(tempDownloadFolder, true);
	            }

                // Files matching DotNetZip-*.tmp directly in the destination folder are deleted
                // one by one.
                string[] tempFiles = Directory.GetFiles(SelectDestinationPage.DestinationFolder, "DotNetZip-*.tmp");
	            foreach (string tempFile in tempFiles)
	            {
	                File.Delete(tempFile);
	            }
	        }
	        catch
            {}
	    }

        /// <summary>
        /// Shows the hovered label's Description on the list page. It is wired only to
        /// TextBlockWithDescription controls, and the as cast result is used without a check.
        /// </summary>
        private void OnMouseOverTextBlock(object sender, RoutedEventArgs e)
        {
            TextBlockWithDescription textBlock = sender as TextBlockWithDescription;

            this.SoftwareListPage.SoftwareDescription = textBlock.Description;
        }

        /// <summary>
        /// Same as the label handler, for CheckBoxWithDescription controls.
        /// </summary>
        private void OnMouseOverCheckBox(object sender, RoutedEventArgs e)
        {
            CheckBoxWithDescription checkBox = sender as CheckBoxWithDescription;

            this.SoftwareListPage.SoftwareDescription = checkBox.Description;
        }

        /// <summary>
        /// Whichever box was clicked, the Icp, Twain and Isis selection flags on the list page are
        /// cleared; OnPageChanged clears the same flags when a list page is entered.
        /// </summary>
        private void OnClickCheckBox(object sender, RoutedEventArgs e)
        {
            this.SoftwareListPage.IcpSelected = false;
            this.SoftwareListPage.TwainSelected = false;
            this.SoftwareListPage.IsisSelected = false;
        }

	    /// <summary>
	    /// Asks through OnCancel, which records the answer in CancelButtonClosesWindow. On Yes the
	    /// window closes without a second prompt, because OnCancel also set isFinishedByButton. If
	    /// the catalogue was already loaded, the wizard then moves to the destination page.
	    /// </summary>
	    private void OnCancelInitialize()
	    {
	        OnCancel(null, null);
            if (_View.wizard.CancelButtonClosesWindow)
                _View.Close();
            if (xmlDownloaded)
	            this.Wizard.CurrentPage = this.View.SelectDestinationPage;
	    }

	    /// <summary>
	    /// Asks before closing unless a button path has already settled it; a No answer cancels the
	    /// close.
	    /// </summary>
	    private void OnClosing(object sender, CancelEventArgs e)
        {
            if (isFinishedByButton == false)
            {
                MessageBoxResult result = MessageBox.Show(MainModel.IniManager["MessageBox", "ConfirmCancel"],
                                                          WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Shows the Yes/No confirmation. No keeps the wizard open through
        /// CancelButtonClosesWindow; Yes lets it close and sets isFinishedByButton so OnClosing
        /// does not ask again. isShowingMessageBox brackets the modal call so a late XML completion
        /// does not navigate away meanwhile.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            isShowingMessageBox = true;

            MessageBoxResult result = MessageBox.Show(MainModel.IniManager["MessageBox", "ConfirmCancel"],
                                                      WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.No)
            {
                _View.wizard.CancelButtonClosesWindow = false;
            }
            else
            {
                isFinishedByButton = true;
                _View.wizard.CancelButtonClosesWindow = true;
            }

            isShowingMessageBox = false;
        }

        /// <summary>
        /// Handles every page arrival. It finds the current page by reference among the view's page
        /// controls, updates that page's model and may set CurrentPage again, which re-enters this
        /// method for the new page. UpdateLayout at the end refreshes the window after whichever
        /// branch ran.
        /// </summary>
        private void OnPageChanged(object sender, RoutedEventArgs e)
        {
            Xceed.Wpf.Toolkit.WizardPage currentPage = (sender as Xceed.Wpf.Toolkit.Wizard).CurrentPage;

            if (currentPage == View.WelcomePage)
            {
                this.Wizard.SetProperty(WelcomePage);
            }
            else if (currentPage == View.InitializePage)
            {
                this.Wizard.SetProperty(InitializePage);
                // Once the catalogue is loaded, coming back to this page passes straight through
                // to the destination page.
                if (xmlDownloaded)
                {
                    this.Wizard.CurrentPage = View.SelectDestinationPage;
                }
                else
                {
                    // The XML download starts 500 ms later from a one-shot timer. The result
                    // handlers are subscribed inside the tick, right before DownloadXmlData is
                    // called.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(500);
                    timer.Start();
                    timer.Tick += (s, args) =>
                                      {
                                          timer.Stop();
                                          // On success the wizard moves to the destination page,
                                          // unless the cancel confirmation is open at that moment.
                                          MainModel.DownloadXmlCompleted += () =>
                                                  {
                                                      if (!isShowingMessageBox)
                                                      {
                                                          this.Wizard.CurrentPage = View.SelectDestinationPage;
                                                      }
                                                  };
                                          // A failed download shows the failed-connect message
                                          // together with the finish and version parts; the
                                          // need-update case below differs only in showing the
                                          // need-update message instead.
                                          MainModel.DownloadXmlError += () =>
                                                                            {
                                                                                InitializePage.ConnectingVisibility =
                                                                                    Visibility.Hidden;
                                                                                InitializePage.FailedConnectVisibility =
                                                                                    Visibility.Visible;
                                                                                InitializePage.NeedUpdateVisibility =
                                                                                    Visibility.Hidden;
                                                                                InitializePage.FinishVisibility =
                                                                                    Visibility.Visible;
                                                                                InitializePage.VersionVisibility =
                                                                                    Visibility.Visible;
                                                                                this.Wizard.SetProperty(InitializePage);
                                                                            };
                                          MainModel.DownloadXmlNeedUpdate += () =>
                                                                                 {
                                                                                     InitializePage.ConnectingVisibility
                                                                                         = Visibility.Hidden;
                                                                                     InitializePage.
                                                                                         FailedConnectVisibility =
                                                                                         Visibility.Hidden;
                                                                                     InitializePage.
                                                                                         NeedUpdateVisibility =
                                                                                         Visibility.Visible;
                                                                                     InitializePage.FinishVisibility =
                                                                                         Visibility.Visible;
                                                                                     InitializePage.VersionVisibility =
                                                                                         Visibility.Visible;
                                                                                     this.Wizard.SetProperty(
                                                                                         InitializePage);
                                                                                 };
                                          MainModel.DownloadXmlData();
                                      };
                }
            }
            else if (currentPage == View.SelectDestinationPage)
            {
                // The product list is filled from MainModel.XmlProductList on the first arrival
                // only; xmlDownloaded is set here rather than in the completion handler.
                if (xmlDownloaded == false)
                {
                    xmlDownloaded = true;
                    SelectProductPage.ProductList.SetProperties(MainModel.XmlProductList);
                }
                this.Wizard.SetProperty(SelectDestinationPage);
            }
            else if (currentPage == View.SelectProductPage)
            {
                // check destination folder is writable
                bool isFolderWritable;

                // Probes the folder by creating it if needed and writing a one-byte temp.tmp, then
                // deleting it. FileMode.CreateNew throws when temp.tmp already exists, so a
                // leftover file of that name also counts as not writable. Any exception from
                // creating, writing or deleting lands in the catch.
                try
                {
                    if (!Directory.Exists(SelectDestinationPage.DestinationFolder))
                    {
                        Directory.CreateDirectory(SelectDestinationPage.DestinationFolder);
                    }

                    string tempFilePath = Path.Combine(SelectDestinationPage.DestinationFolder, "temp.tmp");
                    using (FileStream fileStream = new FileStream(tempFilePath, FileMode.CreateNew, FileAccess.Write))
                    {
                        fileStream.WriteByte(0xFF);
                    }

                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }

                    isFolderWritable = true;
                }
                catch
                {
                    isFolderWritable = false;
                }

                // The error names the folder and sends the wizard back to the destination page so
                // another folder can be picked.
                if (!isFolderWritable)
                {
                    MessageBox.Show(MainModel.IniManager["MessageBox", "AccessError2"]
                                    + "\n - " + SelectDestinationPage.DestinationFolder, WindowTitle, MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    this.Wizard.CurrentPage = _View.SelectDestinationPage;
                }
                else
                {
                    this.Wizard.SetProperty(SelectProductPage);
                }
            }
            else if (currentPage == View.InputSerialPage)
            {
                this.Wizard.SetProperty(InputSerialPage);
            }
            else if (currentPage == View.InputSerialPageDummy)
            {
                // check serial number
                if (SerialNumber.Verify(InputSerialPage.SerialNumber, SelectProductPage.SelectedProduct.Series,
                                        out product, out suffix) == false)
                {
                    // Verify checks the serial against the selected product's series and also
                    // writes the product and suffix fields that the later steps read. A rejected
                    // serial returns the user to the input page.
                    MessageBox.Show(MainModel.IniManager["MessageBox", "SerialNumberError"], WindowTitle,
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    this.Wizard.CurrentPage = View.InputSerialPage;
                }
                else
                {
                    // The list model is filled from the URL list for this product and suffix, and
                    // the three selection flags start cleared.
                    SoftwareListPage.SoftwareList.SetProperties(MainModel.XmlUrlList, product, suffix);
                    SoftwareListPage.IcpSelected = false;
                    SoftwareListPage.TwainSelected = false;
                    SoftwareListPage.IsisSelected = false;
                    // program for PaperStream CD
                    if (product.ProductCode == "SS092" || product.ProductCode == "SS094" || product.ProductCode == "SS095" || product.ProductCode == "SS096" || product.ProductCode == "SS097")
                    {
                        // For these codes the software-choice page is skipped: everything is
                        // marked as selected and the wizard jumps to the full list. isOptionCD
                        // records this for the Back target and for CreatePackage.
                        isOptionCD = true;
                        SelectSoftwarePage.AllSelected = true;
                        this.Wizard.CurrentPage = View.SoftwareListAllPage;
                    }
                    else
                    {
                        isOptionCD = false;
                        this.Wizard.CurrentPage = View.SelectSoftwarePage;
                    }

	                // When MainModel.AllSelectable is set, the mini driver and user utility
	                // entries are enabled after the list has been filled.
	                if (MainModel.AllSelectable)
	                {
                        SoftwareListPage.SoftwareList.MiniDriver.IsEnabled = true;
                        SoftwareListPage.SoftwareList.UserUtility.IsEnabled = true;
	                }
                }
            }
            else if (currentPage == View.SelectSoftwarePage)
            {
                this.Wizard.SetProperty(SelectSoftwarePage);
            }
            else if (currentPage == View.SoftwareListAllPage)
            {
                this.Wizard.SetProperty(SoftwareListPage);
                // Back from the full list leads to the page that came before it: the serial page
                // for the codes that skip the choice page, the choice page otherwise.
                if (isOptionCD)
                {
                    View.SoftwareListAllPage.PreviousPage = View.InputSerialPage;
                }
                else
                {
                    View.SoftwareListAllPage.PreviousPage = View.SelectSoftwarePage;
                }

                SoftwareListPage.IcpSelected = false;
                SoftwareListPage.TwainSelected = false;
                SoftwareListPage.IsisSelected = false;
                SoftwareListPage.SoftwareDescription = SoftwareListPage.TxtDefaultDescription;

                // Every item the list shows is marked for download; hidden items keep whatever
                // IsDownloaded value they had.
                if (SoftwareListPage.SoftwareList.Icp.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.Icp.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.MiniDriver.Visibility== Visibility.Visible)
                    SoftwareListPage.SoftwareList.MiniDriver.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.Twain.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.Twain.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.Isis.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.Isis.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.IdrEngine.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.IdrEngine.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.OcrEngine.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.OcrEngine.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.Mcd.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.Mcd.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.UserUtility.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.UserUtility.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.ScanButton.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.ScanButton.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.ExportImportTool.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.ExportImportTool.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.Manual.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.Manual.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.BizCard.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.BizCard.IsDownloaded = true;
                if (SoftwareListPage.SoftwareList.PageManager.Visibility == Visibility.Visible)
                    SoftwareListPage.SoftwareList.PageManager.IsDownloaded = true;

            }
            else if (currentPage == View.SoftwareListCustomPage)
            {
                // On the custom list only the description is reset; which items are downloaded is
                // left to the user's choices.
                this.Wizard.SetProperty(SoftwareListPage);
                SoftwareListPage.SoftwareDescription = SoftwareListPage.TxtDefaultDescription;
            }
            else if (currentPage == View.DownloadPage)
            {
                // Arriving at the download page starts the download with the package type chosen
                // on the destination page.
                this.Wizard.SetProperty(DownloadPage);
                DownloadSoftware(SelectDestinationPage.PackageType);
            }
            else if (currentPage == View.FinishPage)
            {
                // The open-folder option is switched on again every time the finish page is
                // entered.
                FinishPage.OpenAfterFinishChecked = true;
                this.Wizard.SetProperty(FinishPage);
            }

            _View.UpdateLayout();
        }

        /// <summary>
        /// Builds the download list and subscribes to the model's download and packaging events on
        /// the first call only, then calls DownloadFiles. A retry from the download error dialog
        /// calls this again and goes straight to DownloadFiles with the same list. From there the
        /// handlers carry the flow: all files done, packaging starts, packaging done, finish page.
        /// </summary>
        private void DownloadSoftware(PackageType packageType)
        {
            long tempDownloadSize = 0;
            if (isFirstDownload)
            {
                // Entries go in a fixed order: AutoSetup and a Root entry unless the code is
                // SS092, the WiX entry for MSI packages, then every item marked IsDownloaded, each
                // given its display name from the list page.
                if (product.ProductCode != "SS092")
                {
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.AutoSetup);
                }
                if (product.ProductCode != "SS092")
                {
                    // These four codes take a Root entry keyed by the product code; other products
                    // use the shared Root entry.
                    if (product.ProductCode == "SS094" || product.ProductCode == "SS095" || product.ProductCode == "SS096" ||
                        product.ProductCode == "SS097")
                    {
                        DownloadPage.DownloadSoftwareList.Add(
                            new Software(MainModel.XmlUrlList["Root", product.ProductCode]));
                    }
                    else
                    {
                        DownloadPage.DownloadSoftwareList.Add(new Software(MainModel.XmlUrlList["Root"]));
                    }
                }
                if (packageType == PackageType.Msi)
                {
                    DownloadPage.DownloadSoftwareList.Add(new Software(MainModel.XmlUrlList["WiX"]));
                }
                if (SoftwareListPage.SoftwareList.Icp.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.Icp.Name = SoftwareListPage.TxtIcpName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.Icp);
                }
                if (SoftwareListPage.SoftwareList.MiniDriver.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.MiniDriver.Name = SoftwareListPage.TxtMiniDriverName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.MiniDriver);
                }
                if (SoftwareListPage.SoftwareList.Twain.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.Twain.Name = SoftwareListPage.TxtTwainName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.Twain);
                }
                if (SoftwareListPage.SoftwareList.Isis.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.Isis.Name = SoftwareListPage.TxtIsisName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.Isis);
                }
                if (SoftwareListPage.SoftwareList.IdrEngine.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.IdrEngine.Name = SoftwareListPage.TxtIdrEngineName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.IdrEngine);
                }
                if (SoftwareListPage.SoftwareList.OcrEngine.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.OcrEngine.Name = SoftwareListPage.TxtOcrEngineName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.OcrEngine);
                }
                if (SoftwareListPage.SoftwareList.Mcd.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.Mcd.Name = SoftwareListPage.TxtMcdName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.Mcd);
                }
                if (SoftwareListPage.SoftwareList.UserUtility.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.UserUtility.Name = SoftwareListPage.TxtUserUtilityName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.UserUtility);
                }
                if (SoftwareListPage.SoftwareList.ScanButton.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.ScanButton.Name = SoftwareListPage.TxtScanButtonName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.ScanButton);
                }
                if (SoftwareListPage.SoftwareList.ExportImportTool.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.ExportImportTool.Name = SoftwareListPage.TxtExportImportToolName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.ExportImportTool);
                }
                if (SoftwareListPage.SoftwareList.Manual.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.Manual.Name = SoftwareListPage.TxtManualName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.Manual);
                }
                if (SoftwareListPage.SoftwareList.BizCard.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.BizCard.Name = SoftwareListPage.TxtBizCardName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.BizCard);
                }
                if (SoftwareListPage.SoftwareList.PageManager.IsDownloaded)
                {
                    SoftwareListPage.SoftwareList.PageManager.Name = SoftwareListPage.TxtPageManagerName;
                    DownloadPage.DownloadSoftwareList.Add(SoftwareListPage.SoftwareList.PageManager);
                }

                // Marks the first entry with a non-empty Name as downloading, so the list shows
                // activity before the model reports a start; entries without a name are passed
                // over.
                bool first = true;
                foreach (Software downloadSoftware in DownloadPage.DownloadSoftwareList)
                {
                    if (first && (downloadSoftware.Name != null && downloadSoftware.Name != ""))
                    {
                        downloadSoftware.Status = DownloadStatus.Downloading;
                        first = false;
                    }
                }

                // The folder name holds month, day and time to the second, so runs started in
                // different seconds get separate folders.
                tempDownloadFolder = Path.Combine(SelectDestinationPage.DestinationFolder,
                                                  "ScanSoftSetup_" + DateTime.Now.ToString("MMdd_HHmmss"));
                downloadFolder = tempDownloadFolder;
                // MSI packages are downloaded into a subfolder of the temporary folder, and that
                // subfolder is what CreatePackage receives.
                if (SelectDestinationPage.PackageType == PackageType.Msi)
                {
                    downloadFolder = Path.Combine(tempDownloadFolder, "MelbetecScanSetup");
                }

                DownloadPage.VisibilityStep1 = Visibility.Visible;
                DownloadPage.VisibilityStep2 = Visibility.Hidden;
                // Counts only the items the user chose, leaving out the AutoSetup and Root entries
                // (which SS092 does not get) and, for MSI, the WiX entry. Example: three chosen
                // items plus AutoSetup, Root and WiX make 6 entries, and 6 - 2 - 1 = 3.
                DownloadPage.DownloadNumber = DownloadPage.DownloadSoftwareList.Count - (product.ProductCode != "SS092" ? 2 : 0);
                if (packageType==PackageType.Msi)
                {
                    DownloadPage.DownloadNumber = DownloadPage.DownloadNumber - 1;
                }
                // Size covers every entry, the AutoSetup, Root and WiX ones included, and is the
                // denominator for download progress.
                foreach (Software software in DownloadPage.DownloadSoftwareList)
                {
                    DownloadPage.Size += software.Size;
                }

                // A file access error names the destination folder and sends the wizard back to
                // the list page the user came from, judged by AllSelected.
                MainModel.FileAccessError += e1 =>
                                                 {
                                                     MessageBox.Show(
                                                         MainModel.IniManager["MessageBox", "AccessError2"] + "\n - " +
                                                         SelectDestinationPage.DestinationFolder, WindowTitle,
                                                         MessageBoxButton.OK, MessageBoxImage.Error);
                                                     if (SelectSoftwarePage.AllSelected)
                                                     {
                                                         this.Wizard.CurrentPage = _View.SoftwareListAllPage;
                                                     }
                                                     else
                                                     {
                                                         this.Wizard.CurrentPage = _View.SoftwareListCustomPage;
                                                     }
                                                 };

                // Progress is a percentage of all entries: the size reported for the current
                // attempt plus what was finished before it, over Size. Example: Size 400, 100
                // carried over and 60 reported give 160 * 100 / 400 = 40.
                MainModel.DownloadEachFileCompleted += downloadedSize =>
                                                           {
                                                               var total = downloadedSize + downloadedSoftwareSize;
                                                               DownloadPage.Progress = (int) (total*100/DownloadPage.Size);
                                                           };

                // Matches by Name, so every entry with the started item's name is marked as
                // downloading.
                MainModel.DownloadSoftwareStart += software =>
                                                       {
                                                           foreach (Software downloadedSoftware in DownloadPage.DownloadSoftwareList)
                {
                    if (downloadedSoftware.Name == software.Name)
                    {
                        downloadedSoftware.Status = DownloadStatus.Downloading;
                    }
                }
                                                       };

                // Completion also matches by Name, then adds the item's size to the running total
                // used for retries.
                MainModel.DownloadSoftwareCompleted += software =>
                                                           {
                                                               foreach (Software downloadedSoftware in DownloadPage.DownloadSoftwareList)
                                                               {
                                                                   if (downloadedSoftware.Name == software.Name)
                                                                   {
                                                                       downloadedSoftware.Status = DownloadStatus.Complete;
                                                                   }
                                                               }
                                                               // tempDownloadSize is a local of the first call
                                                               // only. These handlers live on in its closure, so on
                                                               // a retry the DownloadFileError handler reads the
                                                               // total gathered during that first call.
                                                               tempDownloadSize += software.Size;
                                                           };

                // Uses the Windows Forms message box because the WPF MessageBoxButton set has no
                // Retry/Cancel pair. Retry carries the completed total into downloadedSoftwareSize
                // and calls DownloadSoftware again; Cancel closes the window through its
                // dispatcher without the closing prompt.
                MainModel.DownloadFileError += () =>
                                                   {
                                                       System.Windows.Forms.DialogResult dialogResult =
                                                           System.Windows.Forms.MessageBox.Show(
                                                               MainModel.IniManager["MessageBox", "DownloadError2"],
                                                               WindowTitle,
                                                               System.Windows.Forms.MessageBoxButtons.RetryCancel,
                                                               System.Windows.Forms.MessageBoxIcon.Error);
                                                       if (dialogResult == System.Windows.Forms.DialogResult.Retry)
                                                       {
                                                           downloadedSoftwareSize = tempDownloadSize;
                                                           DownloadSoftware(packageType);
                                                       }
                                                       else
                                                       {
                                                           isFinishedByButton = true;
                                                           this.View.Dispatcher.Invoke(new Action(this.View.Close));
                                                       }
                                                   };

                // Once every file is in, the page switches to its second step and the bar restarts
                // at zero for packaging.
                MainModel.DownloadAllFilesCompleted += () =>
                                                           {
                                                               DownloadPage.VisibilityStep1 = Visibility.Hidden;
                                                               DownloadPage.VisibilityStep2 = Visibility.Visible;
                                                               DownloadPage.Progress = 0;

                                                               // Zip saving drives the bar on a 0 to 50 scale:
                                                               // after each written entry it shows EntriesSaved *
                                                               // 50 / EntriesTotal, so 30 of 60 entries gives 25.
                                                               // CreateSfx reports values that are shown as they
                                                               // arrive.
                                                               MainModel.CreatePackageProcess =
                                                                   (s2, e2) =>
                                                                       {
                                                                           if (e2.EventType ==
                                                                               ZipProgressEventType.Saving_AfterWriteEntry)
                                                                           {
                                                                               DownloadPage.Progress = e2.EntriesSaved*50/e2.EntriesTotal;
                                                                           }
                                                                       };

	                                                           MainModel.CreateSfx += progress =>
	                                                                                  {
	                                                                                      DownloadPage.Progress = progress;
	                                                                                  };


                                                               // On packaging failure the partly written exe and
                                                               // any temp zip named by MainModel.tempZipPath are
                                                               // deleted, with errors ignored. The message names
                                                               // the destination folder, and the log path too when
                                                               // the exception is exactly a WiXException, not a
                                                               // subclass. Retry reruns CreatePackage with the same
                                                               // arguments; Cancel closes the window without
                                                               // prompting.
                                                               MainModel.CreatePackageError += (exeFile, e) =>
                                                                                                   {
                                                                                                       try
                                                                                                       {
                                                                                                           File.Delete(exeFile);
                                                                                                           if (!string.IsNullOrEmpty(MainModel.tempZipPath) && File.Exists(MainModel.tempZipPath))
                                                                                                           {
                                                                                                               File.Delete(MainModel.tempZipPath);
                                                                                                           }
                                                                                                       }
                                                                                                       catch {}
                                                                                                       string errText =
                                                                                                           MainModel.IniManager["MessageBox",
                                                                                                                  "AccessError3"];
                                                                                                       errText +=
                                                                                                           "\n" +
                                                                                                           SelectDestinationPage.DestinationFolder;

                                                                                                       if (e.GetType() == typeof (WiXException))
                                                                                                       {
                                                                                                           errText += "\n\n";
                                                                                                           errText += "Error Log : " + MainModel.LogPath;
                                                                                                       }

	                                                                                                  System.Windows.Forms.DialogResult result =
		                                                                                                  System.Windows.Forms.MessageBox.Show(errText,
		                                                                                                                                       WindowTitle,
		                                                                                                                                       System.Windows.Forms.MessageBoxButtons.RetryCancel,
		                                                                                                                                       System.Windows.Forms.MessageBoxIcon.Error);
		                                                                                                  if (result ==
		                                                                                                      System.Windows.Forms.DialogResult.Retry)
		                                                                                                  {
		                                                                                                      MainModel
			                                                                                                      .CreatePackage(downloadFolder, SelectDestinationPage.DestinationFolder, product, suffix, SelectDestinationPage.PackageType, isOptionCD);
		                                                                                                  }
		                                                                                                  if (result ==
		                                                                                                      System.Windows.Forms.DialogResult.Cancel)
		                                                                                                  {
		                                                                                                      isFinishedByButton = true;
		                                                                                                      this.View.Dispatcher.Invoke(new Action(this.View.Close));
		                                                                                                  }
	                                                                                                  };

	                                                               // Success stores the created path for the finish
	                                                               // page's open and run options and moves the wizard
	                                                               // there.
	                                                               MainModel.CreatePackageCompleted += createdPath =>
		                                                                                                   {
		                                                                                                       FinishPage.DestinationPath = createdPath;
		                                                                                                       this.Wizard.CurrentPage = View.FinishPage;
		                                                                                                   };

	                                                               // Packaging starts only after the progress, error
	                                                               // and completion handlers above are attached, so its
	                                                               // reports from the start are caught.
	                                                               MainModel.CreatePackage(downloadFolder, SelectDestinationPage.DestinationFolder, product, suffix, SelectDestinationPage.PackageType, isOptionCD);
	                                                           };

            }
            // Cleared after the first pass so later calls skip the list building and
            // subscriptions; DownloadFiles itself runs on every call.
            isFirstDownload = false;

            MainModel.DownloadFiles(DownloadPage.DownloadSoftwareList, downloadFolder, SelectDestinationPage.PackageType);
        }
    }
}
