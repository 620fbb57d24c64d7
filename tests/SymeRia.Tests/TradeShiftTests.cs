/*
 * Drives the phone app through text commands and checks both the rendered screen text and the
 * in-memory State: its shifts, shift requests and messages. OpenTab logs in, dismisses the
 * announcements and opens the Trade Shifts tab on a chosen day, and every test calls it before any
 * other screen command. Run applies its commands in order and returns the screen after the last
 * one, which is why two "tap <" steps from day 5 land on day 3. Some tests edit State before or
 * during a test to build their case, such as moving a shift, seeding a request or changing the
 * week's first day.
 */
using System.Globalization;
using Xunit;

namespace SymeRia.Tests
{
    // The Trade Shifts tab as Alice Baker (Downtown and Airport) sees it; days count from the first day of the seed's week.
    public class TradeShiftTests : PhoneTest
    {
        /// <summary>
        /// Uses the invariant culture so the date command text stays "MM-dd-yyyy" even while the
        /// Spanish test changes the thread culture; Day(4) is the fifth day of the seed's week.
        /// </summary>
        static string Day(int day) => State.WeekStart.AddDays(day).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);

        // Logs Alice in, closes the announcements, opens the tab and picks the day (control 9 is the date picker).
        string OpenTab(string date)
        {
            var screen = LogIn("3125550101");
            // Each "Got It" tap returns the next screen, so stacked announcements are closed one
            // at a time until no popup marker is left.
            while (screen.Contains("-- popup --"))
            {
                screen = Run("tap Got It");
            }
            Run("tap Trade Shifts");
            // Returns the screen for the picked day so callers can assert on it without another
            // command.
            return Run("date 9 " + date);
        }

        [Fact]
        public void TabShowsMyShiftsAndThePostedShiftsOfTheChosenDay()
        {
            var screen = OpenTab(Day(4));
            // Alice's own shift for the day is row [11], and rows below it are other people's
            // posted shifts, with Pending marking one she has already requested.
            Assert.Contains("[11] 09:00 to 17:00 | Harbor Diner Downtown | Cook", screen);
            Assert.Contains("11:00 to 19:00 | Harbor Diner Downtown | Cashier | Pending", screen);

            screen = Run("tap >");
            Assert.Contains("date: " + Day(5), screen);
            Assert.Contains("[11] 07:00 to 13:00 | Harbor Diner Airport | Cashier", screen);
            // Day 5 has no request from Alice, so no row shows Pending.
            Assert.DoesNotContain("Pending", screen);

            screen = Run("tap <", "tap <");
            Assert.Contains("date: " + Day(3), screen);
            Assert.Contains("06:00 to 14:00 | Harbor Diner Downtown | Cook | Available | Need this day for a class", screen);

            // Day 13 has no shift for Alice, so her row reads OFF.
            screen = Run("date 9 " + Day(13));
            Assert.Contains("[11] OFF", screen);
        }

        [Fact]
        public void PostingAShiftSendsTheCommentAndNotifiesTheFreeColleagues()
        {
            OpenTab(Day(7));
            // Posting takes three steps: a confirm question, then the Posting Shift page with its
            // comment box (control 1), then the question asking whether to notify colleagues in
            // the same role.
            Assert.Contains("Are you sure you want to post this shift", Run("tap 11"));
            Assert.Contains("== Posting Shift ==", Run("answer Yes"));
            var screen = Run("type 1 Family wedding, anyone?", "tap Submit");
            Assert.Contains("-- alert: Shift posting successfully --", screen);
            Assert.Contains("Would you like to notify available Cook employees about the posted shift?", Run("answer OK"));

            screen = Run("answer Yes");
            Assert.Contains("== Trade Shifts ==", screen);
            Assert.Contains("Cook | Available | Family wedding, anyone?", screen);
            // Schedule 1006 is Alice's day-7 cook shift, so both the posted flag and the comment
            // are checked on the stored row as well as on screen.
            var shift = State.Shifts.Single(s => s.ScheduleID == 1006);
            Assert.True(shift.Posted);
            Assert.Equal("Family wedding, anyone?", shift.Comments);
            // Erin (104) cooks and is free then; Ben (102) works that morning.
            var notified = State.Messages.Where(m => m.MsgSubject == "Shift available").ToList();
            Assert.Equal(new[] { 104 }, notified.Select(m => m.EmployeeID));
            Assert.Contains("Comment: Family wedding, anyone?", notified[0].MsgBody);
        }

