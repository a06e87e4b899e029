using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace ObdeVex.Common.Tools
{
    /// <summary>
    /// Carries the user settings of the program's settings classes over from the previous version.
    /// </summary>
    public static class AssemblySettingsUpgrader
    {
        private static readonly string settingsAssemblyName = typeof(ApplicationSettingsBase).Assembly.GetName().Name;

        /// <summary>
        /// Upgrades and saves Default of every ApplicationSettingsBase subclass in the loaded
        /// assemblies that use settings.
        /// </summary>
        public static void UpgradeAssembliesSettings()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only an assembly compiled against the settings classes can define settings.
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == settingsAssemblyName))
                {
                    continue;
                }

                foreach (Type type in GetTypes(assembly))
                {
                    if (type == null || type.IsAbstract || !typeof(ApplicationSettingsBase).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    PropertyInfo defaultProperty = type.GetProperty("Default", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    if (defaultProperty?.GetValue(null) is ApplicationSettingsBase settings)
                    {
                        settings.Upgrade();
                        settings.Save();
                    }
                }
            }
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The types that did load; the others are null.
                return e.Types;
            }
        }
    }
}
