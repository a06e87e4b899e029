using System.Collections.Generic;
using System.Windows.Media;
using ThemeCustomizator.Services;

namespace ThemeCustomizator.ThemeDefinitions
{
    /// <summary>
    /// The ObdeVex colours.
    /// </summary>
    public class ObdeVexTheme : IThemeColorsService
    {
        /// <summary>
        /// Only TopBar and TopBarForeground are defined. Indexing any other key throws
        /// KeyNotFoundException.
        /// </summary>
        public IReadOnlyDictionary<string, Color> Colors { get; } = new Dictionary<string, Color>
        {
            ["TopBar"] = Color.FromRgb(0x1F, 0x4E, 0x79),
            ["TopBarForeground"] = System.Windows.Media.Colors.White
        };
    }
}