        [Fact]
        public void PostingClosesThePageWhenNoOneIsNotifiedAndADismissedQuestionIsANo()
        {
            OpenTab(Day(8));
            // Dismissing the confirm question with back stays on the tab and never opens the
            // posting page.
            Assert.DoesNotContain("Posting Shift", Run("tap 11", "back"));
            Run("tap 11", "answer Yes", "tap Submit", "answer OK");
            // Here back dismisses the notify question, which counts as No, so the tab returns and
            // no "Shift available" message is sent.
            Assert.Contains("== Trade Shifts ==", Run("back"));
            Assert.True(State.Shifts.Single(s => s.ScheduleID == 1007).Posted);
            Assert.DoesNotContain(State.Messages, m => m.MsgSubject == "Shift available");

            // Dan, the Airport's other cashier, works with Alice on day 12: there is no one to notify.
            foreach (var dan in State.Shifts.Where(s => s.ScheduleID == 5006))
            {
                (dan.Date, dan.StartTime, dan.EndTime) = (dan.Date.AddDays(4), dan.StartTime.AddDays(4), dan.EndTime.AddDays(4));
            }
            Run("date 9 " + Day(12), "tap 11", "answer Yes", "tap Submit");
            // With nobody free to notify, the notify question is skipped and the OK on the success
            // alert goes straight back to the tab.
            Assert.Contains("== Trade Shifts ==", Run("answer OK"));
            Assert.True(State.Shifts.Single(s => s.ScheduleID == 2002).Posted);
        }

