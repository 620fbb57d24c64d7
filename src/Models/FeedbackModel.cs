/*
 * Carries a feedback message with the sender's name and email, plus a client ID, company and unit.
 */
namespace SymeRia.Models
{
    public class FeedbackModel
    {
        public string ClientID { get; set; }
        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
    }
}
