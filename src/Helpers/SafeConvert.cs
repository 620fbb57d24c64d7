/*
 * Turns any object into a string, giving an empty string for null.
 */
namespace SymeRia.Helpers
{
    public static class SafeConvert
    {
        public static string SafeString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }
}