        [Fact]
        public void PostingFromAPhoneInSpanishStillAsksWhomToNotify()
        {
            // Sets the culture for new threads in the process. The prompt text is still checked in
            // English, so only the app's culture handling is under test.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-ES");
            try
            {
                OpenTab(Day(7));
                Run("tap 11", "answer Yes", "tap Submit");
                Assert.Contains("Would you like to notify available Cook employees", Run("answer OK"));
            }
            finally
            {
                // Resets to null in the finally block so later tests don't inherit the Spanish
                // culture even when an assertion fails.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void PostingIsRefusedForAPastShiftAndForADayOff()
        {
            // A week that began yesterday, with Alice's first shift yesterday, so a past shift shows on any weekday.
            var yesterday = DateTime.Today.AddDays(-1);
            // With the week starting on yesterday's weekday, Day(0) becomes yesterday, and Day(13)
            // still falls on Alice's day off.
            State.Company.FirstDayOfWeek = yesterday.DayOfWeek;
            var past = State.Shifts.Single(s => s.ScheduleID == 1001);
            past.Date = yesterday;
            past.StartTime = yesterday.AddHours(9);
            past.EndTime = yesterday.AddHours(17);

            OpenTab(yesterday.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture));
            Assert.Contains("You can't post shifts in the past", Run("tap 11"));
            Run("answer OK", "date 9 " + Day(13));
            Assert.Contains("You don't have any shift on the day you are off", Run("tap 11"));
            Run("answer OK");
            // Employee 101 is Alice; neither refused attempt may leave any of her shifts posted.
            Assert.DoesNotContain(State.Shifts, s => s.Posted && s.EmployeeID == 101);
        }

        [Fact]
        public void RequestingAPostedShiftReturnsToTheListWhereItIsPending()
        {
            OpenTab(Day(3));
            // Tapping a posted shift (row 13) opens the request page, which names whoever posted
            // it.
            var screen = Run("tap 13");
            Assert.Contains("== Requesting Shift ==", screen);
            Assert.Contains("Requested by: Erin Fox", screen);
            Assert.Contains("Shift request submitted", Run("tap Request this shift"));

            screen = Run("answer OK");
            Assert.Contains("== Trade Shifts ==", screen);
            Assert.Contains("06:00 to 14:00 | Harbor Diner Downtown | Cook | Pending", screen);
            // The request is stored for schedule 3003 under Alice's ID, matching the Pending mark
            // now shown on screen.
            Assert.Contains(State.ShiftRequests, r => r.ScheduleID == 3003 && r.EmployeeID == 101);
        }

        [Fact]
        public void CancellingMyRequestDropsItOnlyOnYes()
        {
            OpenTab(Day(4));
            Assert.Contains("Do you want to cancel your request?", Run("tap 13"));
            // Both a No answer and a back dismissal must leave the request in place; only Yes
            // removes it.
            Run("answer No", "tap 13", "back");
            Assert.Contains(State.ShiftRequests, r => r.ScheduleID == 4003 && r.EmployeeID == 101);

            Run("tap 13");
            Assert.Contains("Your request for this shift has been canceled", Run("answer Yes"));
            // Once the request is cancelled, the shift shows as Available again instead of
            // Pending.
            Assert.Contains("11:00 to 19:00 | Harbor Diner Downtown | Cashier | Available", Run("answer OK"));
            Assert.DoesNotContain(State.ShiftRequests, r => r.ScheduleID == 4003 && r.EmployeeID == 101);
        }

        [Fact]
        public void UnpostingMyShiftWithdrawsItAndItsRequests()
        {
            // Marks Alice's own day-7 shift as posted and adds a request from Ben (102), so the
            // tab lists it as row 13 and the unpost page shows a requester.
            State.Shifts.Single(s => s.ScheduleID == 1006).Posted = true;
            State.ShiftRequests.Add(new SymeRia.Server.ShiftRequest { ScheduleID = 1006, UnitID = 10, EmployeeID = 102, At = DateTime.Now });

            var screen = OpenTab(Day(7));
            Assert.Contains("[13] 09:00 to 17:00 | Harbor Diner Downtown | Cook | Available", screen);
            screen = Run("tap 13");
            Assert.Contains("Requested by: Ben Carter", screen);
            Assert.Contains("Shift unposted successfully", Run("tap Unpost this shift"));

            screen = Run("answer OK");
            Assert.Contains("== Trade Shifts ==", screen);
            // After unposting, the day has no posted shifts left, so no row reads Available.
            Assert.DoesNotContain("Available", screen);
            Assert.False(State.Shifts.Single(s => s.ScheduleID == 1006).Posted);
            Assert.DoesNotContain(State.ShiftRequests, r => r.ScheduleID == 1006);
        }

        [Fact]
        public void RosterSortsSwitchesUnitAndSendsADirectTradeRequestOnce()
        {
            OpenTab(Day(8));
            var screen = Run("tap Others' Schedules");
            Assert.Contains("Select a location:", screen);
            // The default order puts Unassigned between Alice and Carla, and choosing Employee
            // Name in picker 2 moves Unassigned after every named employee.
            Assert.True(screen.IndexOf("Alice Baker") < screen.IndexOf("Unassigned") && screen.IndexOf("Unassigned") < screen.IndexOf("Carla Diaz"));
            screen = Run("pick 2 Employee Name");
            Assert.True(screen.IndexOf("Alice Baker") < screen.IndexOf("Carla Diaz") && screen.IndexOf("Carla Diaz") < screen.IndexOf("Unassigned"));

            // Row 4 is a shift that can't be requested; row 6 is Carla's shift, and dismissing its
            // question with back returns to the roster.
            Assert.Contains("Can't request this shift", Run("tap 4"));
            Assert.Contains("Request this shift?", Run("answer OK", "tap 6"));
            Assert.Contains("== Other Employees' Schedules ==", Run("back"));
            Assert.Contains("== Request To Pick Shift ==", Run("tap 6", "answer Yes"));
            Assert.Contains("Your request has been submitted to Carla Diaz", Run("type 1 Can I take your Tuesday?", "tap Send Request"));
            // Employee 103 is Carla; exactly one direct-trade message must reach her, carrying the
            // typed note.
            var message = State.Messages.Single(m => m.EmployeeID == 103 && m.MsgSubject == "You have a request for direct shift trade");
            Assert.Contains("Can I take your Tuesday?", message.MsgBody);

            // A second request for the same shift is refused instead of sending another message.
            Assert.Contains("You've already requested this shift", Run("answer OK", "tap 6"));
            // Picking the Airport in picker 1 lists that unit's staff, including Dan.
            Assert.Contains("Dan Evans", Run("answer OK", "pick 1 Harbor Diner Airport"));
        }

        [Fact]
        public void RequestToWorkChecksTheFormAndReachesOnlyThoseWorkingThen()
        {
            OpenTab(Day(7));
            Run("tap Request To Work");
            // The empty reason is refused before the time window is checked.
            Assert.Contains("Please enter a reason for this request to work", Run("tap Send Message"));
            // From and To both start at 08:00: an empty window is refused too.
            Run("answer OK", "tap Specific Time", "type 7 I can cover an evening");
            Assert.Contains("To Time must be greater than From Time", Run("tap Send Message"));
            // From 18:00 and To 12:00 make a backward window, which is refused as well.
            Run("answer OK", "time 5 18:00", "time 6 12:00");
            Assert.Contains("To Time must be greater than From Time", Run("tap Send Message"));
            // To is set to 20:00 before From is moved to 18:00, so the window is valid once both
            // are set.
            Assert.Contains("Are you sure you want to continue?", Run("answer OK", "time 6 20:00", "time 5 18:00", "tap Send Message"));
            // Dismissing the question with the back key sends nothing.
            Assert.Contains("== Request To Work ==", Run("back"));
            Assert.DoesNotContain(State.Messages, m => m.MsgSubject == "request to work");
            Assert.Contains("-- alert: Message Sent --", Run("tap Send Message", "answer Yes"));
            // Only Erin (104) works in Downtown between 18:00 and 20:00 that day.
            var sent = State.Messages.Where(m => m.MsgSubject == "request to work").ToList();
            Assert.Equal(new[] { 104 }, sent.Select(m => m.EmployeeID));
            // The message body writes the window's times with seconds.
            Assert.Contains("from 18:00:00 to 20:00:00", sent[0].MsgBody);

            Assert.Contains("== Trade Shifts ==", Run("answer OK"));
            // A 02:00 to 03:00 window on day 7 matches nobody at work, so the send is refused
            // after the Yes.
            Run("tap Request To Work", "tap Specific Time", "time 5 02:00", "time 6 03:00", "type 7 Night shift?", "tap Send Message");
            Assert.Contains("There is no employees working at this time", Run("answer Yes"));
            Run("answer OK");
            // Only the first request's message exists, so the refused send added none.
            Assert.Single(State.Messages, m => m.MsgSubject == "request to work");
        }
    }
}
