/*
 * Exercises the Request Off tab against the server's seeded requests off, blocked days, shifts and
 * availability, checking the screen text and the records in State after each submit. Every test
 * enters through OpenTab, which logs in, taps away any Got It popups and opens the tab. Dates come
 * from Day as offsets from State.WeekStart in the MM-dd-yyyy form the date command takes. Controls
 * are reached by the bracketed numbers the screen prints, found by Number on the line holding a
 * given text, and availability rows are compared after Rows strips those numbers. Several checks
 * rely on the Downtown and Airport units having different rules.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace SymeRia.Tests
{
    // The Request Off tab: the list of requests off, cancelling one, a new request off and the weekly availability.
    public class RequestOffTests : PhoneTest
    {
        /// <summary>
        /// Downtown lists the dentist and wedding requests but not the Airport one; picker 8
        /// switches which unit's requests are listed.
        /// </summary>
        [Fact]
        public void ListSwitchesLocationAndCancelRemovesTheRequest()
        {
            var screen = OpenTab();
            Assert.Contains("Dentist appointment", screen);
            Assert.Contains("Family wedding", screen);
            Assert.DoesNotContain("Car inspection", screen);

            // The Airport unit shows its timed request and its Denied status; request off is
            // disabled there, so New Request Off gives a notice instead of the form.
            screen = Run("pick 8 Harbor Diner Airport");
            Assert.Contains("07:00 - 10:00", screen);
            Assert.Contains("Car inspection | Status: | Denied", screen);
            Assert.DoesNotContain("Family wedding", screen);
            Assert.Contains("Request off has been disabled by your manager.", Run("tap New Request Off"));
            Run("answer OK");

            screen = Run("pick 8 Harbor Diner Downtown");
            // Number searches only the first line containing Family wedding, so that request's
            // Cancel button must sit on the same screen line as its reason.
            screen = Run("tap " + Number(screen, "Family wedding", "button: Cancel"));
            Assert.Contains("Are you sure you want to cancel your request off on", screen);
            // Dismissing the question with the back key keeps the request.
            screen = Run("back");
            // RequestOffID 2 is the wedding request; it is still in State after the question is
            // dismissed.
            Assert.Contains(State.RequestsOff, r => r.RequestOffID == 2);
            // The Cancel number is read again from the screen that back returned rather than
            // reused.
            screen = Run("tap " + Number(screen, "Family wedding", "button: Cancel"), "answer Yes");
            Assert.Contains("Your request off has been canceled!", screen);
            screen = Run("answer OK");
            Assert.DoesNotContain("Family wedding", screen);
            Assert.Contains("Dentist appointment", screen);
            // The cancelled request is gone from State entirely, not kept with a changed status.
            Assert.DoesNotContain(State.RequestsOff, r => r.RequestOffID == 2);
        }

        [Fact]
        public void NewRequestOffAllDayAndSpecificTimeAreStored()
        {
            OpenTab();
            // Date 4 is From and 5 is To; with All Day, the form's default, the record stores unit
            // 10, employee 101 and the dates 15 and 16 days after WeekStart.
            var screen = Run("tap New Request Off", "date 4 " + Day(15), "date 5 " + Day(16), "type 6 Vacation", "tap Submit");
            Assert.Contains("Your request off has been submitted for manager approval.", screen);
            screen = Run("answer OK");
            Assert.Contains("== Request Off ==", screen);
            Assert.Contains("Vacation | Status: | Pending", screen);
            var stored = State.RequestsOff.Single(r => r.Reason == "Vacation");
            Assert.Equal(("All Day", 10, 101), (stored.TimeMode, (int)stored.UnitID, stored.EmployeeID));
            Assert.Equal((State.WeekStart.AddDays(15), State.WeekStart.AddDays(16)), (stored.FromDate, stored.ToDate));

            // Specific Time is offered while From and To are still today's date, as the page opens.
            screen = Run("tap New Request Off", "tap Specific Time");
            // Choosing Specific Time raises no notice while From and To are the same day.
            Assert.DoesNotContain("This mode is only enabled", screen);
            // Opening From Time again and keeping its time leaves To Time as it was set.
            screen = Run("date 4 " + Day(17), "time 6 10:00", "time 7 14:00", "time 6 10:00", "type 8 Doctor", "tap Submit", "answer OK");
            // The new row shows the chosen range 10:00 - 14:00.
            Assert.Contains("10:00 - 14:00", screen);
            stored = State.RequestsOff.Single(r => r.Reason == "Doctor");
            // Times are stored as 24-hour HH:mm text together with the mode name.
            Assert.Equal(("Specific Time", "10:00", "14:00"), (stored.TimeMode, stored.FromTime, stored.ToTime));
            Assert.Equal(State.WeekStart.AddDays(17), stored.FromDate);
        }

        [Fact]
        public void NewRequestOffMistakesGiveTheirNoticeAndSendNothing()
        {
            OpenTab();
            // The count taken before any attempt is compared at the end, so every refused submit
            // must leave State unchanged.
            var count = State.RequestsOff.Count;
            Run("tap New Request Off", "date 4 " + Day(15));
            // A missing reason is refused before any date rule is checked.
            Assert.Contains("Please enter a reason for request off", Run("tap Submit"));
            Run("answer OK", "type 6 Away");
            // From day 15 to day 23 spans nine days counting both ends, past the seven-day limit.
            Assert.Contains("A single request off can only contain up to 7 days", Run("date 5 " + Day(23), "tap Submit"));
            // Day 8 holds a shift already scheduled for this employee, which has its own notice.
            Assert.Contains("Can't request off for a day that you are ALREADY scheduled", Run("answer OK", "date 4 " + Day(8), "tap Submit"));
            var screen = Run("answer OK", "date 4 " + Day(11), "tap Submit");
            // Day 11 is a blocked day; the notice names it and quotes the block's reason from the
            // server.
            Assert.Contains("has been blocked for request off.", screen);
            Assert.Contains("Reason: Health inspection, all hands needed", screen);
            // Day 9 already has a request off, so the new one is refused as overlapping.
            Assert.Contains("Request off is overlapping another request off", Run("answer OK", "date 4 " + Day(9), "tap Submit"));
            // A From date 95 days past today is beyond the Downtown unit's 90-day limit.
            var late = DateTime.Today.AddDays(95).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);
            Assert.Contains("Requests off are currently unavailable up to 90 days in advance", Run("answer OK", "date 4 " + late, "tap Submit"));
            late = DateTime.Today.AddDays(40).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);
            // Picker 1 on the form switches to the Airport unit, whose limit is 30 days, so a date
            // 40 days out is refused there.
            Assert.Contains("unavailable up to 30 days in advance", Run("answer OK", "pick 1 Harbor Diner Airport", "date 4 " + late, "tap Submit"));
            // After the last notice the form is still open.
            Assert.Contains("== New Request Off ==", Run("answer OK"));
            Assert.Equal(count, State.RequestsOff.Count);
        }

        [Fact]
        public void AvailabilityEditIsSubmittedAsPending()
        {
            OpenTab();
            var screen = Run("tap My Availability");
            Assert.Contains("Edit and submit an availability change request to your manager.", screen);
            // The seeded Monday is available 8:00 AM to 11:00 PM; rows show 12-hour times while
            // the time command takes 24-hour ones.
            Assert.Equal(new[] { "MON | picker: Available (Available | Unavailable) | 8:00 AM - 11:00 PM | +" }, Rows(screen, "MON"));

            // Tapping the MON label on its own row opens that day's editor.
            screen = Run("tap " + Number(screen, "MON", "MON"));
            Assert.Contains("Set Monday Availability", screen);
            // Time 2 is the start; 09:00 shows as 9:00 AM in the row.
            screen = Run("time 2 09:00", "tap OK");
            Assert.Equal(new[] { "MON | picker: Available (Available | Unavailable) | 9:00 AM - 11:00 PM | +" }, Rows(screen, "MON"));
            screen = Run("tap Submit Request");
            Assert.Contains("Your availability change request has been submitted for manager approval.", screen);
            Assert.Contains("== Request Off ==", Run("answer OK"));

            // Submitting creates a separate pending record for unit 10 and employee 101 holding
            // all seven days, not only the edited one; Monday is stored as Y, 09:00 to 23:00.
            var pending = State.Availability.Single(a => a.UnitID == 10 && a.EmployeeID == 101 && a.Pending);
            var monday = pending.Rows.Single(r => r.DOW == "MON");
            Assert.Equal(("Y", "09:00", "23:00"), (monday.Available, monday.Start, monday.End));
            Assert.Equal(7, pending.Rows.Count);

            // Opening the page again warns that a new submit replaces the pending request.
            Assert.Contains("Submitting a new availability change request will replace your previous request submitted on", Run("tap My Availability"));
        }

        [Fact]
        public void AvailabilityAddDeleteAndItsNotices()
        {
            OpenTab();
            var screen = Run("tap My Availability", "tap Submit Request");
            // Submitting untouched availability gives a notice and sends nothing.
            Assert.Contains("There are no changes to save.", screen);

            // "+" on a day that ends at 11 PM offers the next hours after midnight.
            screen = Run("answer OK");
            // Number takes the first line containing TUE, which holds the original row's +; the
            // added 12:00 AM - 1:00 AM row is then listed before it.
            screen = Run("tap " + Number(screen, "TUE", "+"));
            Assert.Contains("Add Tuesday Availability", screen);
            screen = Run("tap OK");
            Assert.Equal(new[] { "TUE | picker: Available (Available | Unavailable) | 12:00 AM - 1:00 AM | +",
                "TUE | picker: Available (Available | Unavailable) | 8:00 AM - 11:00 PM | +" }, Rows(screen, "TUE"));

            // Searching by the time text opens the added row's editor; back on the delete question
            // keeps the row and the editor open.
            screen = Run("tap " + Number(screen, "12:00 AM - 1:00 AM", "TUE"), "tap Delete");
            Assert.Contains("Are you sure you want to delete this availability?", screen);
            Assert.Contains("Set Tuesday Availability", Run("back"));
            // Answering Yes deletes only the added row.
            screen = Run("tap Delete", "answer Yes");
            Assert.Equal(new[] { "TUE | picker: Available (Available | Unavailable) | 8:00 AM - 11:00 PM | +" }, Rows(screen, "TUE"));

            // End time 05:00 runs past the 3:59 AM end of the business day and is refused; Cancel
            // then leaves Wednesday as it was.
            screen = Run("tap " + Number(screen, "WED", "WED"), "time 3 05:00", "tap OK");
            Assert.Contains("The time range you selected extends past the end of the business day (3:59 AM)", screen);
            screen = Run("answer OK", "tap Cancel");
            Assert.Equal(new[] { "WED | picker: Available (Available | Unavailable) | 8:00 AM - 11:00 PM | +" }, Rows(screen, "WED"));
            // None of these steps produced a pending record.
            Assert.DoesNotContain(State.Availability, a => a.Pending && a.EmployeeID == 101);
        }

        [Fact]
        public void AvailabilityDaysNeverSavedCountAsChangedOnlyWhenEdited()
        {
            // SAT and SUN are removed from the saved record before login, so those days have no
            // stored availability; opening and submitting unchanged still counts as no changes.
            State.Availability.Single(a => a.EmployeeID == 101 && !a.Pending).Rows.RemoveAll(r => r.DOW == "SUN" || r.DOW == "SAT");
            OpenTab();
            Assert.Contains("There are no changes to save.", Run("tap My Availability", "tap Submit Request"));
            var screen = Run("answer OK");
            // Setting Saturday to 09:00-17:00 is the only change, and it is stored as available Y.
            screen = Run("tap " + Number(screen, "SAT", "SAT"), "time 2 09:00", "time 3 17:00", "tap OK", "tap Submit Request");
            Assert.Contains("Your availability change request has been submitted for manager approval.", screen);
            var saturday = State.Availability.Single(a => a.EmployeeID == 101 && a.Pending).Rows.Single(r => r.DOW == "SAT");
            Assert.Equal(("Y", "09:00", "17:00"), (saturday.Available, saturday.Start, saturday.End));
        }

        [Fact]
        public void DisabledUnitRefusesRequestOffAndAvailabilityEditing()
        {
            // This account's unit has editing turned off; a null unit is passed on only if the app
            // asks for a unit.
            OpenTab("3125550104", null);
            var screen = Run("tap New Request Off");
            Assert.Contains("Request off has been disabled by your manager.", screen);
            screen = Run("answer OK", "tap My Availability");
            Assert.Contains("To make changes to your availability, please reach out to your manager.", screen);
            // On the read-only page rows start with a dash and carry no bracketed number, so MON
            // cannot be tapped.
            Assert.Contains("- MON | picker:", screen);
            Assert.DoesNotContain("[2] MON", screen);
        }

        // Logs in (Alice at Downtown unless told), dismisses the new-message popups and opens the Request Off tab.
        string OpenTab(string phone = "3125550101", string unit = "Harbor Diner Downtown")
        {
            // LogIn already taps one Got It; the loop keeps tapping while popups remain, whatever
            // their number.
            var screen = LogIn(phone, unit);
            while (screen.Contains("Got It"))
            {
                screen = Run("tap Got It");
            }
            // Returns the Request Off screen so tests can read control numbers from it.
            return Run("tap Request Off");
        }

        // A day counted from the first day of the server's current business week, as the date pickers take it.
        string Day(int day) => State.WeekStart.AddDays(day).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);

        // The number the screen shows for a control on the line that contains the given text.
        static string Number(string screen, string line, string control)
        {
            // First throws when no line holds the text, and only the first matching line is
            // searched, so the text must pick out one row.
            var text = screen.Split('\n').First(l => l.Contains(line));
            // When the control is not on that line the match fails and Groups[1].Value is an empty
            // string.
            return Regex.Match(text, @"\[(\d+)\] " + Regex.Escape(control)).Groups[1].Value;
        }

        // The availability rows of a day as shown, without their numbers.
        static string[] Rows(string screen, string day)
        {
            // Removes both the bracketed numbers of tappable rows and the leading dash of
            // read-only rows, so '[3] MON | ...' and '- MON | ...' both become 'MON | ...' and one
            // expected text fits both pages.
            return screen.Split('\n').Select(l => Regex.Replace(l, @"\[\d+\] |^- ", "")).Where(l => l.StartsWith(day + " |")).ToArray();
        }
    }
}
