using System.Windows.Controls;

namespace ObdeVex.Modules.Common.Views
{
    public partial class StripSettingsView : UserControl
    {
        public StripSettingsView()
        {
            InitializeComponent();
        }
    }
}
