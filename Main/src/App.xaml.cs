using System.Windows;

namespace Main
{
    /// <summary>
    /// The program's start: App.xaml merges the resources and opens LoginWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
