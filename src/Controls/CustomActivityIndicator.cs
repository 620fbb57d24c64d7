/*
 * An ActivityIndicator subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class CustomActivityIndicator : ActivityIndicator
    {
        public CustomActivityIndicator()
        {
        }
    }
}
