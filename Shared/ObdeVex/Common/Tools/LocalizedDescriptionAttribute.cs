using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace ObdeVex.Common.Tools
{
    /// <summary>
    /// A description read from a resource type's strings under the given key, in the current UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string resourceKey;
        private readonly ResourceManager resourceManager;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            this.resourceKey = resourceKey;
            resourceManager = new ResourceManager(resourceType);
        }

        public override string Description => resourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture);
    }
}
