/*
 * An Editor subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
        }
    }
}
