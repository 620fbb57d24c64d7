/*
 * Carries a client id, company, unit and employee numbers and a detail name, with no behavior of
 * its own.
 */
namespace SymeRia.Models
{
    public class UserReactionModel
    {
        public string ClientID { get; set; }
        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public int EmployeeID { get; set; }
        public string DetailName { get; set; }
    }
}
