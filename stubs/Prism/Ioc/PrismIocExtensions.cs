// Stand-in for Prism's Prism.Ioc.PrismIocExtensions (Prism is served by no registry here):
// only the members the project calls, written from those calls, plus the generic
// registration and resolution forms the project uses.
using System;
using Prism.Unity;
using Unity;

namespace Prism.Ioc
{
    public static class PrismIocExtensions
    {
        public static IUnityContainer GetContainer(this IContainerProvider containerProvider)
        {
            // Only UnityContainerExtension passes here. Prism casts to
            // IContainerExtension<IUnityContainer> instead, so any other provider fails with
            // InvalidCastException.
            if (containerProvider is UnityContainerExtension extension)
                return extension.Instance;

            throw new InvalidOperationException("The container provider is not backed by a Unity container.");
        }

        public static T Resolve<T>(this IContainerProvider containerProvider)
        {
            return (T)containerProvider.Resolve(typeof(T));
        }

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry containerRegistry, T instance)
        {
            return containerRegistry.RegisterInstance(typeof(T), instance);
        }

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry containerRegistry, T instance, string name)
        {
            return containerRegistry.RegisterInstance(typeof(T), instance, name);
        }

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            return containerRegistry.Register(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            return containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry containerRegistry)
        {
            return containerRegistry.RegisterSingleton(typeof(T), typeof(T));
        }
    }
}
