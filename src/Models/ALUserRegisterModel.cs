/*
 * Carries two strings, applicationId and userId.
 */
namespace SymeRia.Models
{
    public class ALUserRegisterModel
    {
        public string applicationId { get; set; }
        public string userId { get; set; }
    }
}
