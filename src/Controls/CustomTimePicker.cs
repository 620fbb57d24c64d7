/*
 * A TimePicker subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class CustomTimePicker : TimePicker
    {
        public CustomTimePicker()
        {
        }
    }
}
