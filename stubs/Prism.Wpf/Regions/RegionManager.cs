// Stand-in for Prism's Prism.Regions.RegionManager (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    // Keeps the view registrations and the controls that carry a region name, and joins them
    // from both sides: each view registered for a region is made through the container and put
    // into each control with that region name, whichever of the two came first.
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        // Region controls and region managers are seen from the attached property's static
        // callback; weak references keep neither of them alive.
        private static readonly List<WeakReference<DependencyObject>> _regionControls = new List<WeakReference<DependencyObject>>();
        private static readonly List<WeakReference<RegionManager>> _regionManagers = new List<WeakReference<RegionManager>>();

        private readonly IContainerProvider _container;
        private readonly List<KeyValuePair<string, Type>> _registrations = new List<KeyValuePair<string, Type>>();

        public RegionManager(IContainerProvider container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _regionManagers.Add(new WeakReference<RegionManager>(this));
        }

        public static string GetRegionName(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (regionName == null)
                throw new ArgumentNullException(nameof(regionName));
            if (viewType == null)
                throw new ArgumentNullException(nameof(viewType));

            _registrations.Add(new KeyValuePair<string, Type>(regionName, viewType));

            foreach (DependencyObject control in Alive(_regionControls))
            {
                if (GetRegionName(control) == regionName)
                    AddView(control, viewType);
            }

            return this;
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d) || e.NewValue == null)
                return;

            if (!Alive(_regionControls).Contains(d))
                _regionControls.Add(new WeakReference<DependencyObject>(d));

            string regionName = (string)e.NewValue;
            foreach (RegionManager manager in Alive(_regionManagers))
            {
                foreach (KeyValuePair<string, Type> registration in manager._registrations.ToList())
                {
                    if (registration.Key == regionName)
                        manager.AddView(d, registration.Value);
                }
            }
        }

        private void AddView(DependencyObject control, Type viewType)
        {
            object view = _container.Resolve(viewType);

            if (control is ContentControl contentControl)
                contentControl.Content = view;
            else if (control is ItemsControl itemsControl)
                itemsControl.Items.Add(view);
            else
                throw new InvalidOperationException($"A region can only be a ContentControl or an ItemsControl, not a {control.GetType()}.");
        }

        // The live targets, after dropping the references whose target is gone.
        private static List<T> Alive<T>(List<WeakReference<T>> references) where T : class
        {
            references.RemoveAll(r => !r.TryGetTarget(out _));
            var alive = new List<T>();
            foreach (WeakReference<T> reference in references)
            {
                if (reference.TryGetTarget(out T target))
                    alive.Add(target);
            }
            return alive;
        }
    }
}
