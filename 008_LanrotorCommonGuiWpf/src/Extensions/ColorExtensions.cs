using System.Windows.Media;

using Lanrotor.Common.Drawing;

namespace Lanrotor.Common.Gui.Wpf.Extensions
{
    /// <summary>
    /// Contains WPF specific color extensions allowing conversion of color types.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Returns the AARRGGBB value of this structure.
        /// </summary>
        /// <param name="color">A valid color type.</param>
        /// <returns>Returns a valid <see cref="ColorArgb"/> type.</returns>
        public static ColorArgb ToArgb(this Color color)
        {
            // Alpha is passed first to match the AARRGGBB order; the channel order must stay in
            // step with FromArgb's parameters.
            return ColorArgb.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
