/*
 * Holds a description, a sort order, a start time and an end time, all as strings.
 */
namespace SymeRia.Models
{
    public class AvailabilityFillModel
    {
        public string Description { get; set; }
        public string SortOrder { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
