/*
 * Stores an availability range as separate hour and minute integers, and derives TimeSpan views, a
 * display string and a colour from them. AvailabilityListView reads and writes Available and
 * SelectedIndex: it keeps SelectedIndex's parity and adds 2 when Available is "N".
 */
using System;
using Microsoft.Maui.Graphics;
using SymeRia.Helpers;

namespace SymeRia.Models
{
    // One time range of an employee's weekly availability.
    public class EmployeeAvailabilityModel
    {
        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public int EmployeeID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DOW { get; set; }
        public string Available { get; set; }
        public int StartHour { get; set; }
        public int StartMinute { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public short FirstHourOfBusinessDay { get; set; }
        public int SelectedIndex { get; set; }
        public string Comments { get; set; }
        public string ProcessedOn { get; set; }

        public TimeSpan StartTime
        {
            // An hour above 23 gives a span longer than a day rather than an error.
            get { return new TimeSpan(StartHour, StartMinute, 0); }
            // Only the hour and minute parts are kept: seconds are dropped, and because Hours runs
            // from 0 to 23, a span of 25:00 stores hour 1.
            set
            {
                StartHour = value.Hours;
                StartMinute = value.Minutes;
            }
        }

        public TimeSpan EndTime
        {
            get { return new TimeSpan(EndHour, EndMinute, 0); }
            set
            {
                EndHour = value.Hours;
                EndMinute = value.Minutes;
            }
        }

        public string FullName
        {
            // A null name part adds nothing, which leaves a leading or trailing space.
            get { return FirstName + " " + LastName; }
        }

        // A range that ends where it starts, or one minute before it, covers the whole business day.
        public string DisplayTime
        {
            get
            {
                // The minute before the start, wrapped past midnight: a start of 0:00 gives -0:01,
                // which plus 24 hours becomes 23:59.
                var dayEnd = StartTime.Subtract(new TimeSpan(0, 1, 0));
                if (dayEnd < TimeSpan.Zero)
                {
                    dayEnd = dayEnd.Add(new TimeSpan(24, 0, 0));
                }
                // Example: a start of 6:00 with an end of 6:00 or 5:59 gives "All Day"; an end of
                // 14:00 gives "6:00 AM - 2:00 PM" in a culture with AM/PM designators.
                if (EndTime == StartTime || EndTime == dayEnd)
                {
                    return "All Day";
                }
                return string.Format("{0} - {1}", DateTime.Today.Add(StartTime).ToString("h:mm tt"), DateTime.Today.Add(EndTime).ToString("h:mm tt"));
            }
        }

        // As the availability picker colours a choice: green when available, red when not.
        public Color SelectedColor
        {
            // Any value but "Y", null included, gives red_300.
            get { return Available == "Y" ? Colors.LightGreen : CustomColor.red_300.ToFormsColor(); }
        }
    }
}
