/*
 * Canvas tests of the new-version notice shown at sign-in, run against a fixture seeded to ask for
 * a newer plug-in. NewerVersionService copies the fixture's seed with a raised
 * minimumPluginVersion into a new folder and hands its path to the base constructor. Each test
 * uses its own config home and reads the remindAfter time that the answer stored in user.json.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace AlnoVel.Tests.Canvas
{
    /// <summary>The service stand-in on a seed that asks for plug-in version 1.1.0 (the plug-in is 1.0.0).</summary>
    public class NewerVersionService : ServiceFixture
    {
        public NewerVersionService() : base(Seed())
        {
        }

        private static string Seed()
        {
            // The seed file is copied, not changed in place, so other fixtures still read the
            // original.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "Server", "seed.json")));
            seed["minimumPluginVersion"] = "1.1.0";
            var path = Path.Combine(NewConfigHome(), "seed.json");
            File.WriteAllText(path, seed.ToString());
            return path;
        }
    }

    public class VersionNoticeTests : IClassFixture<NewerVersionService>
    {
        /// <summary>
        /// Waits a fixed three seconds instead of using until, leaving time for the dialog before
        /// "messages 1" is printed.
        /// </summary>
        private const string SignIn = "add Login\nbutton 1\nwait 3000\nmessages 1\n";

        private readonly NewerVersionService _service;

        public VersionNoticeTests(NewerVersionService service, ITestOutputHelper output)
        {
            _service = service;
            service.Output = output;
        }

        [Fact]
        public void RemindTomorrowHoldsTheNoticeBackUntilThen()
        {
            var home = ServiceFixture.NewConfigHome();
            // The queued answer picks the Remind Tomorrow button when the dialog shows.
            var output = _service.Run("answer Remind Tomorrow\n" + SignIn, home);

            Assert.Contains("[dialog] alnovel: New Version Available\n  label: 299 - \"Version 1.1.0 of the plug-in is available. Please update.\"\n" +
                "  button: Ignore Once\n  button: Remind Tomorrow\n  button: Do not remind me again\n  -> Remind Tomorrow", output);
            Assert.Single(Regex.Matches(output, @"\[dialog\]"));
            // The button closes the dialog: it is not left open for the user to close.
            Assert.DoesNotContain("(closed)", output);
            Assert.Contains("message: tester@example.test", output);
            // A day ahead, less the time the run took.
            Assert.InRange(RemindAfter(home) - DateTime.Now, TimeSpan.FromHours(23.9), TimeSpan.FromDays(1));

            // With the same config home, the stored remindAfter holds the dialog back while
            // sign-in still succeeds.
            var again = _service.Run("add Login\nmessages 1\n", home);

            Assert.Contains("message: tester@example.test", again);
            Assert.DoesNotContain("[dialog]", again);
        }

        [Fact]
        public void ClosingTheNoticeWithoutAnAnswerRemindsAfterAMinute()
        {
            var home = ServiceFixture.NewConfigHome();
            // No answer is queued, so the dialog is closed without a button.
            var output = _service.Run(SignIn, home);

            Assert.Contains("  -> (closed)", output);
            Assert.Single(Regex.Matches(output, @"\[dialog\]"));
            Assert.InRange(RemindAfter(home) - DateTime.Now, TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// user.json holds one entry per user; the first one's remindAfter is read as a DateTime.
        /// </summary>
        private static DateTime RemindAfter(string home) =>
            (DateTime)JObject.Parse(File.ReadAllText(Path.Combine(home, "AlnoVel", "user.json"))).Properties().First().Value["remindAfter"];
    }
}
