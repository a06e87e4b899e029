using System.Windows.Controls;

namespace ObdeVex.Modules.Common.Views
{
    public partial class PatientIdView : UserControl
    {
        public PatientIdView()
        {
            InitializeComponent();
        }
    }
}
