using System;
using System.Windows;

namespace evnedor.WPF.BatterySaver
{
    /// <summary>
    /// The application; it opens the prompt window.
    /// </summary>
    public class App : Application
    {
        public void InitializeComponent()
        {
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
        }
    }
}
