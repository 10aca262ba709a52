/*
 * Each test drives a device process with text commands and reads back everything it printed, then
 * checks which lines appear and in what order by comparing the positions returned by IndexOf and
 * LastIndexOf. xUnit creates one Portal for the class and passes it to the constructor. Every Run
 * starts a fresh Phone aimed at that portal's port, so no app state carries from one test to the
 * next. Assert.InRange(x, 0, y) is used to require that a line was printed and that it came no
 * later than another.
 */
using Xunit;

namespace TelviRa.Tests
{
    /// <summary>The page's jobs, with MainActivity started on the phone stand-in and the portal running.</summary>
    public class PageTests : IClassFixture<Portal>
    {
        /// <summary>
        /// The exact line printed when the start page loads, so its first and last positions show
        /// when the app was on that page.
        /// </summary>
        const string StartPage = "web page: http://torim.garriza.example/Account/AndroidClient?CarmelID=2777&version=53&url= AndroidClient CarmelID=2777 version=53 url=";
        readonly Portal portal;

        public PageTests(Portal portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// Sends all commands, closes the phone's input, waits for it to exit and returns its whole
        /// output; disposal kills the process if it is still running.
        /// </summary>
        string Run(params string[] commands)
        {
            using var phone = new Phone(portal.Port);
            return phone.Run(commands);
        }

        [Fact]
        public void StartAsksForNotificationsOnceAndShowsThePortal()
        {
            string output = Run("start", "screen", "start");

            int asked = output.IndexOf("permission asked: android.permission.POST_NOTIFICATIONS");
            Assert.InRange(asked, 0, output.IndexOf("script: AfterLoad();"));
            Assert.InRange(output.IndexOf("script: AfterLoad();"), 0, output.IndexOf(StartPage));
            // "start" is sent twice, so first index equal to last index means the permission was
            // asked only once.
            Assert.Equal(asked, output.LastIndexOf("permission asked"));
        }

        [Theory]
        [InlineData("en_US.UTF-8", "label: No internet connection!", "button: › Try again", "Try again")]
        [InlineData("he_IL.UTF-8", "label: אין חיבור לאינטרנט!", "button: ‹ נסה שנית", "נסה שנית")]
        public void WithoutThePortalTryAgainLoadsItOnceItAnswers(string lang, string message, string button, string click)
        {
            // Nothing listens on this port, so the phone's proxy cannot be reached and the offline
            // screen appears.
            int port = Portal.FreePort();
            using var phone = new Phone(port, lang);
            phone.Send("start", "screen");
            // Blocks until the button is printed, so the portal starts only after the offline
            // screen is up.
            phone.WaitFor(button);
            Assert.Contains(message, phone.Output);
            Assert.DoesNotContain("web page", phone.Output);

            // The constructor returns only once the port accepts connections, so the click below
            // reaches a portal that answers.
            using var portal = new Portal(port);
            // Output holds everything since the phone started, including the offline screen
            // printed before the click.
            string output = phone.Run($"click {click}", "screen");

            Assert.Contains(StartPage, output);
            // The button is found only once, so the offline screen was not shown again after the
            // click.
            Assert.Equal(output.IndexOf(button), output.LastIndexOf(button));
        }

        [Fact]
        public void FollowedLinkSyncsCookiesAndBackReturnsThenCloses()
        {
            // The first back should return to the start page and the second should close the app.
            string output = Run("start", "tap http://torim.garriza.example/Queue", "screen", "back", "screen", "back");

            int queue = output.IndexOf("web page: http://torim.garriza.example/Queue /Queue");
            Assert.InRange(output.IndexOf("cookies synced"), 0, queue);
            // The last start page line falls between the queue page and the close, showing that
            // back returned to it.
            Assert.InRange(output.LastIndexOf(StartPage), queue, output.IndexOf("app closed"));
            Assert.EndsWith("app closed", output.TrimEnd());
        }

        [Fact]
        public void ExitAndUpdateShowsTheUpdatePromptWhichOpensTheStore()
        {
            string output = Run("start", "tap http://torim.garriza.example/Account/ExitAndUpdate", "screen", "click Update");

            // Keeps only the text from the first page-load script onward; if that line is missing,
            // IndexOf gives -1 and Substring throws.
            string prompt = output.Substring(output.IndexOf("script: AfterLoad();"));
            Assert.Contains("label: A new version is available", prompt);
            Assert.Contains("button: Update", prompt);
            Assert.DoesNotContain("web page", prompt);
            Assert.Contains("opened outside the app: market://details?id=co.il.garriza.telvira", prompt);
        }

        [Fact]
        public void OtherSitesAndListedSchemesOpenOutsideTheApp()
        {
            string output = Run("start", "tap https://www.example.com/", "screen", "tap mailto:office@torim.garriza.example",
                "tap http://www.example.com/share?u=http://torim.garriza.example/Queue", "tap http://www.example.com/192.168.1.5", "screen");

            int outside = output.IndexOf("opened outside the app: https://www.example.com/");
            // The start page is still printed after the first outside open, so the app stayed on
            // it rather than loading the other site.
            Assert.InRange(output.LastIndexOf(StartPage), outside, output.Length);
            Assert.Contains("opened outside the app: mailto:office@torim.garriza.example", output);
            Assert.Contains("opened outside the app: http://www.example.com/share?u=http://torim.garriza.example/Queue", output);
            Assert.Contains("opened outside the app: http://www.example.com/192.168.1.5", output);
            Assert.DoesNotContain("web page: http://www.example.com", output);
            Assert.DoesNotContain("error", output);
        }
    }
}
