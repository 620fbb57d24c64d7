/*
 * A Button subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class CustomButton : Button
    {
        public CustomButton()
        {
        }
    }
}
