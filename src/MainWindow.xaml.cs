/*
 * Code-behind for the main wizard window that ties XAML events to the view model held in
 * DataContext. Once loaded, the window hands itself to that DataContext through IView, while other
 * handlers cast DataContext to MainViewModel, so it must be both. The handlers enable Next only
 * while a device is selected, route the software page to the all or custom list, fill the
 * destination folder from a folder dialog, and clear a download flag.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Security;

//FolderBrowserDialog用
using System.Windows.Forms;

namespace RennoNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            Loaded += This_Loaded;
        }

        /// <summary>
        /// DataContext must be set and implement IView by the time Loaded fires, or this cast
        /// throws.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            ((IView)this.DataContext).View = this;
        }

        private void OnListBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            //得たい情報 ListBoxの実描画書領域
            ScrollViewer sclView = (ScrollViewer)FindControl(this.lstDevice, typeof(ScrollViewer));
            // Both searches start at lstDevice and return the first match; if the template lacks
            // either type, the result is null and the width assignment throws.
            WrapPanel wrapPanel = (WrapPanel)FindControl(this.lstDevice, typeof(WrapPanel));

            //得た情報を反映しつつ、ScrollViewerの一部で横スクロール出るように対応
            wrapPanel.Width = sclView.ActualWidth;
        }

        private DependencyObject FindControl(DependencyObject obj, Type controlType)
        {
            if (obj == null)
            {
                return null;
            }
            // Types must match exactly, so a subclass of the requested type is never returned;
            // children are searched depth-first in index order.
            if (obj.GetType() == controlType) 
            { 
                return obj;
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                DependencyObject res = FindControl(child, controlType);

                if (res != null && res.GetType() == controlType) { return res; }

            }
            return null;
        }

        private void lstDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstDevice.SelectedItem == null)
            {
                this.wizard.CanSelectNextPage = false;
            }
            else
            {
                this.wizard.CanSelectNextPage = true;
            }
        }

        private void AllRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.SelectSoftwarePage.NextPage = this.SoftwareListAllPage;
        }

        private void CustomRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.SelectSoftwarePage.NextPage = this.SoftwareListCustomPage;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog();

            string sUserFolder = System.Environment.GetEnvironmentVariable ("USERPROFILE");
            // The dialog opens on Downloads under USERPROFILE and uses the destination text as its
            // description; the chosen path is stored only when the user confirms with OK.
            dialog.SelectedPath = sUserFolder + "\\Downloads";
            dialog.Description = ((MainViewModel)this.DataContext).SelectDestinationPage.TxtDestination;

            var dr = dialog.ShowDialog();

            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                ((MainViewModel)this.DataContext).SelectDestinationPage.DestinationFolder = dialog.SelectedPath;
            }

            dialog.Dispose();
        }

        private void ClearMiniDriverButton_Click(object sender, RoutedEventArgs e)
        {
            ((MainViewModel)this.DataContext).SoftwareListPage.SoftwareList.MiniDriver.IsDownloaded = false;
        }
    }
}
