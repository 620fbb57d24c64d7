/*
 * Response data holder whose payload is a single string, unlike the list carried by
 * ALGroupChatExistingModel.
 */
namespace SymeRia.Models
{
    public class ALResponseModel
    {
        public string status { get; set; }
        public long generatedAt { get; set; }
        public string response { get; set; }
    }
}
