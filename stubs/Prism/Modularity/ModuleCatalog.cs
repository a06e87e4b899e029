// Stand-in for Prism's Prism.Modularity.ModuleCatalog (Prism is served by no registry here):
// only the members the project calls, written from those calls.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IReadOnlyList<Type> Modules => _modules;

        public ModuleCatalog AddModule(Type moduleType)
        {
            AddModule(moduleType, InitializationMode.WhenAvailable);
            return this;
        }

        public IModuleCatalog AddModule(Type moduleType, InitializationMode initializationMode)
        {
            if (moduleType == null)
                throw new ArgumentNullException(nameof(moduleType));
            if (!typeof(IModule).IsAssignableFrom(moduleType))
                throw new ArgumentException($"{moduleType} does not implement {typeof(IModule)}.", nameof(moduleType));
            // A duplicate throws here as soon as it is added. Prism's catalog throws
            // DuplicateModuleException later, on Validate.
            if (_modules.Contains(moduleType))
                throw new ArgumentException($"{moduleType} is already in the module catalog.", nameof(moduleType));

            _modules.Add(moduleType);
            return this;
        }
    }
}
