/*
 * Each test starts the phone app against an API URL, feeds it typed input lines, and checks the
 * printed screen text and, where a Server is running, the records that Server.Get returns. The
 * tests cover an unreachable server, a server that drops connections, a registered device, a
 * disabled registration that later succeeds, URL settings, the registration form and sign-out.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ZenraTro.Tests
{
    /// <summary>
    /// Startup, registration, settings and sign-out, on the phone against the server stand-in.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void WithoutServerStartupReachesHomeWithTheRegistrationAppSets()
        {
            // With ClosedUrl nothing answers, so the home page must still show the registration
            // the app supplies itself.
            var screen = Phone.Run(BuiltProgram.ClosedUrl);

            var home = screen.Page();
            Assert.Contains("Demo User", home);
            Assert.Contains("Sample Agency", home);
            Assert.Contains("Demo Site", home);
            Assert.Contains("[9] tap 0 | New", home);
            Assert.Contains("[12] tap 0 | All", home);
        }

        [Fact]
        public void AServerThatDropsEachRequestCountsAsUnavailable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Each connection is accepted, read once and closed without a reply. IsBackground lets
            // the endless loop die with the test process.
            new Thread(() => { while (true) using (var client = listener.AcceptTcpClient()) _ = client.GetStream().Read(new byte[4096]); }) { IsBackground = true }.Start();

            var screen = Phone.Run($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/api");

            Assert.Contains("Demo User", screen.Page());
        }

        [Fact]
        public void RegisteredStartupUpdatesTheDeviceAndShowsTheServersProfile()
        {
            using (var server = Server.WithRegistration())
            {
                var screen = Phone.Run(server.ApiUrl);

                var home = screen.Page();
                Assert.Contains("alice@example.org", home);
                // Startup must have updated device 1 on the server with the Android platform name.
                Assert.Contains("\"platformName\":\"Android\"", server.Get("/api/v1/devices/1"));
            }
        }

        [Fact]
        public void DisabledRegistrationShowsTheMessageAndRetryGoesOnOnceRegistered()
        {
            using (var server = Server.WithRegistration("DISABLED", "Ask the site admin"))
            using (var phone = new Phone(server.ApiUrl))
            {
                var splash = phone.WaitFor("[2] button Retry");
                // After limits the check to text below the splash title, so the refusal message
                // must appear on the splash screen itself.
                Assert.Contains("Ask the site admin", splash.After("=== CrimeScene Mobile Upload ==="));

                // The status is changed before "2" is sent, so pressing Retry finds the device
                // registered.
                server.SetStatus("REGISTERED");
                var screen = phone.Run("2");

                Assert.Contains("alice@example.org", screen.Page("2"));
            }
        }

        [Fact]
        public void SettingsPromptSavesTheTypedUrlAndCancelKeepsIt()
        {
            using (var server = Server.WithRegistration("DISABLED"))
            using (var phone = new Phone(server.ApiUrl))
            {
                var screen = phone.Run("1", "http://127.0.0.1:9/api", "1", "");

                Assert.Contains($"now: {server.ApiUrl}", screen);
                Assert.Contains("now: http://127.0.0.1:9/api", screen.After("> http://127.0.0.1:9/api"));
                Assert.Contains("http://127.0.0.1:9/api", System.IO.File.ReadAllText(System.IO.Path.Combine(phone.Documents, "PropertyStore.forms")));
            }
        }

        [Fact]
        public void RegistrationPageRegistersWithTheServerAndShowsItsRefusal()
        {
            using (var server = Server.WithRegistration("PENDING"))
            {
                var screen = Phone.Run(server.ApiUrl, "2 secret", "3 bob@example.org", "5", "", "1 bob", "4", "1", "5");

                Assert.Contains("Registration is required to use this app", screen.Page());
                // Submitting with only a password and email set must report the missing user name.
                Assert.Contains("--- Registration Problem ---\nA user name is required", screen);
                Assert.Contains("=== Registration ===", screen.Page("1 bob"));
                Assert.Contains("bob@example.org", screen.Page("5").After("=== RALNEZO Import ==="));
                // The user name typed later reaches the server as profileHeader on registration 2.
                Assert.Contains("\"profileHeader\":\"bob\"", server.Get("/api/v1/registrations/2"));
            }
        }

        [Fact]
        public void SignOutUnregistersAndStartsOverAtRegistration()
        {
            using (var server = Server.WithRegistration())
            {
                var screen = Phone.Run(server.ApiUrl, "1");

                // The whole screen transcript is passed as the failure message.
                Assert.True(screen.Page("1").Contains("=== Registration ==="), screen);
                Assert.Contains("\"status\":\"UNREGISTERED\"", server.Get("/api/v1/registrations/1"));
            }
        }
    }
}
