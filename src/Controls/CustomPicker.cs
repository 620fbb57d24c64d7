/*
 * A Picker subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class CustomPicker : Picker
    {
        public CustomPicker()
        {
        }
    }
}
