using Prism.Mvvm;

namespace ObdeVex.Modules.Common.ViewModels
{
    public class SettingsDialogViewModel : BindableBase
    {
    }
}
