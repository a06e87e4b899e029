using System.Windows;

namespace ObdeVex.MainUI.Views
{
    /// <summary>
    /// The shells' main window: the top bar and the regions that the shells fill.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
