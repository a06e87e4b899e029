using Prism.Mvvm;

namespace Bralera.Modules.Database.ViewModels
{
    public class EditPatientCustomDataFieldsViewModel : BindableBase
    {
    }
}
