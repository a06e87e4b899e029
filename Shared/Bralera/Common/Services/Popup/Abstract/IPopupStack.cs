namespace Bralera.Common.Services.Popup.Abstract
{
    /// <summary>
    /// The program's dialogs: each dialog view is registered with its view model.
    /// </summary>
    public interface IPopupStack
    {
        void Register<TView, TViewModel>();
    }
}
