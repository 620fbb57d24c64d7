using Microsoft.AspNetCore.Builder;
using PhoneHost;
using SymeRia.Server;

namespace SymeRia.Tests
{
    // A fresh phone for each test, against a fresh stand-in server on one free loopback port that the app is pointed at.
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Chosen once per test run and shared by every test, so the URLs set in the static
        /// constructor always name the port the server binds.
        /// </summary>
        static readonly int Port = FreePort();
        protected readonly string DataFolder = Directory.CreateTempSubdirectory("symeria-phone-").FullName;
        protected WebApplication Server;
        protected CommandRunner Phone;

        /// <summary>
        /// Runs before the first instance is built, so both URLs are in the environment before any
        /// phone starts.
        /// </summary>
        static PhoneTest()
        {
            Environment.SetEnvironmentVariable("SYMERIA_API_URL", $"http://127.0.0.1:{Port}/qsrmobileapi/");
            Environment.SetEnvironmentVariable("SYMERIA_CHAT_URL", $"http://127.0.0.1:{Port}/rest/ws/");
        }

        protected PhoneTest()
        {
            // The server starts before the phone, so it is already listening when the phone first
            // runs.
            StartServer();
            Phone = new CommandRunner(DataFolder);
            StartScreen = Phone.Run("");
        }

        // The screen once the app has started.
        protected string StartScreen;

        protected static ServerState State => StubServer.State;

        // Runs the commands in turn and returns the screen after the last one.
        protected string Run(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
            {
                screen = Phone.Run(command);
            }
            return screen;
        }

        // Types a 10-digit phone number into LoginPage's three boxes and asks for the code.
        protected string AskCode(string phone)
        {
            // The number is split 3, 3 and the rest, one part per box; fewer than six characters
            // throws.
            return Run("type 1 " + phone.Substring(0, 3), "type 2 " + phone.Substring(3, 3), "type 3 " + phone.Substring(6), "tap Verify via SMS");
        }

        // Logs in from the first start through the notice, consent, phone number, code, success page and tutorial;
        // returns the main tabs' first screen.
        protected string LogIn(string phone = "3125550105", string unit = "Harbor Diner Downtown")
        {
            Run("tap OK", "toggle 1", "tap Submit");
            var screen = AskCode(phone);
            // Only some numbers are asked for a unit; otherwise the unit argument is not used.
            if (screen.Contains("Select a unit to login to"))
            {
                Run("answer " + unit);
            }
            var code = State.LastSmsCode;
            // One character of the code per box, so a code shorter than four characters throws.
            Run("type 1 " + code[0], "type 2 " + code[1], "type 3 " + code[2], "type 4 " + code[3], "tap Proceed", "tap Next");
            // Run("") reads the current screen; Next is tapped until the tutorial's last page
            // shows Got It, and the loop never ends if it doesn't.
            while (!(screen = Run("")).Contains("Got It"))
            {
                Run("tap Next");
            }
            return Run("tap Got It");
        }

        // Quits the phone and starts it again on the same data folder.
        protected string Restart()
        {
            Phone.Dispose();
            Phone = new CommandRunner(DataFolder);
            return Run("");
        }

        // Stops the stand-in server and starts a fresh one, seeded again from its data, on the same port.
        protected void RestartServer()
        {
            StopServer();
            StartServer();
        }

        public void Dispose()
        {
            // The phone is closed before its data folder is deleted.
            Phone.Dispose();
            StopServer();
            Directory.Delete(DataFolder, true);
        }

        void StartServer()
        {
            Server = StubServer.Build(new[] { "--urls", $"http://127.0.0.1:{Port}" });
            Server.StartAsync().Wait();
        }

        void StopServer()
        {
            Server.StopAsync().Wait();
            ((IDisposable)Server).Dispose();
        }

        static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped so the stub server can bind the port afterwards.
            listener.Stop();
            return port;
        }
    }
}
