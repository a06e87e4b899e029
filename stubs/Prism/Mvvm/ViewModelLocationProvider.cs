// Stand-in for Prism's Prism.Mvvm.ViewModelLocationProvider (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;
using System.Collections.Generic;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Func<object>> _factories = new Dictionary<string, Func<object>>();
        private static Func<Type, object> _defaultViewModelFactory = Activator.CreateInstance;

        public static void Register(string viewTypeName, Func<object> factory)
        {
            lock (_factories)
                _factories[viewTypeName] = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public static void SetDefaultViewModelFactory(Func<Type, object> viewModelFactory)
        {
            _defaultViewModelFactory = viewModelFactory ?? throw new ArgumentNullException(nameof(viewModelFactory));
        }

        // A factory registered for the view's type name wins; otherwise the view model named by
        // convention is looked for in the view's assembly and made by the default factory.
        // Nothing is set when neither is found.
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            Type viewType = view.GetType();

            Func<object> factory;
            lock (_factories)
                _factories.TryGetValue(viewType.ToString(), out factory);

            object viewModel;
            if (factory != null)
            {
                viewModel = factory();
            }
            else
            {
                Type viewModelType = GetViewModelTypeByConvention(viewType);
                if (viewModelType == null)
                    return;
                viewModel = _defaultViewModelFactory(viewModelType);
            }

            setDataContextCallback(view, viewModel);
        }

        // Foo.Views.MainWindow -> Foo.ViewModels.MainWindowViewModel; Foo.Views.XView -> Foo.ViewModels.XViewModel.
        private static Type GetViewModelTypeByConvention(Type viewType)
        {
            string name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
