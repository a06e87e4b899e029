using System.Windows.Controls;

namespace Bralera.Modules.Database.Views
{
    public partial class CommentsView : UserControl
    {
        public CommentsView()
        {
            InitializeComponent();
        }
    }
}
