using System.Windows.Controls;

namespace Bralera.Modules.Database.Views
{
    public partial class FilesView : UserControl
    {
        public FilesView()
        {
            InitializeComponent();
        }
    }
}
