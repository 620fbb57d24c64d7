/*
 * Defines fixed palette colours as static readonly fields, plus an extension method that hands a
 * colour back unchanged.
 */
using Microsoft.Maui.Graphics;

namespace SymeRia.Helpers
{
    // Material palette colours. Each is one Color instance, so that comparing a view's colour
    // with `==` against CustomColor.x.ToFormsColor() holds.
    public static class CustomColor
    {
        public static readonly Color blue_200 = Color.FromArgb("#90CAF9");
        public static readonly Color blue_400 = Color.FromArgb("#42A5F5");
        public static readonly Color blue_800 = Color.FromArgb("#1565C0");
        public static readonly Color bluegray = Color.FromArgb("#607D8B");
        public static readonly Color bluegray_100 = Color.FromArgb("#CFD8DC");
        public static readonly Color gray_200 = Color.FromArgb("#EEEEEE");
        public static readonly Color gray_400 = Color.FromArgb("#BDBDBD");
        public static readonly Color gray_500 = Color.FromArgb("#9E9E9E");
        public static readonly Color gray_700 = Color.FromArgb("#616161");
        /// <summary>
        /// green_400 and green_500 are distinct shades; the schedule legend in ScheduleModel uses
        /// green_500.
        /// </summary>
        public static readonly Color green_400 = Color.FromArgb("#66BB6A");
        public static readonly Color green_500 = Color.FromArgb("#4CAF50");
        public static readonly Color orange_500 = Color.FromArgb("#FF9800");
        public static readonly Color red_300 = Color.FromArgb("#E57373");
        public static readonly Color red_500 = Color.FromArgb("#F44336");

        /// <summary>
        /// Returns its argument itself, not a copy, so CustomColor.x.ToFormsColor() is the very
        /// object CustomColor.x, and any colour passed through it keeps its identity.
        /// </summary>
        public static Color ToFormsColor(this Color color)
        {
            return color;
        }
    }
}
