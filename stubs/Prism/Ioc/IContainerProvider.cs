// Stand-in for Prism's Prism.Ioc.IContainerProvider (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }
}
