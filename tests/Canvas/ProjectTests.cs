/*
 * Canvas tests that drive a shared ServiceFixture with a script of canvas commands and check the
 * text transcript it returns. Each class gets one fixture for all its tests through IClassFixture,
 * and every constructor points the fixture's Output at the current test's log. Scripts begin with
 * SignIn. They then address components by number or by the handle given in "add", and wire outputs
 * to inputs as "component.output". ServiceFixture.Step cuts one command's part out of the
 * transcript, so an assertion can be tied to the step that printed it.
 */
using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace AlnoVel.Tests.Canvas
{
    public class ProjectTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Presses the Login button and waits on "until 1 @" before adding LoadProject, so loading
        /// starts only once the login component shows an @. It is internal so the update and
        /// snapshot tests reuse it.
        /// </summary>
        internal const string SignIn = "add Login\nbutton 1\nuntil 1 @\nadd LoadProject\n";

        private readonly ServiceFixture _service;

        public ProjectTests(ServiceFixture service, ITestOutputHelper output)
        {
            _service = service;
            // The fixture outlives each test class instance, so every test points its output at
            // its own log again.
            service.Output = output;
        }

        [Fact]
        public void LoadingAProjectOutputsItsContentAndUnloadingClearsIt()
        {
            // Loads Demo Site, prints its outputs, unloads it, then selects Harbour Block, loads
            // it and asks for its analysis and vegetation before printing output 8.
            var output = _service.Run(SignIn + "button 2\nmessages 2\nprint 2 0\nprint 4\nprint 5\nprint 6\nprint 7\nbounds 7\nmenu 2 Unload Project\nmessages 2\n" +
                "select 3 Harbour Block\nmenu 2 Load Project\nmessages 2\nmenu 2 Get Analysis\nmenu 2 Get Vegetation\nmessages 2\nprint 8\n");

            Assert.Contains("message: Demo Site", output);
            Assert.Contains("{0}[0] 3d4e5f60-7a8b-4c9d-8e0f-112233445566", output);
            Assert.Contains("Analysis: 8 item(s)", ServiceFixture.Step(output, "print 4"));
            Assert.Contains("Buildings: 2 item(s)\n  {0}[0] Mesh (V:8 F:12)", ServiceFixture.Step(output, "print 5"));
            Assert.Contains("{0}[0] QURO", ServiceFixture.Step(output, "print 6"));
            Assert.Contains("GroundMaterials: 1 item(s)", ServiceFixture.Step(output, "print 7"));
            // The stored water polygon lies in the buildings' frame, where DeconstructGroundMaterials puts it.
            Assert.Contains("{0}[0] 74.24,111.3,0 .. 111.33,155.83,0", ServiceFixture.Step(output, "bounds 7"));
            // Splitting at each "> " prompt gives pieces that each start with their command.
            // SkipWhile finds the Unload step, and ElementAt(1) takes the piece right after it,
            // the "messages 2" that follows unloading.
            var unloaded = output.Split(new[] { "> " }, StringSplitOptions.None).SkipWhile(s => !s.StartsWith("menu 2 Unload")).ElementAt(1);
            // Equal rather than Contains: after unloading, the message is empty and no warning is
            // printed.
            Assert.Equal("messages 2\nmessage: \n", unloaded);
            // The script has four "messages 2" steps, and this one must be the last, after Harbour
            // Block was loaded, since only that one can name it.
            var harbour = ServiceFixture.Step(output, "messages 2");
            Assert.Contains("message: Harbour Block", harbour);
            // Harbour Block has neither analyses nor vegetation, so loading it warns about both
            // instead of failing.
            Assert.Contains("Warning: Project contains no analyses.", harbour);
            Assert.Contains("Warning: Project contains no vegetation.", harbour);
            Assert.Contains("Buildings: 2 item(s)", ServiceFixture.Step(output, "print 8"));
        }

        [Fact]
        public void ExplodingTheLoadedProjectGivesItsParts()
        {
            // "wire 2.0 ex.0" connects output 0 of the project component to input 0 of the explode
            // component; its six outputs are then printed one by one.
            var output = _service.Run(SignIn + "button 2\nadd ExplodeProject ex\nwire 2.0 ex.0\nprint ex 0\nprint ex 1\nprint ex 2\nprint ex 3\nprint ex 4\nprint ex 5\n");

            Assert.Contains("Analyses: 8 item(s)", output);
            // The Demo Site's analyses are not run in this script, so they are listed as Pending.
            Assert.Contains("Pending SkyViewFactor Analysis<Sky View Factors>", output);
            Assert.Contains("Buildings: 2 item(s)", output);
            Assert.Contains("Vegetation: 1 item(s)\n  {0}[0] QURO", output);
            Assert.Contains("Site: 1 item(s)\n  {0}[0] Closed PolylineCurve", output);
            Assert.Contains("Boundary: 1 item(s)\n  {0}[0] Rectangle (W:512 H:512", output);
            Assert.Contains("Ground: 1 item(s)\n  {0}[0] Ground Materials Collection", output);
        }

        [Fact]
        public void ExplodingAnotherProjectThanTheLoadedOneGivesNothing()
        {
            // Input 0 is set to a project id other than the loaded Demo Site, which leaves the
            // outputs empty.
            var output = _service.Run(SignIn + "button 2\nadd ExplodeProject ex\nset ex 0 51a7e0c2-3b4d-4e5f-9a6b-7c8d9e0f1a2b\nprint ex 0\nmessages ex\n");

            Assert.Contains("Analyses: 0 item(s)", output);
        }
    }

    public class UpdateTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public UpdateTests(ServiceFixture service, ITestOutputHelper output)
        {
            _service = service;
            service.Output = output;
        }

        [Fact]
        public void UpdatePushesAnalysesAndBuildingsThatComeBackOnLoad()
        {
            // Harbour Block gets two wind analyses and three boxes on the first press.
            // SkyViewFactor is then wired in and pressed again, and the project is reloaded to
            // print what the service now holds.
            var output = _service.Run(ProjectTests.SignIn + "select 3 Harbour Block\nbutton 2\nadd UpdateProject up\nwire 2.0 up.0\n" +
                "add WindSpeed ws\nadd PedestrianWindComfort pwc\nwire ws.0 up.1\nwire pwc.0 up.1\n" +
                "set up Buildings box 0,0,0 10,10,20;box 20,0,0 30,10,40;box 40,0,0 45,5,10\nmessages up\nbutton up\nmessages up\n" +
                "add SkyViewFactor svf\nwire svf.0 up.1\nmessages up\nbutton up\nmenu 2 Load Project\nprint 8\nprint 9\n");

            // Before the first press, the message lists what a press would add: two analyses and
            // three buildings.
            Assert.Contains("message: +2 Analysis\n+3 Buildings", output);
            // The last "messages up" comes after the first push, so the two wind analyses are
            // reported as existing and only SkyViewFactor is counted.
            var pushed = ServiceFixture.Step(output, "messages up");
            Assert.Contains("Blank: Wind Speed: Analysis already exists.", pushed);
            Assert.Contains("Blank: Pedestrian Wind Comfort: Analysis already exists.", pushed);
            Assert.Contains("message: +1 Analysis", pushed);
            var analyses = ServiceFixture.Step(output, "print 8");
            // Harbour Block had no analyses, so three of them means both pushes arrived.
            Assert.Contains("Analysis: 3 item(s)", analyses);
            Assert.Contains("WindSpeed Analysis<Wind Speed>", analyses);
            Assert.Contains("SkyViewFactor Analysis<Sky View Factors>", analyses);
            Assert.Contains("Buildings: 3 item(s)", ServiceFixture.Step(output, "print 9"));
        }

        [Fact]
        public void UpdateForAnotherProjectThanTheLoadedOneWarnsAndPushesNothing()
        {
            // The id first matches the loaded Demo Site, which gives +1 Buildings; it is then
            // changed to another project before the press.
            var output = _service.Run(ProjectTests.SignIn + "button 2\nadd UpdateProject up\nset up 0 3d4e5f60-7a8b-4c9d-8e0f-112233445566\n" +
                "set up Buildings box 0,0,0 10,10,20\nmessages up\nset up 0 51a7e0c2-3b4d-4e5f-9a6b-7c8d9e0f1a2b\nmessages up\nbutton up\nmenu 2 Load Project\nprint 9\n");

            Assert.Contains("message: +1 Buildings", output);
            // Assert.True with the transcript as its message, so a failure shows the whole run.
            Assert.True(output.Contains("Warning: Project has changed."), output);
            // The buildings of the solve before the id changed are not pushed as an empty list.
            Assert.Contains("Buildings: 2 item(s)", ServiceFixture.Step(output, "print 9"));
        }
    }

    public class SnapshotTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public SnapshotTests(ServiceFixture service, ITestOutputHelper output)
        {
            _service = service;
            service.Output = output;
        }

        [Fact]
        public void SnapshotIsCreatedOnceAndAgainOnlyAfterAChange()
        {
            // Harbour Block has no analyses, so none can be pending. The second attempt, through
            // the menu, comes with nothing changed.
            var output = _service.Run(ProjectTests.SignIn + "select 3 Harbour Block\nbutton 2\nadd CreateSnapshot sn\nwire 2.0 sn.0\nset sn Name First\nset sn Description One\n" +
                "button sn\nprint sn 0\nmenu sn Create Snapshot\nmessages sn\n");

            Assert.Contains("Snapshot created successfully!", output);
            // The id is one GUID in its 36-character hyphenated form.
            Assert.Matches(@"SnapshotId: 1 item\(s\)\n  \{0\}\[0\] [0-9a-f-]{36}", ServiceFixture.Step(output, "print sn 0"));
            var again = ServiceFixture.Step(output, "messages sn");
            Assert.Contains("message: Failed", again);
            // The service's N100 answer is passed through in the component's message.
            Assert.Contains("N100: There are no changes since last snapshot, nothing to save.", again);
        }

        [Fact]
        public void SnapshotOfAProjectWithAnalysesNotRunIsPending()
        {
            // Demo Site, with its eight analyses not run.
            var output = _service.Run(ProjectTests.SignIn + "button 2\nadd CreateSnapshot sn\nwire 2.0 sn.0\nbutton sn\nmessages sn\nprint sn 0\n");

            Assert.Contains("message: Pending", output);
            // The pending list follows a blank line and starts with Wind Speed.
            Assert.Contains("Warning: Some analysis are pending. Run them all to save snapshot.\n\nWind Speed", output);
            Assert.DoesNotContain("Snapshot created", output);
            // No snapshot id is output while analyses are pending.
            Assert.Contains("SnapshotId: 0 item(s)", output);
        }
    }
}
