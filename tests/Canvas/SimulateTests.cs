/*
 * Canvas tests for running analyses from the canvas. SimulateOne runs the Demo Site's eight
 * analyses within its button step. Simulate starts them without blocking and gives one output per
 * analysis. Results turns a result into a mesh, data, colours, KPIs and a preview. Both scripts
 * build on AnalysisTests.LoadDemoSite, and the tests count words within single steps of the
 * transcript to tell what happened in each. One test reuses a config home across separate runs to
 * show that results are restored rather than run again.
 */
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Xunit.Abstractions;

namespace AlnoVel.Tests.Canvas
{
    public class SimulateTests : IClassFixture<ServiceFixture>
    {
        // The Demo Site's eight analyses (two buildings) wired into a SimulateOne, or into a Simulate with
        // Results on its first two outputs (wind speed, numerical; pedestrian wind comfort, categorical).
        private const string SimulateOne = AnalysisTests.LoadDemoSite + "add SimulateOne sim\nwire 4 sim.Analysis\n";
        /// <summary>
        /// Simulate's button is pressed before the Results components are added, and each until
        /// waits for its Results to show a Mesh before later steps print it.
        /// </summary>
        private const string Simulate = AnalysisTests.LoadDemoSite + "add Simulate sim\nwire 4 sim.Analyses\nbutton sim\n" +
            "add Results r0\nwire sim.0 r0.Results\nadd Results r1\nwire sim.1 r1.Results\nuntil r0 Mesh\nuntil r1 Mesh\n";

        /// <summary>
        /// The eight analysis names as printed in output headings; the async test only checks that
        /// each appears at the start of a line followed by ": ".
        /// </summary>
        private static readonly string[] Names = { "Wind Speed", "Pedestrian Wind Comfort", "Thermal Comfort Statistics", "Solar Radiation", "Daylight Availability", "Direct Sun Hours", "Sky View Factors", "Thermal Comfort Index" };

        private readonly ServiceFixture _service;

        public SimulateTests(ServiceFixture service, ITestOutputHelper output)
        {
            _service = service;
            service.Output = output;
        }

        /// <summary>
        /// Counts literal occurrences; Regex.Escape keeps characters such as '&lt;' or '(' in word
        /// from being read as pattern syntax.
        /// </summary>
        private static int Count(string text, string word) => Regex.Matches(text, Regex.Escape(word)).Count;

        [Fact]
        public void SimulateRunsTheWiredAnalysesWhenItsButtonIsPressed()
        {
            var output = _service.Run(SimulateOne + "print sim Result\nbutton sim\nprint sim R\n");

            // Before the press there is no result to print.
            Assert.DoesNotContain("Result Object", ServiceFixture.Step(output, "print sim Result"));
            // The press runs all eight analyses to completion inside its own step.
            Assert.Equal(8, Count(ServiceFixture.Step(output, "button sim"), "Completed "));
            var results = ServiceFixture.Step(output, "print sim R");
            Assert.Equal(8, Count(results, "Result Object"));
            // Results keep the wired order: index 1 is the pedestrian wind comfort result.
            Assert.Contains("{0}[1] pedestrian-wind-comfort<Pedestrian Wind Comfort> Result Object", results);
        }

        [Fact]
        public void UnchangedAnalysesAreRestoredUnlessForced()
        {
            // A fresh config home shared by all three runs below, so each starts with the state
            // the earlier ones stored.
            var home = ServiceFixture.NewConfigHome();
            _service.Run(SimulateOne + "button sim\n", home);

            // New starts load the analyses with their results on the service: Auto-update and Simulate restore them.
            var output = _service.Run(SimulateOne + "menu sim Auto-update\nmessages sim\nprint sim Result\nmenu sim Force Run\n", home);
            // A third start with a Simulate component restores the same eight results on its
            // press.
            var later = _service.Run(AnalysisTests.LoadDemoSite + "add Simulate sim\nwire 4 sim.Analyses\nbutton sim\n", home);

            var restored = ServiceFixture.Step(output, "menu sim Auto-update");
            Assert.Equal(8, Count(restored, "Restoring "));
            // When nothing changed, restoring takes the place of running: Auto-update starts no
            // analysis.
            Assert.DoesNotContain("Starting", restored);
            Assert.Contains("message: Auto Update", output);
            Assert.Equal(8, Count(ServiceFixture.Step(output, "print sim Result"), "Result Object"));
            // Force Run starts all eight again although nothing changed.
            Assert.Equal(8, Count(ServiceFixture.Step(output, "menu sim Force Run"), "Starting "));
            Assert.Equal(8, Count(later, "Restoring "));
        }

