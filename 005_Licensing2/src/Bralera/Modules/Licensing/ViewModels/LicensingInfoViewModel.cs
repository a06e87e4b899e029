using Prism.Mvvm;

namespace Bralera.Modules.Licensing.ViewModels
{
    /// <summary>
    /// Holds no state of its own; BindableBase supplies property change notification.
    /// </summary>
    public class LicensingInfoViewModel : BindableBase
    {
    }
}
