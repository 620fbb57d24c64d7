/*
 * Describes one time-off request and builds its display text from TimeMode and the date range.
 */
using System;

namespace SymeRia.Models
{
    public class RequestOffModel
    {
        public int RequestOffID { get; set; }
        public short CompanyID { get; set; }
        public int UnitID { get; set; }
        public string UnitName { get; set; }
        public string TimeMode { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public TimeSpan FromTime { get; set; }
        public TimeSpan ToTime { get; set; }
        public string Reason { get; set; }
        public string RequestedAt { get; set; }
        public string Status { get; set; }

        public string DisplayTime
        {
            get
            {
                // Only the exact string "Specific Time" shows hours; any other TimeMode, null
                // included, is treated as all day.
                if (TimeMode == "Specific Time")
                {
                    // Both times are added to today's date only so they can be formatted with the
                    // culture's short time pattern "t".
                    return string.Format("{0} - {1}", DateTime.Today.Add(FromTime).ToString("t"), DateTime.Today.Add(ToTime).ToString("t"));
                }
                // Compares dates only: 3 Jan 09:00 to 5 Jan 08:00 shows both dates, while a range
                // within one day shows just "All Day".
                if (ToDate.Date > FromDate.Date)
                {
                    return string.Format("All Day, {0} - {1}", FromDate.ToString("d"), ToDate.ToString("d"));
                }
                return "All Day";
            }
        }
    }
}
