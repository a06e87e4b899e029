using System.Windows.Controls;

namespace Bralera.Modules.Database.Views
{
    public partial class EditPatientCustomDataFieldsView : UserControl
    {
        public EditPatientCustomDataFieldsView()
        {
            InitializeComponent();
        }
    }
}
