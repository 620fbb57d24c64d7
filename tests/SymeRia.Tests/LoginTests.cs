/*
 * These tests walk the app's login flow end to end. Each step is a text command ("tap", "type",
 * "toggle", "answer", "resume") run through PhoneTest, and each check is on the returned screen
 * text. Tests also inspect or change the shared State (sent SMS code and phone, pending codes,
 * push tokens, token secret, minimum version) and the token saved as JSON under the "token" key in
 * SecureStorage. A fresh start shows the "Requirements:" notice. The notice must be accepted and
 * its toggle set before the phone page is reached.
 */
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SymeRia.Models;
using SymeRia.Services;
using Xunit;

namespace SymeRia.Tests
{
    /// <summary>
    /// Fixture helpers such as Run, AskCode, LogIn and Restart return the current screen as text,
    /// so every assertion is a substring match on that rendering.
    /// </summary>
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void FirstStartLogsInWithTheSmsCodeAndShowsTheScheduleTab()
        {
            Assert.Contains("Requirements:", StartScreen);
            Assert.Contains("button: Submit (disabled)", Run("tap OK"));
            Assert.Contains("Requirements:", Run("tap Cancel"));
            Assert.Contains("Enter Your Phone Number", Run("tap OK", "toggle 1", "tap Submit"));

            Assert.Contains("Select a unit to login to", AskCode("3125550101"));
            Assert.Contains("Enter Code", Run("answer Harbor Diner Airport"));
            // The code is read back from State after the SMS step and typed one digit per entry
            // into the four code boxes, so it must have exactly four characters.
            var code = State.LastSmsCode;
            Assert.Equal("3125550101", State.LastSmsPhone);
            Assert.Contains("Done!", Run("type 1 " + code[0], "type 2 " + code[1], "type 3 " + code[2], "type 4 " + code[3], "tap Proceed"));
            Assert.Contains("Quick Tutorial", Run("tap Next"));
            Assert.Contains("button: Got It", Run("tap Next", "tap Next", "tap Next", "tap Next"));
            var screen = Run("tap Got It");

            Assert.Contains("== Schedule ==", screen);
            Assert.Contains("tabs: *Schedule", screen);
            // Successful verification removes the pending code for the phone, and exactly one push
            // token is registered, tied to the phone.
            Assert.False(State.Codes.ContainsKey("3125550101"));
            Assert.Equal("3125550101", (string)Assert.Single(State.PushTokens)["Phone"]);
            Assert.Contains("access:3125550101:", StoredToken().AccessToken);
        }

        [Fact]
        public void LoginMistakesKeepTheUserOnTheLoginPages()
        {
            Run("tap OK", "toggle 1", "tap Submit");
            // Only three groups are typed, so the number is incomplete and the page stays with a
            // validation message.
            Assert.Contains("Phone number is required.", Run("type 1 312", "type 2 555", "type 3 010", "tap Verify via SMS"));
            Assert.Contains("Phone number not registered in ZENMEREXOnline Labor Scheduler", AskCode("3125550199"));
            // An unregistered number sends no SMS, so LastSmsPhone stays null.
            Assert.Null(State.LastSmsPhone);

            Run("answer OK");
            Assert.Contains("Enter Code", AskCode("3125550105"));
            // This picks a code that cannot match: if the sent code is 1111 it types 2222,
            // otherwise 1111.
            var wrong = State.LastSmsCode == "1111" ? "2222" : "1111";
            Assert.Contains("Wrong verification Code", Run("type 1 " + wrong[0], "type 2 " + wrong[1], "type 3 " + wrong[2], "type 4 " + wrong[3], "tap Proceed"));
            Run("answer OK");
            // A wrong attempt keeps the pending code, so the user can still retry with the right
            // one.
            Assert.True(State.Codes.ContainsKey("3125550105"));

            Assert.Contains("Enter Your Phone Number", Run("tap Cancel"));
            Assert.Contains("Requirements:", Run("tap Back"));
        }

        [Fact]
        public void StartAgainWithTheStoredLoginShowsTheMainTabs()
        {
            LogIn();
            var screen = Restart();
            Assert.Contains("== Schedule ==", screen);
            Assert.DoesNotContain("Requirements:", screen);
            // Each start registers a push token, so one login plus one restart leaves two.
            Assert.Equal(2, State.PushTokens.Count);
        }

