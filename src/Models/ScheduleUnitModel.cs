namespace SymeRia.Models
{
    // A location (company unit) the employee works in.
    public class ScheduleUnitModel
    {
        public short CompanyID { get; set; }
        public int UnitID { get; set; }
        public string UnitName { get; set; }
        /// <summary>
        /// Carried per unit; AvailabilityPage takes the employee ID from the unit picked.
        /// </summary>
        public int EmployeeID { get; set; }
    }
}
