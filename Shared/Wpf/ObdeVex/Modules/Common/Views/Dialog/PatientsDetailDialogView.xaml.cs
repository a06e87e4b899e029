using System.Windows.Controls;

namespace ObdeVex.Modules.Common.Views.Dialog
{
    public partial class PatientsDetailDialogView : UserControl
    {
        public PatientsDetailDialogView()
        {
            // Loads the XAML markup. Without this call the control stays empty.
            InitializeComponent();
        }
    }
}
