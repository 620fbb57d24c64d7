/*
 * Gathers in one object an employee's company, unit and IDs, a phone number, device details, a
 * security code, client credentials, a date range and a server name. All of its members are plain
 * settable properties with no logic.
 */
using System;

namespace SymeRia.Models
{
    public class EmployeeModel
    {
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public short CompanyID { get; set; }
        public int UnitID { get; set; }
        public string UnitName { get; set; }
        public int EmployeeID { get; set; }
        public int SSN { get; set; }
        public string PhoneNumber { get; set; }
        public string DeviceID { get; set; }
        public string DeviceModel { get; set; }
        public string DevicePlatform { get; set; }
        public string SecurityCode { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string ServerName { get; set; }
    }
}
