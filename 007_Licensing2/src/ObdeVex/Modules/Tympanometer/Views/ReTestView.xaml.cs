using System.Windows.Controls;

namespace ObdeVex.Modules.Tympanometer.Views
{
    public partial class ReTestView : UserControl
    {
        public ReTestView()
        {
            // Loads the XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}
