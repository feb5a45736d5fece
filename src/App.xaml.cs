using System.Windows;

namespace RennoNia
{
    public partial class App : Application
    {
    }
}
