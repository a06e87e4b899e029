// Stand-in for Prism's Prism.Mvvm.ViewModelLocator (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System.ComponentModel;
using System.Windows;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
                new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoWireViewModelProperty, value);
        }

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d) || !(bool)e.NewValue || !(d is FrameworkElement))
                return;

            ViewModelLocationProvider.AutoWireViewModelChanged(d,
                (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
        }
    }
}
