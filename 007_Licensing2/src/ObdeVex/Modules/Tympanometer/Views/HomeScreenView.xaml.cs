using System.Windows.Controls;

namespace ObdeVex.Modules.Tympanometer.Views
{
    public partial class HomeScreenView : UserControl
    {
        public HomeScreenView()
        {
            // Loads the XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}