        [Fact]
        public void SimulateAsyncRunsWithoutBlockingIntoOneOutputPerAnalysis()
        {
            var output = _service.Run(Simulate + string.Concat(Enumerable.Range(0, 8).Select(i => $"print sim {i}\n")));

            // The press starts all eight and returns before any of them completes.
            var press = ServiceFixture.Step(output, "button sim");
            // Each started analysis is listed with a '<' before its label, so eight of them means
            // all were started in this step.
            Assert.Equal(8, Count(press, "<"));
            Assert.DoesNotContain("Completed", press);
            // The async outputs are filled later, by the time of the print steps.
            Assert.All(Names, name => Assert.Contains($"\n{name}: ", output));
            Assert.Contains("Wind Speed: 1 item(s)\n  {0}[0] wind-speed<Wind Speed> Result Object", output);
            Assert.Contains("Pedestrian Wind Comfort: 1 item(s)\n  {0}[0] pedestrian-wind-comfort<Pedestrian Wind Comfort> Result Object", output);
        }

        [Fact]
        public void ResultsShowANumericalAndACategoricalResult()
        {
            var output = _service.Run(Simulate + "messages r0\nprint r0 Mesh\nprint r0 Data\nprint r0 Colors\nprint r0 KPI\npreview r0\n" +
                "print r1 Data\nprint r1 Colors\nprint r1 KPI\npreview r1\njson sim 1\nmenu r1 Toggle Quad / Tri Mesh\nmessages r1\nprint r1 Mesh\n");

            Assert.Contains("message: Quad-Mesh", ServiceFixture.Step(output, "messages r0"));
            // The quad mesh has one face per cell of the 512 by 512 grid, 262144 faces, and a
            // vertex at every grid corner, 513 × 513 = 263169.
            Assert.Contains("Mesh: 1 item(s)\n  {0}[0] Mesh (V:263169 F:262144)", ServiceFixture.Step(output, "print r0 Mesh"));
            var numbers = ServiceFixture.Step(output, "print r0 Data");
            var labels = ServiceFixture.Step(output, "print r1 Data");
            // Row 220, column 230 lies in a building; the free field far from it has 15 m/s times 0.68.
            Assert.True(numbers.StartsWith("print r0 Data\nData: 262144 item(s)\n  {0}[0] 10.2\n") && numbers.Contains("\n  {220}[230] <null>\n"));
            // The categorical grid holds labels instead of numbers and also leaves the building
            // cell empty.
            Assert.True(labels.StartsWith("print r1 Data\nData: 262144 item(s)\n  {0}[0] B\n") && labels.Contains("\n  {220}[230] <null>\n"));
            Assert.Contains("Colors: 6 item(s)", ServiceFixture.Step(output, "print r0 Colors"));
            Assert.Contains("KPI: 3 item(s)\n  {0}[0] mean: ", ServiceFixture.Step(output, "print r0 KPI"));
            // The categorical palette starts with blue, then the light blue that cell (0, 0) is
            // checked for below.
            Assert.Contains("Colors: 6 item(s)\n  {0}[0] Color [A=255, R=0, G=0, B=255]\n  {0}[1] Color [A=255, R=0, G=185, B=255]", output);
            Assert.Contains("KPI: 6 item(s)\n  {0}[0] A: ", output);
            // "json sim 1" prints the second output as JSON, whose legend runs from A to S.
            Assert.Contains("\"minLegend\":\"A\",\"maxLegend\":\"S\"", output);
            // The preview is a single quad of 4 vertices and 2 faces, with the result drawn as a
            // texture whose file path follows the word texture.
            Assert.Contains("draw shaded mesh (V:4 F:2) colour White texture ", ServiceFixture.Step(output, "preview r0"));
            // Clipped to the 512 by 512 site at height 0.
            Assert.Contains("clipping box: 0,0,0 .. 512,512,0", ServiceFixture.Step(output, "preview r1"));
            // Loads each texture file named in the transcript in order: first from preview r0,
            // then from preview r1.
            var textures = Regex.Matches(output, "texture (\\S+)").Cast<Match>().Select(m => new Bitmap(m.Groups[1].Value)).ToArray();
            // The textures have row 0 at the bottom: the building is clear, cell (0, 0) has the colour of B.
            Assert.Equal(0, textures[0].GetPixel(230, 511 - 220).A);
            // Cell (0, 0) sits at the bottom-left pixel, y = 511.
            Assert.Equal(Color.FromArgb(0, 185, 255).ToArgb(), textures[1].GetPixel(0, 511).ToArgb());
            Assert.Contains("message: Tri-Mesh", ServiceFixture.Step(output, "messages r1"));
            // The tri mesh puts a vertex on each cell, 512 × 512 = 262144, and two triangles
            // between each four neighbouring cells, 2 × 511 × 511 = 522242.
            Assert.Contains("Mesh: 1 item(s)\n  {0}[0] Mesh (V:262144 F:522242)", ServiceFixture.Step(output, "print r1 Mesh"));
        }

        [Fact]
        public void SimulatingWithoutSigningInFailsAuthentication()
        {
            // With no SignIn prefix, both components are added without a session. SimulateOne
            // reports this as a warning and Simulate as an error.
            var output = _service.Run("add SimulateOne a\nadd Simulate b\nmessages a\nmessages b\n");

            Assert.Contains("Warning: Authentication Failed!", ServiceFixture.Step(output, "messages a"));
            Assert.Contains("Error: Authentication Failed!", ServiceFixture.Step(output, "messages b"));
        }
    }
}
