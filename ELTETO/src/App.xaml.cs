/*
 * The application: App.xaml makes MainWindow the first window, hence Application.MainWindow, and
 * ends the process when it closes, whatever tool windows are still open.
 */
using System.Windows;

namespace ELTETO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
