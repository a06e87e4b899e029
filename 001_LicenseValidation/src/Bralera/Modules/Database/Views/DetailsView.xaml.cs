using System.Windows.Controls;

namespace Bralera.Modules.Database.Views
{
    public partial class DetailsView : UserControl
    {
        public DetailsView()
        {
            InitializeComponent();
        }
    }
}
