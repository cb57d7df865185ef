/*
 * A WPF window whose constructor only loads the content defined in its XAML and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using DataCollection.DataHelper;
using Microsoft.Win32;

namespace DataCollection
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
