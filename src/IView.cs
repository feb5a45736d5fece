/*
 * A DataContext that takes the window it serves; MainWindow hands itself over once it is loaded.
 */
namespace RennoNia
{
    public interface IView
    {
        MainWindow View { get; set; }
    }
}
