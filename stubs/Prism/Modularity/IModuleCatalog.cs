// Stand-in for Prism's Prism.Modularity.IModuleCatalog (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    public interface IModuleCatalog
    {
        IReadOnlyList<Type> Modules { get; }

        IModuleCatalog AddModule(Type moduleType, InitializationMode initializationMode);
    }
}