        [Fact]
        public void AnExpiredTokenIsRenewedFirstAndARefusedRenewalLogsOut()
        {
            LogIn();
            ExpireStoredToken();
            Assert.Contains("== Schedule ==", Restart());
            // On restart an expired token is renewed before the tabs show, and the stored expiry
            // moves into the future.
            Assert.True(StoredToken().Expires > DateTime.Now);

            // The server no longer accepts the refresh token (its secret changed): the stored login is dropped,
            // on resume as on a start.
            ExpireStoredToken();
            State.TokenSecret = "another secret";
            Assert.Contains("Requirements:", Run("resume"));
            Assert.Null(StoredToken());

            Assert.Contains("== Schedule ==", LogIn());
            ExpireStoredToken();
            State.TokenSecret = "a third secret";
            Assert.Contains("Requirements:", Restart());
            Assert.Null(StoredToken());
        }

        [Fact]
        public void AServerMinimumVersionAboveTheAppsVersionCodeAsksForAnUpdate()
        {
            LogIn();
            // At 50 the app starts normally and at 51 it asks for an update, so the threshold sits
            // just above 50. Accepting the prompt also drops the stored login.
            State.MinimumVersion = 50;
            Assert.Contains("== Schedule ==", Restart());

            State.MinimumVersion = 51;
            Assert.Contains("Update Available", Restart());
            Assert.Contains("Requirements:", Run("answer OK"));
            Assert.Null(StoredToken());
        }

        [Fact]
        public void TermsOfServiceShowTheTermsAndOkReturnsToTheLoginPage()
        {
            Run("tap OK", "toggle 1", "tap Submit");
            var screen = Run("tap Terms of Service");
            Assert.Contains("== FenviLia Terms of Service ==", screen);
            Assert.Contains("web: (html)", screen);
            Assert.Contains("Enter Your Phone Number", Run("tap OK"));
        }

        [Fact]
        public void TheHostCodeSetsTheApiAddress()
        {
            Run("tap OK", "toggle 1", "tap Submit");
            Assert.Contains("Please enter the host name", AskCode("9999999900"));
            // A bare IP becomes an http address with /qsrmobileapi/ appended, and the host-name
            // entry is no longer shown.
            var screen = Run("type 1 192.168.1.20", "tap OK");
            Assert.DoesNotContain("entry: 999", screen);
            Assert.Equal("http://192.168.1.20/qsrmobileapi/", WebService.Instance.ServiceInfo.ApiUrl);

            AskCode("9999999900");
            // Cancel closes the prompt without changing the address set before.
            Assert.DoesNotContain("host name", Run("type 1 api.example", "tap Cancel"));
            Assert.Equal("http://192.168.1.20/qsrmobileapi/", WebService.Instance.ServiceInfo.ApiUrl);
            AskCode("9999999900");
            Run("type 1 api.example", "tap OK");
            Assert.Equal("https://api.example/qsrmobileapi/", WebService.Instance.ServiceInfo.ApiUrl);

            // With this code the address is set with no host typed, giving the www12 server.
            AskCode("9999999912");
            Assert.Equal("https://www12.scheduling.example/qsrmobileapi/", WebService.Instance.ServiceInfo.ApiUrl);
        }

        [Fact]
        public void ResumeShowsTheMainTabsAgainOnlyForALoggedInUser()
        {
            LogIn();
            Assert.Contains("== Settings ==", Run("tap Settings"));
            Assert.Contains("== Schedule ==", Run("resume"));

            // Logged out, the login pages stay where they are.
            Run("tap Settings", "tap Log Out", "tap OK", "toggle 1", "tap Submit", "type 1 312");
            // A resume while logged out leaves the partly typed phone entry in place.
            Assert.Contains("entry: 312", Run("resume"));
        }

        [Fact]
        public void LogOutClearsTheLoginAndShowsTheNotice()
        {
            LogIn();
            Run("tap Settings");
            Assert.Contains("Requirements:", Run("tap Log Out"));
            Assert.Null(StoredToken());
            Assert.Contains("Requirements:", Restart());
        }

        static TokenModel StoredToken()
        {
            // The read is blocked on synchronously, and the result is null when no login is
            // stored.
            var json = SecureStorage.Default.GetAsync("token").Result;
            return json == null ? null : JsonConvert.DeserializeObject<TokenModel>(json);
        }

        static void ExpireStoredToken()
        {
            var token = StoredToken();
            // Setting expiry one minute in the past makes the next start or resume treat the token
            // as expired. A token must already be stored, so LogIn runs first.
            token.Expires = DateTime.Now.AddMinutes(-1);
            SecureStorage.Default.SetAsync("token", JsonConvert.SerializeObject(token)).Wait();
        }
    }
}
