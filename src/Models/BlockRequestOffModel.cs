using System;

namespace SymeRia.Models
{
    // A date on which the unit's manager blocks requests off.
    public class BlockRequestOffModel
    {
        public DateTime Date { get; set; }
        public int UnitID { get; set; }
        public string Notes { get; set; }
    }
}
