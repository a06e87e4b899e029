using System.Windows.Controls;

namespace ObdeVex.Modules.Tympanometer.Views
{
    public partial class TestView : UserControl
    {
        public TestView()
        {
            // Loads the XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}
