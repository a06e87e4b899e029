// Stand-in for Prism's Prism.Ioc.IContainerRegistry (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterInstance(Type type, object instance, string name);

        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry RegisterSingleton(Type from, Type to);
    }
}
