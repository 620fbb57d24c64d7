/*
 * A Label subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class CustomLabel : Label
    {
        public CustomLabel()
        {
        }
    }
}
