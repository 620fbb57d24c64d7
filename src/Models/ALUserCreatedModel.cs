/*
 * Carries one string, deviceKey.
 */
namespace SymeRia.Models
{
    public class ALUserCreatedModel
    {
        public string deviceKey { get; set; }
    }
}
