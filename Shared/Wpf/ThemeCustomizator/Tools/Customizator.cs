using System.Windows;
using System.Windows.Media;
using ThemeCustomizator.Services;

namespace ThemeCustomizator.Tools
{
    /// <summary>
    /// Puts the theme's colours into the application's resources, as brushes named
    /// "&lt;key&gt;Brush", where the views' dynamic resources pick them up.
    /// </summary>
    public class Customizator
    {
        private readonly IThemeColorsService theme;

        public Customizator(IThemeColorsService theme)
        {
            this.theme = theme;
        }

        public void ApplyColors()
        {
            foreach (var color in theme.Colors)
                Application.Current.Resources[color.Key + "Brush"] = new SolidColorBrush(color.Value);
        }
    }
}
