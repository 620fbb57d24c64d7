/*
 * Offers two fixed styles, Dark and Red, each taking its primary colour from CustomColor.
 */
using Microsoft.Maui.Graphics;

namespace SymeRia.Helpers
{
    public class CustomStyle
    {
        public static readonly CustomStyle Dark = new CustomStyle { ColorPrimary = CustomColor.gray_700 };
        public static readonly CustomStyle Red = new CustomStyle { ColorPrimary = CustomColor.red_500 };

        /// <summary>
        /// Only the initializers above set this, because the setter is private.
        /// </summary>
        public Color ColorPrimary { get; private set; }
    }
}
