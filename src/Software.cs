/*
 * Describes one downloadable software entry as a bindable item: its size, localized name and
 * description, source XML entries, visibility, enabled and download flags, and a status icon. Each
 * SetProperties overload fills the entry from one XmlSoftware, or from a manual setup and manual
 * pair, or resets it to a hidden, disabled placeholder. The constructors set the same defaults and
 * then call the matching overload. Setting Status drives Icon, and Icon is what raises the change
 * notification the view reacts to.
 */
using System.Windows;
using System.Xml.Serialization;

namespace RennoNia
{
    #region enum
    /// <summary>
    /// Progress state of an entry; Software maps each value to an icon path.
    /// </summary>
    public enum DownloadStatus
    {
        WillBeDownloaded,
        Downloading,
        Complete
    }
    #endregion

    /// <summary>
    /// 個別ソフトウェアクラス
    /// </summary>
    public class Software : ViewModelBase
    {
        #region プロパティ・メンバ変数
        public string Name { get; set; }

        private bool _IsDownloaded = true;
        public bool IsDownloaded
        {
            get { return _IsDownloaded; }
            set
            {
                _IsDownloaded = value;
                OnPropertyChanged("IsDownloaded");
            }
        }

        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Collapsed until an overload fills the entry, so unused entries take no layout space.
        /// </summary>
        private Visibility _Visibility = Visibility.Collapsed;
        public Visibility Visibility
        {
            get { return _Visibility; }
            set
            {
                _Visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Parsed from XmlSoftware.Size with long.Parse, which throws if the text is not a whole
        /// number.
        /// </summary>
        public long Size { get; private set; }
        public string Description { get; private set; }
        public XmlSoftware XmlSoftware { get; private set; }
        /// <summary>
        /// Set only by the two-source overloads. It holds the manual entry, while XmlSoftware holds
        /// the manual setup entry.
        /// </summary>
        public XmlSoftware XmlSoftwareManual { get; private set; }

        private DownloadStatus _Status;
        public DownloadStatus Status {
            get { return _Status; }
            // Status itself raises no notification; the view sees the change through Icon, which
            // this setter assigns. WillBeDownloaded and any unlisted value clear the icon.
            set
            {
                _Status = value;

                switch (_Status)
                {
                    case DownloadStatus.WillBeDownloaded:
                        Icon = "";
                        break;

                    case DownloadStatus.Downloading:
                        Icon = "Images/Downloading.png";
                        break;

                    case DownloadStatus.Complete:
                        Icon = "Images/Complete.png";
                        break;

                    default:
                        Icon = "";
                        break;
                }
            }
        }

        private string _Icon = "";
        public string Icon
        {
            get { return _Icon; }

            set
            {
                _Icon = value;
                OnPropertyChanged("Icon");
            }
        }
        #endregion

        #region コンストラクタ
        public Software()
        {
            IsDownloaded = false;
            IsEnabled = false;
            Visibility = Visibility.Collapsed;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";
        }

        public Software(XmlSoftware source)
        {
            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";
            SetProperties(source);
        }

        public Software(XmlSoftware source, IniManager iniData)
        {
            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";
            SetProperties(source, iniData);
        }

        public Software(XmlSoftware manualSetupSource, XmlSoftware manualSource)
        {
            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";
            SetProperties(manualSetupSource, manualSource);
        }

        public Software(XmlSoftware manualSetupSource, XmlSoftware manualSource, IniManager iniData)
        {
            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";
            SetProperties(manualSetupSource, manualSource, iniData);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Reset used for entries a product does not offer. It clears the flags only, so Size, Name
        /// and the XML sources keep any earlier values.
        /// </summary>
        public void SetProperties()
        {
            IsDownloaded = false;
            IsEnabled = false;
            Visibility = Visibility.Collapsed;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";
        }

        public void SetProperties(XmlSoftware source)
        {
            // A missing entry, such as an indexer lookup that found nothing, becomes a hidden
            // placeholder instead of an error.
            if (source == null)
            {
                SetProperties();
                return;
            }

            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";

            Size = long.Parse(source.Size);
            XmlSoftware = source;
        }

        public void SetProperties(XmlSoftware source, IniManager iniData)
        {
            // As in the overload above, a missing entry becomes a hidden placeholder.
            if (source == null)
            {
                SetProperties();
                return;
            }

            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";

            // The name and description come from the SoftwareList and SoftwareDescription INI
            // sections, keyed by the software code.
            Name = iniData["SoftwareList", source.SoftwareCode];
            Size = long.Parse(source.Size);

            Description = iniData["SoftwareDescription", source.SoftwareCode];
            XmlSoftware = source;
        }

        public void SetProperties(
            XmlSoftware manualSetupSource,
            XmlSoftware manualSource
            )
        {
            // Both parts are required; if either lookup failed, the whole manual entry is hidden.
            if (manualSetupSource == null || manualSource == null)
            {
                SetProperties();
                return;
            }

            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";

            // The size covers both downloads, so Size texts "1024" and "2048" give 3072.
            Size = long.Parse(manualSetupSource.Size) + long.Parse(manualSource.Size);
            XmlSoftware = manualSetupSource;
            XmlSoftwareManual = manualSource;
        }

        public void SetProperties(
            XmlSoftware manualSetupSource,
            XmlSoftware manualSource,
            IniManager iniData)
        {
            // As in the overload above, the whole manual entry is hidden if either lookup failed.
            if (manualSetupSource == null || manualSource == null)
            {
                SetProperties();
                return;
            }

            IsDownloaded = true;
            IsEnabled = true;
            Visibility = Visibility.Visible;
            Status = DownloadStatus.WillBeDownloaded;
            Icon = "";

            // The localized texts are keyed by the manual's code, not the setup's code.
            Name = iniData["SoftwareList", manualSource.SoftwareCode];
            Size = long.Parse(manualSetupSource.Size) + long.Parse(manualSource.Size);
            Description = iniData["SoftwareDescription", manualSource.SoftwareCode];
            XmlSoftware = manualSetupSource;
            XmlSoftwareManual = manualSource;
        }
        #endregion
    }
}
