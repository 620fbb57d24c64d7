/*
 * Checks the Schedule tab and what the app shows around it: the two-week day strip, the list
 * grouped under date headers, the coloured hour cells, shift details, new-announcement popups, the
 * review question and chat. Screens are read as text, while colour checks reach into the live page
 * tree through Home and Cell, which depend on the tab page's exact layout. Expected dates are
 * built from State.WeekStart by Header, and Number finds control numbers on a line that ends right
 * after the control's text. Some tests change State or the phone's secure storage before logging
 * in or restarting, so the app reads the changed values when it next loads.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using SymeRia.Helpers;
using Xunit;

namespace SymeRia.Tests
{
    public class ScheduleTests : PhoneTest
    {
        /// <summary>
        /// Phone numbers of three seeded accounts, passed to LogIn.
        /// </summary>
        const string Alice = "3125550101", Carla = "3125550103", Erin = "3125550105";

        [Fact]
        public void ScheduleTabShowsTwoWeeksGroupedByDayWithColouredCells()
        {
            LogIn(Alice);
            var screen = Run("tap Got It", "tap Got It");

            // Weekday labels follow the company's first day of the week, which the next test
            // moves.
            Assert.Contains("MON\nTUE\nWED\nTHU\nFRI\nSAT\nSUN\n", screen);
            var days = Enumerable.Range(0, 14).Select(i => State.WeekStart.AddDays(i)).ToList();
            // The bracketed numbers are removed first so the fourteen day buttons from WeekStart
            // can be compared as one joined block.
            Assert.Contains(string.Join("\n", days.Select(d => "button: " + d.Day)), Regex.Replace(screen, @"\[\d+\] ", ""));
            // The list starts at today's group: next week's shifts, colleagues' posted shifts in the header, a day off.
            Assert.Contains("# " + Header((DateTime.Today - State.WeekStart).Days) + " |", screen);
            // Day 7's header carries a shift image, and the row below gives times, unit, position
            // and the break summary.
            Assert.Matches(@"# " + Header(7) + @" \| \[\d+\] image: shift_blue.png\n\[\d+\] 09:00 to 17:00 \| Harbor Diner Downtown \| Cook \| 1 break: 30 min", screen);
            // Day 9's all-day request off is listed as 00:00 to 23:59.
            Assert.Matches(@"# " + Header(9) + @" \| 1 \| \[\d+\] image: shift_blue.png\n\[\d+\] 00:00 to 23:59 \| Harbor Diner Downtown \| Request Off", screen);
            // A day with no shift reads OFF.
            Assert.Matches(@"# " + Header(13) + @" \| \[\d+\] image: shift_blue.png\n\[\d+\] OFF", screen);

            // Cells: 16:00-00:00 paints the hours from 16:00 to the end of the day green, a request off all day orange,
            // a day off red.
            var rows = Cell(10).Children.Cast<BoxView>().Select(b => b.BackgroundColor).ToList();
            // Rows begin at 04:00, so index 12 is 16:00; every box from there on is green and the
            // 12 before it are transparent.
            Assert.All(rows.Skip(12), c => Assert.Equal(CustomColor.green_500.ToFormsColor(), c));
            Assert.All(rows.Take(12), c => Assert.Equal(Colors.Transparent, c));
            // The all-day request off paints every box of its cell orange.
            Assert.All(Cell(9).Children.Cast<BoxView>(), b => Assert.Equal(CustomColor.orange_500.ToFormsColor(), b.BackgroundColor));
            // The day off colours the cell itself red, not its boxes.
            Assert.Equal(CustomColor.red_300.ToFormsColor(), Cell(13).BackgroundColor);
        }

        [Fact]
        public void AWeekStartingOnTomorrowsWeekdayStartsTheDaysThereAndOpensOnToday()
        {
            // With the week starting on tomorrow's weekday, today is the week's last day, so the
            // strip starts six days ago.
            State.Company.FirstDayOfWeek = DateTime.Today.AddDays(1).DayOfWeek;
            var screen = LogIn(Erin);

            var first = DateTime.Today.AddDays(-6);
            // Expected labels are the first three letters of the DayOfWeek names from that start,
            // upper-cased.
            var names = Enumerable.Range(0, 7).Select(i => first.AddDays(i).DayOfWeek.ToString().ToUpper().Substring(0, 3));
            Assert.Contains(string.Join("\n", names) + "\n[", screen);
            Assert.Contains("] button: " + first.Day + "\n", screen);
            // The fourteenth button, 13 days after the first, is followed directly by today's
            // header, so the list opens on today.
            Assert.Matches(@"button: " + first.AddDays(13).Day + @"\n# " + DateTime.Today.ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture) + @" \|", screen);
        }

        [Fact]
        public void TappingADayNumberShowsTheListFromThatDay()
        {
            LogIn(Alice);
            var screen = Run("tap Got It", "tap Got It");

            // Tapping day 8's number makes the list begin at that day's header, just after the
            // last strip button.
            screen = Run("tap " + Number(screen, "button: " + State.WeekStart.AddDays(8).Day));
            Assert.Matches(@"button: " + State.WeekStart.AddDays(13).Day + @"\n# " + Header(8) + @" \| \[\d+\] image: shift_blue.png\n\[\d+\] 09:00 to 15:00", screen);
        }

        [Fact]
        public void DetailsLinkShowsTheBreaksOfTheShift()
        {
            LogIn(Alice);
            var screen = Run("tap Got It", "tap Got It");

            screen = Run("tap " + Number(screen, "button: " + State.WeekStart.AddDays(3).Day));
            // Day 3 is jumped to first so its (details) link is on screen; the alert lists each
            // break with its range and marks paid ones.
            screen = Run("tap " + Number(screen, " (details)"));
            Assert.Contains("Break Detail\n       10 min (17:00 - 17:10), paid\n       30 min (19:00 - 19:30)\n", screen);
            screen = Run("tap OK");
            // OK returns to the Schedule tab.
            Assert.Contains("*Schedule", screen);
        }

        [Fact]
        public void ShiftIconOfADayOpensTradeShiftsOnThatDate()
        {
            LogIn(Alice);
            var screen = Run("tap Got It", "tap Got It");

            // The image number is read from day 9's header line; tapping it switches to Trade
            // Shifts with the date set to that day.
            screen = Run("tap " + Regex.Match(screen, @"# " + Header(9) + @" \| 1 \| \[(\d+)\] image").Groups[1].Value);
            Assert.Contains("*Trade Shifts", screen);
            Assert.Contains("date: " + State.WeekStart.AddDays(9).ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), screen);
        }

        [Fact]
        public void NewAnnouncementsShowOldestFirstAndAreMarkedReadAfterTheLast()
        {
            var screen = LogIn(Alice);
            // The older of the two new announcements comes first, as 1 of 2.
            Assert.Contains("New message (1 of 2)\neditor: Parking lot repaving\n", screen);

            screen = Run("tap Got It");
            Assert.Contains("New message (2 of 2)\neditor: New summer menu\n", screen);
            // Message 1 is still new after its popup is dismissed; both are marked read only after
            // the last one.
            Assert.Equal("Y", State.Messages.Single(m => m.MessageID == 1).New);

            screen = Run("tap Got It");
            Assert.DoesNotContain("-- popup --", screen);
            Assert.All(State.Messages.Where(m => m.MessageID <= 2), m => Assert.Equal("N", m.New));
            // A restart shows no popups once none are new.
            Assert.DoesNotContain("New message", Restart());

            // Of more than ten new ones, the newest ten are shown.
            State.Messages.AddRange(Enumerable.Range(1, 11).Select(i => new SymeRia.Server.Message
            {
                MessageID = 100 + i, UnitID = 10, EmployeeID = 101, FromSSN = -2, SenderName = "Management", MsgSubject = "Notice " + i, MsgBody = "", SentAt = DateTime.Today.AddHours(i)
            }));
            // Eleven notices timed an hour apart today are added; keeping the newest ten drops
            // Notice 1, so the first popup is Notice 2.
            Assert.Contains("New message (1 of 10)\neditor: Notice 2\n", Restart());
        }

        // The feedback popup's sending is tested from the Settings tab (MessageSettingsTests).
        [Fact]
        public void NotReallyPostsTheDislikeAndRefusesFeedbackWithAnInvalidEmail()
        {
            // With four earlier days stored, this start is the fifth day of use and raises the
            // Review question.
            var screen = FifthDayOfUse();
            Assert.Contains("-- alert: Review --\nDo you love having your schedule with you all the time?\nanswer: Not really | Yes I do", screen);

            screen = Run("answer Not really");
            // Not really posts the dislike before anything is typed.
            Assert.Equal("SchedulingAppDislikeOn", (string)State.Reactions.Single()["DetailName"]);
            screen = Run("type 1 carla.example.com", "type 2 More colours please", "tap Send");
            // An email without @ is refused and no feedback is stored.
            Assert.Contains("Please enter a VALID email address", screen);
            Assert.Empty(State.Feedback);
        }

        [Fact]
        public void YesIDoPostsTheOfferOpensTheStoreAndIsNotAskedAgain()
        {
            FifthDayOfUse();

            var screen = Run("answer Yes I do");
            Assert.Equal("SchedulingAppOfferedToReviewOn", (string)State.Reactions.Single()["DetailName"]);
            Assert.Contains("opened: https://play.google.com/store/apps/details?id=com.example.mobilescheduling", screen);
            // After a restart the question does not return.
            Assert.DoesNotContain("-- alert: Review --", Restart());
        }

        [Fact]
        public void ChatOpensTheWebChatOfARegisteredChatUser()
        {
            LogIn(Carla);
            // The Chat toolbar icon's file shows this account has chat messages.
            Assert.Equal("chathasmessage.png", ((FileImageSource)Toolbar("Chat").IconImageSource).File);

            var screen = Run("tap Chat");
            // Opening chat registers the user on the chat server under the phone number with the
            // employee's display name.
            var user = State.ChatUsers[Carla];
            Assert.Equal("Carla Diaz", user.displayName);
            // The web view's request parameter is the session key the server issued for this
            // phone.
            Assert.Contains("== Chat ==\nweb: https://webchat-host.example/sidebox.html?request=" + State.ChatSessions.Single(s => s.Value == Carla).Key, screen);
            // A device key is kept in secure storage under a key built from the phone number.
            Assert.NotNull(CrossSecureStorage.Current.GetValue("ALUserDeviceKey_" + Carla));

            Assert.Contains("*Schedule", Run("back"));
            // The stored chat credential still opens the chat after the server and the phone have restarted.
            RestartServer();
            Restart();
            Assert.Contains("== Chat ==\nweb: https://webchat-host.example/sidebox.html?request=", Run("tap Chat"));
            Assert.Contains("*Schedule", Run("back"));
            // Info opens the tutorial; Next is tapped until the last page's Got It appears, which
            // returns to Schedule.
            screen = Run("tap Info");
            while (!screen.Contains("Got It"))
            {
                screen = Run("tap Next");
            }
            Assert.Contains("*Schedule", Run("tap Got It"));
        }

        [Fact]
        public void ChatAsksForTheUnitAndRefusesAUnitWithoutChat()
        {
            LogIn(Alice);
            Run("tap Got It", "tap Got It");

            var screen = Run("tap Chat");
            // With two units the app asks which one to open.
            Assert.Contains("-- alert: Select a unit to open chat --\nanswer: Harbor Diner Downtown | Harbor Diner Airport | Cancel", screen);
            screen = Run("answer Harbor Diner Airport");
            Assert.Contains("The chat feature is disabled for this unit. Please contact your manager.", screen);
            Assert.DoesNotContain("== Chat ==", Run("answer OK"));
            // The refused unit creates no chat user.
            Assert.Empty(State.ChatUsers);
        }

        [Fact]
        public async Task ChatOpenedByARedirectWhenTheScheduleCouldNotLoadClosesWithoutACrash()
        {
            LogIn(Erin);
            // A chat notification is tapped while the server is down: the schedule doesn't load, so there is no Chat button.
            await Server.StopAsync();
            // RedirectPage and RedirectParams are set as a tapped notification would leave them,
            // and resume makes the app act on them.
            Settings.RedirectPage = "SymeRia.Pages.HomePage";
            Settings.RedirectParams = "{}";
            // With the schedule not loaded, the app asks the user to change tab.
            Assert.Contains("Please change to a different tab", Run("resume"));
            // The server is back before OK, so the chat that opens next can reach it.
            RestartServer();

            Assert.Contains("== Chat ==\nweb: ", Run("answer OK"));
            var screen = Run("back");
            Assert.Contains("*Schedule", screen);
            // The Schedule tab is shown again with no crash: line.
            Assert.DoesNotContain("crash:", screen);
        }

        // Logs in, then starts the app again as on the fifth day of use (four earlier days stored).
        string FifthDayOfUse()
        {
            LogIn(Carla);
            // Four earlier days at two-day steps, stored as JSON under listDateReview, count as
            // earlier days of use.
            var earlier = Enumerable.Range(1, 4).Select(i => DateTime.Today.AddDays(-2 * i)).ToList();
            CrossSecureStorage.Current.SetValue("listDateReview", JsonConvert.SerializeObject(earlier));
            return Restart();
        }

        /// <summary>
        /// Header text as the list writes it, e.g. an abbreviated weekday and month in invariant
        /// culture.
        /// </summary>
        static string Header(int day) => State.WeekStart.AddDays(day).ToString("ddd, MMM dd, yyyy", CultureInfo.InvariantCulture);

        /// <summary>
        /// The control's text must end its line, so a longer line that merely contains it is not
        /// matched.
        /// </summary>
        static string Number(string screen, string control) => Regex.Match(screen, @"\[(\d+)\] " + Regex.Escape(control) + @"\n").Groups[1].Value;

        /// <summary>
        /// Walks from the app's main NavigationPage to the TabbedPage at the root of its stack and
        /// takes its first child.
        /// </summary>
        static Pages.HomePage Home() => (Pages.HomePage)((TabbedPage)((NavigationPage)Application.Current.MainPage).NavigationStack[0]).Children[0];

        /// <summary>
        /// Single throws unless exactly one toolbar item has this text.
        /// </summary>
        static ToolbarItem Toolbar(string text) => Home().ToolbarItems.Single(t => t.Text == text);

        // The calendar cell of a day (a grid of 20 hour rows, 04:00-23:00, under the day number's button).
        static Grid Cell(int day) => (Grid)((Grid)((StackLayout)Home().Content).Children[1]).Children[day * 2];
    }
}
