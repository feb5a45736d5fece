/*
 * Defines the wizard's last page. It hides every navigation button except Finish, fills its
 * captions from the FinishPage section of the INI data, and holds the two checkbox states and the
 * destination path that the view binds to. The constructor hands the INI data to PageBase first
 * and then calls SetIniData, so the base members are filled before the page's own texts.
 */
using System.Windows;

namespace RennoNia
{
    public class FinishPage : PageBase
    {
        #region プロパティ・メンバ変数
        /// <summary>
        /// These captions raise no change notification, so a view shows whatever SetIniData stored
        /// before the view bound to them.
        /// </summary>
        public string TxtMessage { get; set; }
        public string TxtOpenAfterFinish { get; set; }
        public string TxtRunInstaller { get; set; }
        public string TxtDownloadFile { get; set; }

        bool _OpenAfterFinishChecked = false;
        public bool OpenAfterFinishChecked
        {
            get { return _OpenAfterFinishChecked; }
            set
            {
                _OpenAfterFinishChecked = value;
                OnPropertyChanged("OpenAfterFinishChecked");
            }
        }

        bool _RunInstallerChecked = false;
        public bool RunInstallerChecked
        {
            get { return _RunInstallerChecked; }
            set
            {
                _RunInstallerChecked = value;
                OnPropertyChanged("RunInstallerChecked");
            }
        }

        private string _DestinationPath = "";
        public string DestinationPath
        {
            get { return _DestinationPath; }
            set
            {
                _DestinationPath = value;
                OnPropertyChanged("DestinationPath");
            }
        }

        #endregion

        public FinishPage(IniManager iniData) : base(iniData)
        {
            SetIniData(iniData);

            // Finish is the only button left usable on this page, and CanFinish enables it.
            NextVisibility = Visibility.Hidden;
            BackVisibility = Visibility.Hidden;
            CancelVisibility = Visibility.Hidden;
            VersionVisibility = Visibility.Hidden;
            FinishVisibility = Visibility.Visible;
            CanFinish = true;
        }

        #region メソッド
        public override void SetIniData(IniManager iniData)
        {
            // A null manager leaves every caption as it was.
            if (iniData == null) { return; }

            base.SetIniData(iniData);

            Title = iniData["FinishPage", "Title"];
            Description = iniData["FinishPage", "Description"];
            TxtMessage = iniData["FinishPage", "TxtMessage"];
            TxtOpenAfterFinish = iniData["FinishPage", "TxtOpenAfterFinish"];
            TxtRunInstaller = iniData["FinishPage", "TxtRunInstaller"];
            TxtDownloadFile = iniData["FinishPage", "TxtDownloadFile"];
        }
        #endregion
    }
}
