/*
 * Holds the bindable state of a multi-page WPF wizard: button captions, button visibilities and
 * enable flags shared by every page, plus each page's own texts and inputs. Wizard raises a change
 * notification from each property setter and reads its captions from an IniManager. Each page
 * class derives from PageBase and overrides SetIniData to call the base version first and then
 * read its own ini section, so one ini object fills both the shared and the page-specific texts.
 * Page constructors pass the ini data up through the base constructor and then adjust their own
 * starting state. Selection pages raise events when a product is chosen, a serial is edited or the
 * all/custom choice changes, and the initialize page exposes commands built from Action fields
 * that callers assign.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;


namespace RennoNia
{
	//Wizardでのデータ操作に使用するクラス
    public class Wizard : ViewModelBase
    {
        //フィールド
        private string _Name; //Mainタイトル(タブにも使用)
		private string _Next; //「次へ」ボタン表記
		private string _Back; //「戻る」ボタン表記
		private string _Cancel; //「キャンセル」ボタン表記
		private string _Finish; //「完了」ボタン表記
        private string _Version; //Wizardのバージョン情報
		private Visibility _NextVisibility; //「次へ」ボタンの表示/非表示
		private Visibility _BackVisibility; //「戻る」ボタンの表示/非表示
		private Visibility _CancelVisibility; //「キャンセル」ボタンの表示/非表示
		private Visibility _FinishVisibility; //「完了」ボタンの表示/非表示
        private Visibility _VersionVisibility; //バージョン情報の表示/非表示
        private bool _CanNext; //次の画面へ移動できるならtrue
        private bool _CanBack; //前の画面へ戻れるならtrue
        private bool _CanCancel; //ダウンロードをキャンセルできるならtrue
        private bool _CanFinish; //ダウンロードを完了できるならtrue
        private bool _CanVersion; //バージョンを表示できるならtrue
        /// <summary>
        /// Not set by any constructor and not copied by SetProperty, so it stays null until
        /// assigned from outside.
        /// </summary>
        private WizardPage _CurrentPage; //現在表示しているページ


        //プロパティ
        public string Name
		{
			// Each setter stores the value and then raises OnPropertyChanged with the property
			// name as a literal string. The string must match the property name exactly or
			// bindings will not refresh, so a rename must update both.
			set { _Name = value; OnPropertyChanged("Name"); }
			get { return _Name; }
		}
		public string Next
		{
			set { _Next = value; OnPropertyChanged("Next"); }
			get { return _Next; }
		}
		public string Back
		{
			set { _Back = value; OnPropertyChanged("Back"); }
			get { return _Back; }
		}
		public string Cancel
		{
			set { _Cancel = value; OnPropertyChanged("Cancel"); }
			get { return _Cancel; }
		}
		public string Finish
		{
			set { _Finish = value; OnPropertyChanged("Finish"); }
			get { return _Finish; }
		}
		public string Version
		{
			set { _Version = value; OnPropertyChanged("Version"); }
			get { return _Version; }
		}
		public Visibility NextVisibility
		{
			set { _NextVisibility = value; OnPropertyChanged("NextVisibility"); }
			get { return _NextVisibility; }
		}
		public Visibility BackVisibility
		{
			set { _BackVisibility = value; OnPropertyChanged("BackVisibility"); }
			get { return _BackVisibility; }
		}
		public Visibility CancelVisibility
		{
			set { _CancelVisibility = value; OnPropertyChanged("CancelVisibility"); }
			get { return _CancelVisibility; }
		}
		public Visibility FinishVisibility
		{
			set { _FinishVisibility = value; OnPropertyChanged("FinishVisibility"); }
			get { return _FinishVisibility; }
        }
        public Visibility VersionVisibility
		{
			set { _VersionVisibility = value; OnPropertyChanged("VersionVisibility"); }
			get { return _VersionVisibility; }
        }

        public bool CanNext
        {
            set { _CanNext = value; OnPropertyChanged("CanNext"); }
            get { return _CanNext; }
        }
        public bool CanBack
        {
            set { _CanBack = value; OnPropertyChanged("CanBack"); }
            get { return _CanBack; }
        }
        public bool CanCancel
        {
            set { _CanCancel = value; OnPropertyChanged("CanCancel"); }
            get { return _CanCancel; }
        }
        public bool CanFinish
        {
            set { _CanFinish = value; OnPropertyChanged("CanFinish"); }
            get { return _CanFinish; }
        }
        public bool CanVersion
        {
            set { _CanVersion = value; OnPropertyChanged("CanVersion"); }
            get { return _CanVersion; }
        }

        public WizardPage CurrentPage
        {
            set { _CurrentPage = value; OnPropertyChanged("CurrentPage"); }
            get { return _CurrentPage; }
        }


        //コンストラクタ
        public Wizard()
        {
            // Texts start as empty strings here, whereas the ini constructor leaves them null when
            // it is given null ini data.
            this.Name = "";
            this.Next = "";
            this.Back = "";
            this.Cancel = "";
			this.Finish = "";
            this.Version = "";
			this.NextVisibility = Visibility.Visible;
			this.BackVisibility = Visibility.Visible;
			this.CancelVisibility = Visibility.Visible;
			// Finish starts Hidden while the other buttons start Visible. All five Can flags start
			// true, so each page must switch off what it does not allow.
			this.FinishVisibility = Visibility.Hidden;
			this.VersionVisibility = Visibility.Visible;
            this.CanNext = true;
            this.CanBack = true;
            this.CanCancel = true;
            this.CanFinish = true;
            this.CanVersion = true;
        }

		/// <summary>
		/// With null iniData, SetIniData does nothing and the six texts keep their default null.
		/// Because SetIniData is virtual, a derived page's override runs here, during base
		/// construction.
		/// </summary>
		public Wizard(IniManager iniData)
		{
			SetIniData(iniData);
			this.NextVisibility = Visibility.Visible;
			this.BackVisibility = Visibility.Visible;
			this.CancelVisibility = Visibility.Visible;
			this.FinishVisibility = Visibility.Hidden;
			this.VersionVisibility = Visibility.Visible;
            this.CanNext = true;
            this.CanBack = true;
            this.CanCancel = true;
            this.CanFinish = true;
            this.CanVersion = true;
		}

        /// <summary>
        /// Copies through SetProperty, so each assignment raises its own change notification.
        /// CurrentPage is not copied.
        /// </summary>
        public Wizard(Wizard source)
        {
            SetProperty(source);
        }


        //メソッド
        //Wizardのプロパティを変更
        public void SetProperty(Wizard source)
        {
            // Assigns through the properties rather than the fields so listeners see every change.
            // source must not be null, because its members are read without a check.
            this.Name = source.Name;
            this.Next = source.Next;
            this.Back = source.Back;
            this.Cancel = source.Cancel;
			this.Finish = source.Finish;
            this.Version = source.Version;
			this.NextVisibility = source.NextVisibility;
			this.BackVisibility = source.BackVisibility;
			this.CancelVisibility = source.CancelVisibility;
			this.FinishVisibility = source.FinishVisibility;
			this.VersionVisibility = source.VersionVisibility;
            this.CanNext = source.CanNext;
            this.CanBack = source.CanBack;
            this.CanCancel = source.CanCancel;
            this.CanFinish = source.CanFinish;
            this.CanVersion = source.CanVersion;
        }

		//iniからデータを設定 派生クラスにて使用用
		public virtual void SetIniData(IniManager iniData)
		{
			// A null iniData leaves every text unchanged instead of throwing.
			if ( iniData != null )
			{
				//WizardのValueをアップデート
				this.Name = iniData["Application", "Name"];
				this.Next = iniData["Wizard", "Next"];
				this.Back = iniData["Wizard", "Back"];
				this.Cancel = iniData["Wizard", "Cancel"];
				this.Finish = iniData["Wizard", "Finish"];
				this.Version = iniData["Wizard", "Version"];
			}
			return;
		}
    }

	//ウィザード上のページ
    public class PageBase : Wizard
    {
		/// <summary>
		/// Title and Description are plain auto-properties with no change notification, so a view
		/// sees the values present when it binds. They are filled by each page's SetIniData
		/// override.
		/// </summary>
		public string Title { get; set; }
		public string Description { get; set; }

		public PageBase()
		{
		}

		public PageBase(IniManager iniData)
			: base(iniData)
		{
		}

		public override void SetIniData(IniManager iniData)
		{
			// Only forwards to Wizard.SetIniData. Page classes override this and call it first, so
			// the shared captions are loaded before their own section.
			base.SetIniData(iniData);
			return;
		}
    }

	//Welcomeページ
	public class WelcomePage : PageBase
	{

		public WelcomePage(IniManager iniData)
			: base(iniData)
		{
			SetIniData(iniData);
			// Welcome is the first page, so going back is disabled. This must come after base
			// construction, which sets CanBack to true.
			CanBack = false;
		}

		public override void SetIniData(IniManager iniData)
		{
			if ( iniData == null )
			{
				return;
			}

			base.SetIniData(iniData);
			Title = iniData["WelcomePage", "Title"];
			// The ini stores line breaks as the two characters backslash and n, and Replace turns
			// each pair into a real newline. For example, Hello\nWorld becomes two lines.
			Description = iniData["WelcomePage", "Description"].Replace("\\n", "\n");
		}
	}

	//Initializeページ
	public class InitializePage : PageBase
	{
		private ICommand _CancelCommand;
		/// <summary>
		/// Each Execute action must be assigned before its command property is first read. The
		/// getter builds the DelegateCommand once from the delegate value at that moment and caches
		/// it, so later assignments are not seen.
		/// </summary>
		public Action ExecuteCancelCommand;
		private ICommand _RetryCommand;
		public Action ExecuteRetryCommand;
		private ICommand _GetNewVersionCommand;
		public Action ExecuteGetNewVersionCommand;
		/// <summary>
		/// These three visibilities switch between the connecting, connection-failed and
		/// update-needed panels.
		/// </summary>
		private Visibility _ConnectingVisibility;
		private Visibility _FailedConnectVisibility;
		private Visibility _NeedUpdateVisibility;

		//プロパティ
		public string TxtConnecting { get; set; }
		public string TxtFailedConnect { get; set; }
		public string TxtNeedUpdate { get; set; }
		public string TxtCancel { get; set; }
		public string TxtRetry { get; set; }
		public string TxtGetNewVersion { get; set; }
		public ICommand CancelCommand
		{
			get
			{
				if(_CancelCommand == null)
				{
					_CancelCommand = new DelegateCommand(this, ExecuteCancelCommand);
				}
				return _CancelCommand;
			}
		}
		public ICommand RetryCommand
		{
			get
			{
				if ( _RetryCommand == null )
				{
					_RetryCommand = new DelegateCommand(this, ExecuteRetryCommand);
				}
				return _RetryCommand;
			}
		}
		public ICommand GetNewVersionCommand
		{
			get
			{
				if ( _GetNewVersionCommand == null )
				{
					_GetNewVersionCommand = new DelegateCommand(this, ExecuteGetNewVersionCommand);
				}
				return _GetNewVersionCommand;
			}
		}
		public Visibility ConnectingVisibility
		{
			set { _ConnectingVisibility = value; OnPropertyChanged("ConnectingVisibility"); }
			get { return _ConnectingVisibility; }
		}
		public Visibility FailedConnectVisibility
		{
			set { _FailedConnectVisibility = value; OnPropertyChanged("FailedConnectVisibility"); }
			get { return _FailedConnectVisibility; }
		}
		public Visibility NeedUpdateVisibility
		{
			set { _NeedUpdateVisibility = value; OnPropertyChanged("NeedUpdateVisibility"); }
			get { return _NeedUpdateVisibility; }
		}

		//コンストラクタ
		public InitializePage(IniManager iniData)
			: base(iniData)
		{
			SetIniData(iniData);
			// While the connection is being checked, every wizard button and the version are
			// hidden and only the connecting panel shows. Finish is already Hidden from the Wizard
			// constructor.
			NextVisibility = Visibility.Hidden;
			BackVisibility = Visibility.Hidden;
			CancelVisibility = Visibility.Hidden;
			VersionVisibility = Visibility.Hidden;
			ConnectingVisibility = Visibility.Visible;
			FailedConnectVisibility = Visibility.Hidden;
			NeedUpdateVisibility = Visibility.Hidden;
		}

		public override void SetIniData(IniManager iniData)
		{
			if ( iniData == null )
			{
				return;
			}

			base.SetIniData(iniData);
			Title = iniData["InitializePage", "Title"];
			Description = iniData["InitializePage", "Description"];
			TxtConnecting = iniData["InitializePage", "TxtConnecting"];
			// Only the failure and update-needed messages get newline conversion; the other texts
			// are used as written.
			TxtFailedConnect = iniData["InitializePage", "TxtFailedConnect"].Replace("\\n", "\n");
			TxtNeedUpdate = iniData["InitializePage", "TxtNeedUpdate"].Replace("\\n", "\n");
			TxtCancel = iniData["InitializePage", "TxtCancel"];
			TxtRetry = iniData["InitializePage", "TxtRetry"];
			TxtGetNewVersion = iniData["InitializePage", "TxtGetNewVersion"];
		}
	}


	//SelectDestinationページ
	public class SelectDestinationPage : PageBase
	{
		/// <summary>
		/// Field initializers run before the base constructor, so the getter returns an empty
		/// string rather than null even before the default path is set.
		/// </summary>
		private string _DestinationFolder = "";
		private PackageType _PackageType;

		//プロパティ
		public string TxtDestination { get; set; }
		public string TxtBrowse { get; set; }
		public string TxtPackageType { get; set; }
		public string TxtExe { get; set; }
		public string TxtMsi { get; set; }
		public string TxtIncludeSetupDir { get; set; }
		public string SetupDir { get; set; }
		/// <summary>
		/// SetupDirVisibility and SetupDir raise no change notification; here they are assigned
		/// only in the constructor.
		/// </summary>
		public Visibility SetupDirVisibility { get; set; }
        public string DestinationFolder
        {
            set
            {
                // TrimEnd removes every trailing backslash, so C:\Tools\\ is stored as C:\Tools
                // and the stored folder never ends in a separator.
                _DestinationFolder = value.TrimEnd('\\');
                OnPropertyChanged("DestinationFolder");
            }
            get
            {
                return _DestinationFolder;
            }
        }
		public PackageType PackageType
		{
			set { _PackageType = value; OnPropertyChanged("PackageType"); }
			get { return _PackageType; }
		}

		public SelectDestinationPage(IniManager iniData)
			: base(iniData)
		{
			SetIniData(iniData);
			//デフォルトのダウンロード場所を指定
			string defDownloadPath = System.IO.Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)).ToString();
			// Trimming first keeps the join below to a single backslash; a drive root such as C:\
			// becomes C:.
			defDownloadPath = defDownloadPath.TrimEnd('\\');
            DestinationFolder = defDownloadPath + @"\Downloads\ScannerSoftwareDownloadTool";
			SetupDirVisibility = Visibility.Hidden;

			// The setup directory row appears only when MainModel.SetupDir holds text. Otherwise
			// the row stays hidden and SetupDir stays null.
			if ( !string.IsNullOrEmpty(MainModel.SetupDir) )
			{
				SetupDirVisibility = Visibility.Visible;
				SetupDir = MainModel.SetupDir;
			}
		}

		public override void SetIniData(IniManager iniData)
		{
			if ( iniData == null )
			{
				return;
			}

			base.SetIniData(iniData);
			Title = iniData["SelectDestinationPage", "Title"];
			Description = iniData["SelectDestinationPage", "Description"];
			TxtDestination = iniData["SelectDestinationPage", "TxtDestination"];
			TxtBrowse = iniData["SelectDestinationPage", "TxtBrowse"];
			TxtPackageType = iniData["SelectDestinationPage", "TxtPackageType"];
			TxtExe = iniData["SelectDestinationPage", "TxtExe"];
			TxtMsi = iniData["SelectDestinationPage", "TxtMsi"];
			TxtIncludeSetupDir = iniData["SelectDestinationPage", "TxtIncludeSetupDir"];
		}
	}

	//Select Productページ
	public class SelectProductPage : PageBase
	{
		/// <summary>
		/// Backing delegate for SelectedProductChanged. The explicit add and remove accessors
		/// combine into it, so the setter can invoke it directly.
		/// </summary>
		private Action selectedProductChangedEventHandler;
		private string _SearchBox = "";
		private Product _SelectedProduct;

		//プロパティ
		public string TxtNote { get; set; }
		public string TxtSearchWaterMark { get; set; }

		public ProductViewModel ProductList { get; set; }
		public string SearchBox
		{
			set
			{
				_SearchBox = value;
				OnPropertyChanged("SearchBox");
				if ( ProductList != null )
				{
					// Pushes the search text into the list's filter. Before ProductList exists,
					// the text is only stored.
					ProductList.FilterText = _SearchBox;
				}
			}
			get { return _SearchBox; }
		}
		public Product SelectedProduct
		{
			set
			{
				_SelectedProduct = value;
				OnPropertyChanged("SelectedProduct");
				// A non-null product enables Next and notifies subscribers. Null disables Next
				// without raising the event.
				if ( _SelectedProduct != null )
				{
					CanNext = true;
					if ( selectedProductChangedEventHandler != null )
					{
						selectedProductChangedEventHandler();
					}
				}
				else
				{
					CanNext = false;
				}
			}
			get { return _SelectedProduct; }
		}
		
		//イベント

		public event Action SelectedProductChanged
		{
			add { selectedProductChangedEventHandler += value; }
			remove { selectedProductChangedEventHandler -= value; }
		}


		//コンストラクタ
		public SelectProductPage(IniManager iniData)
			: base(iniData)
		{
			SetIniData(iniData);
			// Assigning a new Product runs the setter, which sets CanNext to true. No subscriber
			// exists yet, so no event fires. CanNext is forced back to false below, so Next stays
			// disabled until a product is picked.
			SelectedProduct = new Product();
			ProductList = new ProductViewModel();
			CanNext = false;
		}

		public override void SetIniData(IniManager iniData)
		{
			if ( iniData == null )
			{
				return;
			}

			base.SetIniData(iniData);
			Title = iniData["SelectProductPage", "Title"];
			Description = iniData["SelectProductPage", "Description"];
			TxtSearchWaterMark = iniData["SelectProductPage", "TxtSearchWaterMark"];
			TxtNote = iniData["SelectProductPage", "TxtNote"];
		}
	}

	//InputSerialページ
	public class InputSerialPage : PageBase
	{
		private Action serialNumberChangedEventHandler;
		private string _SerialNumber = "";

		//プロパティ
		public string TxtSelectedProduct { get; set; }
		public string TxtSerialWaterMark { get; set; }

		public string SerialNumber
		{
			set
			{
				_SerialNumber = value;
				OnPropertyChanged("SerialNumber");
				// Eleven characters is the threshold: a 10-character entry keeps Next disabled,
				// while 11 or more enables it. SerialNumberChanged is raised in both cases after
				// CanNext is updated, so handlers read the new state.
				if ( _SerialNumber.Length < 11 )
				{
					CanNext = false;
					if ( serialNumberChangedEventHandler != null )
					{
						serialNumberChangedEventHandler();
					}
				}
				else
				{
					CanNext = true;
					if ( serialNumberChangedEventHandler != null )
					{
						serialNumberChangedEventHandler();
					}
				}
			}
			get { return _SerialNumber; }
		}


		//イベント

		public event Action SerialNumberChanged
		{
			add { serialNumberChangedEventHandler += value; }
			remove { serialNumberChangedEventHandler -= value; }
		}


		//コンストラクタ
		public InputSerialPage(IniManager iniData)
			: base (iniData)
		{
			SetIniData(iniData);
			// Next starts disabled because the serial starts empty.
			CanNext = false;
		}

		public override void SetIniData(IniManager iniData)
		{
			if ( iniData == null )
			{
				return;
			}

			base.SetIniData(iniData);
			Title = iniData["InputSerialPage", "Title"];
			Description = iniData["InputSerialPage", "Description"];
			TxtSelectedProduct = iniData["InputSerialPage", "TxtSelectedProduct"];
			TxtSerialWaterMark = iniData["InputSerialPage", "TxtSerialWaterMark"];
		}
	}

	//SelectSoftwareページ
	public class SelectSoftwarePage : PageBase
	{
		private Action<bool> nextPageEventHandler;
		/// <summary>
		/// Starts true, meaning the all-software option, without raising NextPageChange.
		/// </summary>
		private bool _AllSelected = true;
		
		private ICommand _RadioChangedCommand;
		
		//プロパティ
		public string TxtAll { get; set; }
		public string TxtCustom { get; set; }

		public bool AllSelected
		{
			set
			{
				_AllSelected = value;
				OnPropertyChanged("AllSelected");
				// The handler is invoked without a null check, so a NextPageChange subscriber must
				// be attached before AllSelected is set.
				nextPageEventHandler(_AllSelected);
			}
			get
			{
				return _AllSelected;
			}
		}

		//ラジオボタンをクリック
		public ICommand RadioChangedCommand
		{
			get
			{
				if ( _RadioChangedCommand == null )
				{
					_RadioChangedCommand = new DelegateCommand(this, ExecuteRadioChangedCommand);
				}
				return _RadioChangedCommand;
			}
		}

		public void ExecuteRadioChangedCommand(object isAllChecked)
		{
            // The command parameter must be a boxed bool, true for the all option; a parameter of
            // any other type throws on the cast.
            AllSelected = (bool)isAllChecked;
		}


		//イベント

		public event Action<bool> NextPageChange
		{
			add { nextPageEventHandler += value; }
			remove { nextPageEventHandler -= value; }
		}

		//コンストラクタ
		public SelectSoftwarePage(IniManager iniData)
			: base(iniData)
		{
			SetIniData(iniData);
		}

		public override void SetIniData(IniManager iniData)
		{
			if ( iniData == null )
			{
				return;
			}

			base.SetIniData(iniData);
			Title = iniData["SelectSoftwarePage", "Title"];
			Description = iniData["SelectSoftwarePage", "Description"];
			TxtAll = iniData["SelectSoftwarePage", "TxtAll"];
			TxtCustom = iniData["SelectSoftwarePage", "TxtCustom"];
		}
	}
}
