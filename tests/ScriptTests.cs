/*
 * Drives the host with text command scripts, then checks what it writes under a fresh temporary
 * home: script XML and its text export, binary page files and thumbnails, character XML,
 * portraits, a PDF sheet and project assets. Each test joins the shared fragments (user creation,
 * project creation, character creation, footer Next) into one newline-separated command string and
 * passes it to HostRun.Run with a home from HostRun.NewHome. The returned output is searched for
 * the lines of printed objects. Saved files are found through names stored in project.xml or the
 * character XML, since their folder and file names are generated ids.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PELVOTIX.Serialization;
using System.Xml.Linq;
using StbImageWriteSharp;
using Xunit;

namespace Tests
{
    /// <summary>Story script, pages generated from it, story characters, through the host's scene 1.</summary>
    public class ScriptTests
    {
        /// <summary>
        /// Creates the user ClasseA; the name typed here must match the folder that UserPath looks
        /// in.
        /// </summary>
        const string User = "type UserCreator/InputName ClasseA\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 2\n";
        const string Next = "click Footer/Next/Button\nwait 1\n";
        /// <summary>
        /// The number appended after # tells apart clones of the same name, selecting one frame of
        /// the script panel.
        /// </summary>
        const string Case = "ScriptCases/ScriptingCase(Clone)#";

        /// <summary>
        /// format is the name of the button clicked after LongButton; these tests use BD_STRIP and
        /// WAFFLE.
        /// </summary>
        static string NewProject(string name, string format) =>
            $"click ProjectsTab\nclick NewProjectButton\ntype ProjectNameInput {name}\nclick CreateProjectButton\nclick LongButton\nwait 1\nclick {format}\nclick ChooseButton\nwait 1\n";

        /// <summary>
        /// With a portrait path, dialog supplies that path before ImportPortrait is clicked; with
        /// null the character only gets a name.
        /// </summary>
        static string NewCharacter(string name, string portrait = null) => "click AddCharacter\nclick NewCharacter\nwait 1\ntype CharacterEditor/nameField " + name + "\n"
            + (portrait == null ? "" : "dialog " + portrait + "\nclick ImportPortrait\nwait 2\n");

        static string UserPath(string home) => Path.Combine(home, "PELVOTIXProjects", "Users", "ClasseA");

        /// <summary>
        /// Project folders have generated names, so the one whose project.xml contains the name is
        /// picked; the trailing &lt; keeps Story from matching Story2, and Single throws when no
        /// folder or more than one matches.
        /// </summary>
        static string ProjectPath(string home, string name) =>
            Directory.GetDirectories(Path.Combine(UserPath(home), "Projects")).Single(d => File.ReadAllText(Path.Combine(d, "project.xml")).Contains("<name>" + name + "<"));

        /// <summary>
        /// Writes a w by h RGB PNG filled with the value 200 and returns its path; for 20 x 30 that
        /// is 1800 bytes of pixels. The using declaration closes the file when the method returns,
        /// so it is complete before the host reads it.
        /// </summary>
        static string Portrait(string home, string name, int w, int h)
        {
            var path = Path.Combine(home, name + ".png");
            using var s = File.Create(path);
            new ImageWriter().WritePng(Enumerable.Repeat((byte)200, w * h * 3).ToArray(), w, h, ColorComponents.RedGreenBlue, s);
            return path;
        }

        [Fact]
        public void AScriptOfTwoPagesIsSavedReloadedAndExportedAsText()
        {
            var home = HostRun.NewHome();
            var txt = Path.Combine(home, "Script.txt");
            // One run creates the user, a strip project and Alice, fills frame 1 with a
            // description and two bubbles, sets the second bubble's dropdown to 1, adds frame 2,
            // adds page 2 with two more frames, gives frame 3 a bubble and exports the script to
            // txt.
            HostRun.Run(home, User + NewProject("Story", "BD_STRIP") + NewCharacter("Alice") + Next
                + $"type {Case}1/description A dark forest\ntype {Case}1/bubbles/ScriptingBubble(Clone)#1/text Once upon a time\n"
                + $"click {Case}1/bubbles/AddBubble\ntype {Case}1/bubbles/ScriptingBubble(Clone)#2/text Who goes there?\n"
                + $"call {Case}1/bubbles/ScriptingBubble(Clone)#2/dropdown Dropdown.set_value 1\nclick ScriptPanel/AddCase\ntype {Case}2/description The hut\n"
                + $"click ScriptPanel/AddPage\nclick ScriptPanel/AddCase\nclick ScriptPanel/AddCase\n"
                + $"click {Case}3/bubbles/AddBubble\ntype {Case}3/bubbles/ScriptingBubble(Clone)#1/text The end\n"
                + $"dialog {txt}\nclick ScriptPanel/ExportScript\n" + Next);

            // Only Alice was created, so Single finds her XML; her id is what the second bubble
            // should reference.
            var alice = XDocument.Load(Directory.GetFiles(Path.Combine(UserPath(home), "Characters"), "*.xml").Single()).Root.Element("id").Value;
            var pages = XDocument.Load(Path.Combine(ProjectPath(home, "Story"), "Script.xml")).Root.Element("Pages").Elements("Page").ToList();
            // Page 1 has its first frame plus one added, page 2 has three after two AddCase
            // clicks, so a new page starts with one frame.
            Assert.Equal(new[] { 2, 3 }, pages.Select(p => p.Element("Frames").Elements().Count()));
            var bubbles = pages[0].Descendants("Bubble").Select(b => (b.Element("text").Value, b.Element("idCharacter").Value)).ToList();
            // Only the bubble whose dropdown was set carries Alice's id.
            Assert.Equal(new[] { ("Once upon a time", "00000000-0000-0000-0000-000000000000"), ("Who goes there?", alice) }, bubbles);
            var text = File.ReadAllText(txt);
            // The export uses \n line ends and fixed indentation, so a change to its spacing
            // breaks these Contains checks.
            Assert.Contains("Description : A dark forest\n            -Narrateur : \"Once upon a time\"\n            -Alice : \"Who goes there?\"", text);
            // The new page's first frame, never described, is listed with an empty description.
            Assert.Contains("Page 2\n\n        Case : 1\n            Description : \n", text);
            Assert.Contains("Case : 3\n            Description : \n            -Narrateur : \"The end\"", text);

            // A description of two lines is exported on one line, and saved afterwards with both.
            var script = Path.Combine(ProjectPath(home, "Story"), "Script.xml");
            // Puts a newline inside the saved description on disk before the project is reopened.
            File.WriteAllText(script, File.ReadAllText(script).Replace("A dark forest", "A dark\nforest"));
            // The second run has no User fragment: it opens the existing user and project from
            // their list items, prints the second bubble of frame 1 and exports again to the same
            // txt, overwriting it.
            var reopened = HostRun.Run(home, "click UserItem(Clone)[ClasseA]\nwait 2\nclick ProjectItem(Clone)[Story]/OpenButton\nwait 2\nclick ProjectBar/ScriptButton/Button\n"
                + $"print {Case}1/bubbles/ScriptingBubble(Clone)#2\ndialog {txt}\nclick ScriptPanel/ExportScript\n" + Next);
            // The reloaded bubble shows its text and Alice as the chosen name, so the character
            // link survives reloading.
            Assert.Contains("m_Text=\"Who goes there?\"", reopened);
            Assert.Contains("m_Text=\"Alice\"", reopened);
            Assert.Contains("Description : A dark forest\n", File.ReadAllText(txt));
            Assert.Contains("A dark\nforest", File.ReadAllText(script));
        }

        /// <summary>The rects (x, y, w, h) of the objects of that name in the output.</summary>
        static float[][] Rects(string output, string name) => Regex.Matches(output, "^ *" + Regex.Escape(name) + @" rect=\(([-\d.]+),([-\d.]+),([-\d.]+),([-\d.]+)\)", RegexOptions.Multiline)
            .Select(m => Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray()).ToArray();

        [Fact]
        public void PagesAreGeneratedFromTheScriptAndTheFormatAndTakeItsBubbles()
        {
            // A strip of 2 pages (2 and 3 frames), its script panel shown; then a waffle of 5 frames whose script panel shows its own script.
            var commands = User + NewProject("Strip", "BD_STRIP") + Next + "click ScriptPanel/AddCase\nclick ScriptPanel/AddPage\nclick ScriptPanel/AddCase\nclick ScriptPanel/AddCase\n"
                + Next + "click PageGenerator\nwait 3\nprint PageProjectViewList\nclick ScriptPanelButton\nwait 1\n"
                + NewProject("Grid", "WAFFLE") + Next + $"type {Case}1/bubbles/ScriptingBubble(Clone)#1/text Hello there\n"
                + string.Concat(Enumerable.Repeat("click ScriptPanel/AddCase\n", 4)) + Next + "click PageGenerator\nwait 3\nprint Page(Clone)\nclick ScriptPanelButton\nwait 1\nprint DisplayScriptingBubble(Clone)\n";
            var home = HostRun.NewHome();
            // This first output supplies the on-screen rects that aim the drag below.
            var output = HostRun.Run(home, commands);
            var project = ProjectPath(home, "Strip");
            var ids = XDocument.Load(Path.Combine(project, "project.xml")).Root.Element("pagesId").Elements().Select(e => e.Value).ToList();
            // Page ids are read in project.xml order and each page file is decoded into PageData.
            var pages = ids.Select(id => { SerialisationManager.LoadBinary(Path.Combine(project, "Pages", id + ".pelvotix"), out PageData p); return p; }).ToList();
            // Page numbers start at 1 and frame counts follow the script: 2, then 3.
            Assert.Equal(new[] { (1, 2), (2, 3) }, pages.Select(p => (p.pageNumber, p.frames.Count)));
            Assert.All(pages, p => Assert.Equal((266f, 800f), (p.width, p.height)));
            Assert.All(ids, id => Assert.True(File.Exists(Path.Combine(project, "Exports", "Thumbnails", id + ".png"))));
            Assert.Equal(2, Rects(output, "PageProjectViewItem(Clone)").Length);

            // The waffle: rows of 2, 2 and 1 (the code's grid), shown at once; its bubble dropped into its last frame.
            var frames = Rects(output, "WCase(Clone)");
            // Rects are grouped by y and ordered from the highest y down, giving rows of 2, 2 and
            // 1 for five frames.
            Assert.Equal(new[] { 2, 2, 1 }, frames.GroupBy(f => f[1]).OrderByDescending(g => g.Key).Select(g => g.Count()));
            var bubble = Rects(output, "DisplayScriptingBubble(Clone)")[0];
            // The frame with the lowest y is the lone frame of the row of one.
            var last = frames.OrderBy(f => f[1]).First();
            home = HostRun.NewHome();
            // The whole list is rerun in a fresh home with a drag appended: it starts 10 units
            // right of the bubble's x at its vertical middle and ends at the last frame's centre,
            // so a frame at (0,0,100,200) gives (50,100). Invariant formatting keeps a dot as the
            // decimal separator.
            HostRun.Run(home, commands + System.FormattableString.Invariant($"drag - {bubble[0] + 10} {bubble[1] + bubble[3] / 2} {last[0] + last[2] / 2} {last[1] + last[3] / 2}\nkey ctrl+s\nwait 1\n"));
            // The Grid project's single page file holds the bubble text after ctrl+s.
            Assert.Contains("Hello there", File.ReadAllText(Directory.GetFiles(Path.Combine(ProjectPath(home, "Grid"), "Pages")).Single()));
        }

        [Fact]
        public void CharactersAreCreatedReusedInAnotherProjectAndTurnedIntoImages()
        {
            var home = HostRun.NewHome();
            var pdf = Path.Combine(home, "Bob.pdf");
            // Alice gets a 20 x 30 imported portrait and age 12; Bob gets a portrait from one pen
            // stroke, his sheet is exported to Bob.pdf and the edition confirmed; a second project
            // then imports Bob from the existing characters.
            var output = HostRun.Run(home, User + NewProject("Story", "BD_STRIP") + NewCharacter("Alice", Portrait(home, "a", 20, 30)) + "type CharacterEditor/ageField 12\n"
                + NewCharacter("Bob") + "click DrawPortrait\nwait 1\nclick PenTool\ndrag Drawing -50 0 50 0\nclick DrawQuit\nclick SaveAndQuit\nwait 1\n" + $"dialog {pdf}\nclick CharacterEditor/ExportSheet\nwait 3\nclick ConfirmEdition\nwait 3\nprint LoadingManager\n"
                + NewProject("Second", "WAFFLE") + "click AddCharacter\nwait 1\nclick ImportCharacterItem(Clone)[Bob]\n" + Next);

            var characters = Path.Combine(UserPath(home), "Characters");
            // Character files are named by id, so a name-to-id map is built from each XML's name
            // element; ToDictionary throws on a duplicate name.
            var ids = Directory.GetFiles(characters, "*.xml").ToDictionary(f => XDocument.Load(f).Root.Element("name").Value, f => Path.GetFileNameWithoutExtension(f));
            Assert.Equal(new[] { "Alice", "Bob" }, ids.Keys.OrderBy(k => k));
            Assert.Contains("<age>12</age>", File.ReadAllText(Path.Combine(characters, ids["Alice"] + ".xml")));
            // Bob's portrait, drawn in the drawing editor: its 512 x 512 canvas.
            Assert.Equal(new byte[] { 0, 0, 2, 0, 0, 0, 2, 0 }, File.ReadAllBytes(Path.Combine(characters, ids["Bob"] + ".png")).Skip(16).Take(8));
            // The exported sheet has exactly one page.
            Assert.Equal(1, PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
            var assets = Path.Combine(ProjectPath(home, "Story"), "LocalAssets");
            // Each asset name joins the character name with an index: 0 for Alice, 1 for Bob.
            Assert.True(File.Exists(Path.Combine(assets, "AliceCharacter_0.png")) && File.Exists(Path.Combine(assets, "BobCharacter_1.png")));
            // The loading screen that ConfirmEditionButton raised is cleared.
            Assert.Matches(@"\[LoadingManager\][^\n]*\n  \[CanvasGroup\] alpha=0 ", output);
            // project.xml stores ids with dashes while character file names lack them, so the
            // dashes are stripped before comparing; Second holds Bob alone.
            var second = XDocument.Load(Path.Combine(ProjectPath(home, "Second"), "project.xml")).Root.Element("charactersId").Elements().Select(e => e.Value.Replace("-", ""));
            Assert.Equal(new[] { ids["Bob"] }, second);
        }
    }
}
