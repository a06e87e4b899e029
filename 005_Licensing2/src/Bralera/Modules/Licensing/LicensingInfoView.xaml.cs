using System.Windows.Controls;
using Bralera.Modules.Licensing.ViewModels;

namespace Bralera.Modules.Licensing
{
    public partial class LicensingInfoView : UserControl
    {
        /// <summary>
        /// DataContext is set after InitializeComponent, so the XAML bindings resolve against this
        /// view model.
        /// </summary>
        public LicensingInfoView(LicensingInfoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
