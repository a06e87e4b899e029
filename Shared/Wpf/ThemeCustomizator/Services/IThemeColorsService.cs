using System.Collections.Generic;
using System.Windows.Media;

namespace ThemeCustomizator.Services
{
    /// <summary>
    /// A theme's colours, by the resource key that the views use.
    /// </summary>
    public interface IThemeColorsService
    {
        IReadOnlyDictionary<string, Color> Colors { get; }
    }
}
