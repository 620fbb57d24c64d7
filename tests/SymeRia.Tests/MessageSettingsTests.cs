/*
 * Drives the app's Messages and Settings tabs through text commands on a phone from PhoneTest. It
 * checks both the rendered screen text and the records in the server's State after each tap. Most
 * tests enter through AliceOn, which logs in at the Downtown unit, dismisses two announcement
 * popups and opens a tab. Switch numbers are read from the screen by SwitchUnder or written as
 * literals. Several tests call Restart to show that a choice outlives a new phone on the same data
 * folder, and one changes State.ShowAppReview first so the rebuilt Settings page reads the new
 * value.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SymeRia.Tests
{
    // The Messages tab and the Settings tab.
    public class MessageSettingsTests : PhoneTest
    {
        /// <summary>
        /// Exact text of the trade-request row in the message list, used both as the expected row
        /// and as the text passed to tap, so it must match the row character for character.
        /// </summary>
        const string Trade = "Dan Evans | You have a request for direct shift trade";

        // Alice at Downtown, past her two new announcements, on the given tab.
        string AliceOn(string tab)
        {
            // LogIn answers the unit question with the given unit only when the app actually
            // offers a choice.
            LogIn("3125550101", "Harbor Diner Downtown");
            // Two Got It taps because this login has two new announcements, shown one after the
            // other before the tabs are reachable.
            Run("tap Got It", "tap Got It");
            // Returns the screen after the tab tap, so callers can assert on it without another
            // Run.
            return Run("tap " + tab);
        }

        // The number the screen shows for the switch under a label.
        static string SwitchUnder(string screen, string label) => Regex.Match(screen, Regex.Escape(label) + @"\n\[(\d+)\] switch").Groups[1].Value;

        /// <summary>
        /// Message 4 is the trade request; its SentAt is read from State rather than written out,
        /// so the expected day header and From line follow whatever date the server seeded.
        /// </summary>
        [Fact]
        public void MessagesListsByDayAndOpeningOneMarksItRead()
        {
            var list = AliceOn("Messages");
            Assert.Contains("== Messages ==", list);
            // The list groups rows under a '# ' header written in the current culture's long date
            // pattern ("D").
            Assert.Contains("# " + State.Messages.First(m => m.MessageID == 4).SentAt.Date.ToString("D"), list);
            Assert.Contains(Trade, list);
            Assert.Contains("Ben Carter | Swap next week?", list);

            // A plain message: no trade answer buttons.
            var plain = Run("tap Ben Carter | Swap next week?");
            Assert.Contains("Hey Alice, want to swap Tuesdays next week?", plain);
            // No Thanks! appears only on a trade request's page, so its absence tells a plain
            // message page from a trade one.
            Assert.DoesNotContain("No Thanks!", plain);
            // back returns to the list so the trade row can be tapped next.
            Run("back");

            var page = Run("tap " + Trade);
            Assert.Contains("== Message ==", page);
            Assert.Contains("Message: Can I take this one? I need the hours.", page);
            // The clock time 02:10 PM is written literally while the date comes from State, so the
            // seeded sending time of message 4 must keep that time.
            Assert.Contains("From: Dan Evans\n" + State.Messages.First(m => m.MessageID == 4).SentAt.ToString("ddd, MMMM dd, yyyy") + " at 02:10 PM", page);
            Assert.Contains("button: OK", page);
            Assert.Contains("button: No Thanks!", page);
            // Opening the message alone turns New from Y to N on the server; no separate mark-read
            // step is run.
            Assert.Equal("N", State.Messages.First(m => m.MessageID == 4).New);
        }

        [Fact]
        public void AcceptingATradeRequestRecordsItAndTellsDan()
        {
            AliceOn("Messages");
            Run("tap " + Trade);
            // tap OK on the trade page submits the acceptance and shows a confirmation; answer OK
            // dismisses it and lands on the list.
            Assert.Contains("Your request has been submitted", Run("tap OK"));
            Assert.Contains("== Messages ==", Run("answer OK"));

            // PickRequests[0] is taken as the request behind message 4; the request becomes
            // Accepted while the message's own Status becomes Accept, two different words on two
            // records.
            Assert.Equal("Accepted", State.PickRequests[0].Status);
            Assert.Equal("Accept", State.Messages.First(m => m.MessageID == 4).Status);
            // The reply to employee 202 is found by subject and sender name, not by message ID.
            Assert.Contains(State.Messages, m => m.EmployeeID == 202 && m.MsgSubject == "Shift trade request accepted" && m.SenderName == "Alice Baker");
        }

        [Fact]
        public void RejectingATradeRequestThenAnsweringAgainFails()
        {
            AliceOn("Messages");
            Run("tap " + Trade);
            // No Thanks! sends the rejection and gets its own confirmation text, different from
            // the accept path's.
            Assert.Contains("Your reply has been sent", Run("tap No Thanks!"));
            Assert.Contains("== Messages ==", Run("answer OK"));
            Assert.Equal("Rejected", State.PickRequests[0].Status);
            Assert.Contains(State.Messages, m => m.EmployeeID == 202 && m.MsgSubject == "Shift trade request declined");

            // The request is answered: a second answer is refused and the page stays.
            Run("tap " + Trade);
            var again = Run("tap OK");
            // A second answer to the same request gets the generic error alert, and the Rejected
            // status stays.
            Assert.Contains("-- alert: Oops! Something went wrong --\nPlease try again later", again);
            // Dismissing the error leaves the message page open, unlike the successful answers,
            // which return to the list.
            Assert.Contains("== Message ==", Run("answer OK"));
            Assert.Equal("Rejected", State.PickRequests[0].Status);
        }

        [Fact]
        public void ChatNotificationSwitchIsSentAndKeptOverARestart()
        {
            var settings = AliceOn("Settings");
            // The switch starts on and prints as control [8] on this layout.
            Assert.Contains("Chat Notifications\n[8] switch: on", settings);
            // SwitchUnder reads the number from the screen, so the toggle still reaches this
            // switch if the numbering shifts.
            Assert.Contains("switch: off", Run("toggle " + SwitchUnder(settings, "Chat Notifications")));
            // Exactly one notification setting is posted, carrying the new value false and the
            // logged-in phone number.
            var sent = Assert.Single(State.NotificationSettings);
            Assert.False((bool)sent["SettingValue"]);
            Assert.Equal("3125550101", (string)sent["Phone"]);

            // Restart keeps DataFolder, so the off state must be read back by a new phone on the
            // same data.
            Restart();
            Assert.Contains("Chat Notifications\n[8] switch: off", Run("tap Settings"));
        }

        [Fact]
        public void WithoutAChatUnitThereIsNoChatSwitchNorChatButton()
        {
            // The one-argument LogIn uses the default unit; this account has no chat-enabled unit,
            // so both the chat switch and the Chat toolbar item are absent.
            LogIn("3125550104");
            var settings = Run("tap Settings");
            Assert.Contains("Secondary Theme", settings);
            Assert.DoesNotContain("Chat Notifications", settings);
            // The toolbar line ends right after Info, so no Chat item shares it.
            Assert.Contains("toolbar: [6] Info\n", settings);
        }

        [Fact]
        public void ThemeSwitchRecoloursTheTabBarAndLastsOverARestart()
        {
            var settings = AliceOn("Settings");
            // #F44336 is the default tab-bar colour; toggling the theme switches to #616161 and
            // sends the app back to the Schedule tab, marked with *.
            Assert.Contains("tab bar: #F44336", settings);
            var tabs = Run("toggle " + SwitchUnder(settings, "Secondary Theme"));
            Assert.Contains("tabs: [1] *Schedule", tabs);
            Assert.Contains("tab bar: #616161", tabs);

            // Restart returns the start screen, which must already carry the secondary colour
            // before any tab is opened.
            Assert.Contains("tab bar: #616161", Restart());
            settings = Run("tap Settings");
            // After the restart the same switch prints as [9] and reads on; toggling 9 restores
            // the default colour.
            Assert.Contains("Secondary Theme\n[9] switch: on", settings);
            Assert.Contains("tab bar: #F44336", Run("toggle 9"));
        }

        [Fact]
        public void GuideOpensTheHelpPageAndSupportComposesAnEmail()
        {
            AliceOn("Settings");
            // Guide opens the help page, which the phone reports as an opened: line.
            Assert.Contains("opened: https://support.schedulingapp.example/knowledge-base/scheduling-app-2/", Run("tap Guide"));

            // Support first shows a notice with two answers; OK closes it without opening
            // anything.
            Assert.Contains("please click the Support button.\nanswer: Support | OK", Run("tap Support"));
            Assert.DoesNotContain("opened:", Run("answer OK"));

            Run("tap Support");
            // The mailto link is cut from the opened: line and percent-decoded so its subject and
            // body compare as plain text.
            var mail = Uri.UnescapeDataString(Regex.Match(Run("answer Support"), "opened: (mailto:.*)").Groups[1].Value);
            Assert.StartsWith("mailto:support@schedulingapp.example?subject=Scheduling App Support&body=", mail);
            // The body ends with the sender's name, phone, platform and device, and the unit
            // reference, each on its own line.
            Assert.Contains("Sent by:\nAlice Baker\n3125550101\nAndroid - Pixel 7\nUnitRef: 1.10", mail);
        }

        [Fact]
        public void NotReallyPostsTheDislikeAndTheFeedbackPopupSendsFeedback()
        {
            AliceOn("Settings");
            // Rate asks a question; Not really posts one SchedulingAppDislikeOn reaction and opens
            // the Help us improve popup.
            Run("tap Rate");
            var popup = Run("answer Not really");
            Assert.Contains("-- popup --\nHelp us improve", popup);
            Assert.Equal("SchedulingAppDislikeOn", (string)Assert.Single(State.Reactions)["DetailName"]);

            Run("type 1 alice@example.com");
            // With only the email typed, Send is refused; the Single check below shows the refused
            // Send stored nothing.
            Assert.Contains("Please enter your message", Run("tap Send"));
            Run("type 2 Show the break times in the list");
            Assert.Contains("Your feedback has been submitted successfully!", Run("tap Send"));
            // Dismissing the success alert also closes the popup.
            Assert.DoesNotContain("-- popup --", Run("answer OK"));
            var feedback = Assert.Single(State.Feedback);
            Assert.Equal("alice@example.com", (string)feedback["Email"]);
            Assert.Equal("Show the break times in the list", (string)feedback["Message"]);
            // Name is filled from the logged-in employee, never typed.
            Assert.Equal("Alice Baker", (string)feedback["Name"]);
        }

        [Fact]
        public void YesIDoOpensTheStoreOnlyOnYesAndRateHidesWithoutReview()
        {
            AliceOn("Settings");
            Run("tap Rate", "answer Yes I do");
            Assert.DoesNotContain("opened:", Run("answer Not now"));
            Assert.Empty(State.Reactions);

            Run("tap Rate", "answer Yes I do");
            // Only the Yes answer opens the store page and posts the
            // SchedulingAppOfferedToReviewOn reaction.
            Assert.Contains("opened: https://play.google.com/store/apps/details?id=com.example.mobilescheduling", Run("answer Yes"));
            Assert.Equal("SchedulingAppOfferedToReviewOn", (string)Assert.Single(State.Reactions)["DetailName"]);

            // ShowAppReview changes on the server before the restart, so the rebuilt Settings page
            // leaves out Rate while keeping Contact Support.
            State.ShowAppReview = false;
            Restart();
            var settings = Run("tap Settings");
            Assert.Contains("Contact Support", settings);
            Assert.DoesNotContain("Rate", settings);
        }

        [Fact]
        public void SettingsToolbarOpensChatPerUnitAndTheTutorial()
        {
            AliceOn("Settings");
            Run("tap Chat");
            // Chat asks which unit to open; the Airport unit has chat turned off and answers with
            // a notice.
            Assert.Contains("The chat feature is disabled for this unit.", Run("answer Harbor Diner Airport"));
            Run("answer OK", "tap Chat");
            var chat = Run("answer Harbor Diner Downtown");
            // The Downtown unit opens a Chat page whose web view loads the chat host with a
            // request parameter.
            Assert.Contains("== Chat ==\nweb: https://webchat-host.example/sidebox.html?request=", chat);
            // back returns to Settings, the page Chat was opened from.
            Assert.Contains("== Settings ==", Run("back"));
            // Info on the Settings toolbar opens the tutorial.
            Assert.Contains("== Tutorial ==", Run("tap Info"));
        }
    }
}
