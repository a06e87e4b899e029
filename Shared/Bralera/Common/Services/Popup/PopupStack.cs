using System;
using System.Collections.Generic;
using Bralera.Common.Services.Popup.Abstract;

namespace Bralera.Common.Services.Popup
{
    /// <summary>
    /// Keeps the view model type of each registered dialog view.
    /// </summary>
    public class PopupStack : IPopupStack
    {
        private readonly Dictionary<Type, Type> viewModelTypes = new Dictionary<Type, Type>();

        public void Register<TView, TViewModel>()
        {
            viewModelTypes[typeof(TView)] = typeof(TViewModel);
        }
    }
}
