/*
 * A DatePicker subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class CenteredDatePicker : DatePicker
    {
        public CenteredDatePicker()
        {
        }
    }
}
