// Stand-in for Prism's Prism.Modularity.ModuleInfo (Prism is served by no registry here):
// only what the module catalog needs to remember about each module.
using System;

namespace Prism.Modularity
{
    public class ModuleInfo
    {
        public ModuleInfo(Type moduleType, InitializationMode initializationMode)
        {
            ModuleType = moduleType;
            InitializationMode = initializationMode;
        }

        public Type ModuleType { get; }

        public InitializationMode InitializationMode { get; }
    }
}
