/*
 * Carries one string, displayName.
 */
namespace SymeRia.Models
{
    public class ALUserModel
    {
        public string displayName { get; set; }
    }
}
