/*
 * The version dialog that the wizard's Help button opens: the tool's name and its version.
 */
using System.Reflection;

namespace RennoNia
{
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();

            Title = MainModel.IniManager["Wizard", "Version"];
            nameText.Text = MainModel.IniManager["Application", "Name"];
            versionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
