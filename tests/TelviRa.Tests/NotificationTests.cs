/*
 * Each test starts the app and has the page's script call RegisterFireBaseClient with clinic7,
 * then runs more device commands against the shared portal fixture and checks the printed output.
 * Together they cover topic moves, a push that posts a notification whose opening shows the
 * portal's AndroidClient page, a push with empty fields, and a push on a topic that is not
 * subscribed.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace TelviRa.Tests
{
    /// <summary>Firebase topics from the page's callbacks, pushes through MyFirebaseMessagingService, and notification taps restarting MainActivity.</summary>
    public class NotificationTests : IClassFixture<Portal>
    {
        readonly Portal portal;

        public NotificationTests(Portal portal)
        {
            this.portal = portal;
        }

        string RunSubscribed(params string[] commands)
        {
            using var phone = new Phone(portal.Port);
            phone.Send("start", "js RegisterFireBaseClient clinic7");
            return phone.Run(commands);
        }

        [Fact]
        public void CallbacksMoveTheTopics()
        {
            string output = RunSubscribed("js UnRegisterFireBaseClient clinic7");

            // The expected order is: telvira is left before clinic7 is joined, then the page is
            // asked to run UpdateRegisteredAndroid, and the unregister callback leaves clinic7.
            Assert.Contains("unsubscribed: telvira\nsubscribed: clinic7\nscript: UpdateRegisteredAndroid();\nunsubscribed: clinic7\n", output);
        }

        [Fact]
        public void PushPostsANotificationWhoseTapStartsTheAppAtItsUrl()
        {
            string output = RunSubscribed("push clinic7 Reminder|Your turn is at 10:00|/Queue?id=5&day=2", "notifications", "open 1", "screen", "notifications");

            // The id has four digits, and the content view's title and body are joined by " | ".
            Assert.Matches(new Regex(@"^notification \d{4}: Reminder \| Your turn is at 10:00$", RegexOptions.Multiline), output);
            // The second listing, made after "open 1", must not show the notification again.
            Assert.Single(Regex.Matches(output, "1: Reminder"));
            // The address carries the pushed url percent-encoded, while the page title shows it
            // decoded.
            Assert.Contains("web page: http://torim.garriza.example/Account/AndroidClient?CarmelID=2777&version=53&url=%2FQueue%3Fid%3D5%26day%3D2 AndroidClient CarmelID=2777 version=53 url=/Queue?id=5&day=2", output);
        }

        [Fact]
        public void MessageMissingKeysPostsWithThemEmpty()
        {
            string output = RunSubscribed("push clinic7 |Body only|", "open 1", "screen");

            // Empty fields are never put in the message, so the missing title leaves two spaces
            // before the separator.
            Assert.Matches(new Regex(@"^notification \d{4}:  \| Body only$", RegexOptions.Multiline), output);
            // With no url key, the AndroidClient request gets an empty url.
            Assert.EndsWith("url= AndroidClient CarmelID=2777 version=53 url=", output.TrimEnd());
        }

        [Fact]
        public void PushToAnotherTopicPostsNothing()
        {
            string output = RunSubscribed("push other A|B|/x", "notifications");

            // Nothing is posted and nothing is printed after the registration's script.
            Assert.DoesNotContain("notification", output);
            Assert.EndsWith("script: UpdateRegisteredAndroid();", output.TrimEnd());
        }
    }
}
