/*
 * Drives the host with --mobile, each in a fresh data folder, and checks both the printed UI trees
 * and the files saved for the Default user. Run prepends a six-second wait to every script,
 * Projects reads every saved project.xml at any depth, and Printed cuts the text of one print
 * command out of the log.
 */
using System.IO;
using System.Linq;
using PELVOTIX.Serialization;
using Xunit;

namespace Tests
{
    /// <summary>The mobile variant (host switch --mobile), through the host's scenes.</summary>
    public class MobileTests
    {
        static string Run(string home, string commands) => HostRun.Run(home, "wait 6\n" + commands, "--mobile");

        static string[] Projects(string home) => Directory.GetFiles(Path.Combine(home, "PELVOTIXProjects", "Users", "Default", "Projects"), "project.xml", SearchOption.AllDirectories)
            .Select(File.ReadAllText).ToArray();

        /// <summary>
        /// Takes the text after the first "&gt; print what" up to the next command echo. It throws
        /// when nothing was printed under that name, because index 1 then does not exist.
        /// </summary>
        static string Printed(string output, string what) => output.Split("> print " + what)[1].Split("\n> ")[0];

        [Fact]
        public void AProjectFromTheCarouselIsEditedFromTheBar()
        {
            var home = HostRun.NewHome();
            // The first name, which holds a slash, is typed and validated first, and then Strip is
            // typed in its place. One NextFormat from the first format reaches the comic strip
            // saved below.
            var output = Run(home, "click ContinueButton\ntype NameInput A/B\nclick ValidateButton\nwait 1\ntype NameInput Strip\nclick NextFormat\nclick ValidateButton\nwait 3\n"
                + "print ProjectBarMobile\nclick TextButton\nwait 1\nprint Bar\nclick NewTextButton\nwait 1\nprint Bar\nprint Page(Clone)\n");
            var project = Assert.Single(Projects(home));
            Assert.Contains("<name>Strip</name>", project);
            Assert.Contains("<format>COMIC_STRIP</format>", project);
            Assert.Contains("m_Text=\"Strip\\nShort comicComic strip\"", Printed(output, "ProjectBarMobile"));
            var bar = Printed(output, "Bar");
            Assert.Contains("    TextPanel rect", bar);
            Assert.Contains("ImagePanel (inactive)", bar);
            // The new text item is focused: the bar shows the text options.
            Assert.Contains("    TextOptionPanel rect", output.Split("> print Bar")[2]);
            // Splitting on WCase(Clone) puts each frame's subtree in its own piece after index 0.
            // The new text must be in piece 1, the first frame, and in neither of the next two.
            var frames = Printed(output, "Page(Clone)").Split("WCase(Clone)");
            Assert.Contains("[TextItem]", frames[1]);
            Assert.DoesNotContain("[TextItem]", frames[2] + frames[3]);
        }

        [Fact]
        public void OnTheFocusedFrameTheBarAddsATextTheSheetAnImageAndTwoFingersResizeIt()
        {
            var home = HostRun.NewHome();
            // YON_KOMA, frame 2 focused; the image dragged from the opened sheet, box-selected,
            // then two touches over it spread from 40 to 80 apart and turn by 90 degrees.
            var output = Run(home, "click ContinueButton\ntype NameInput Yon\nclick NextFormat\nclick NextFormat\nclick ValidateButton\nwait 3\n"
                + "click LibraryTab\nclick AddImage\nclick Library\ntype FilterInput plaine\nclick Images/ClusterAssetItem(Clone)\ntype FilterInput\nclick UseSelection\nwait 4\n"
                + "call PageEditor PageEditor.NextCase\nwait 2\nclick TextButton\nwait 1\nclick NewTextButton\nwait 1\n"
                + "click AssetSheet\nwait 1.5\nprint AssetSheet\ndrag LocalAssets/AssetSourceItem(Clone) 0 0 1270 10\nwait 1.5\nprint AssetSheet\n"
                + "click 400 300\nwait 0.5\ndrag - 1110 380 1540 870 0.5\nwait 0.5\ntouch 1300 560 1340 560 1320 520 1320 600\nwait 0.5\nprint Page(Clone)\nclick 400 300\nwait 0.5\nkey ctrl+s\nwait 1\n");
            // The first print shows the sheet once it has opened, and the second shows its rect
            // after the image has been dragged out of it.
            Assert.Contains("AssetSheet rect=(0,0,1920,573)", Printed(output, "AssetSheet"));
            Assert.Contains("AssetSheet rect=(0,-435,1920,573)", output.Split("> print AssetSheet")[2]);

            var project = Path.GetDirectoryName(Directory.GetFiles(Path.Combine(home, "PELVOTIXProjects", "Users", "Default", "Projects"), "project.xml", SearchOption.AllDirectories).Single());
            // The single page file is read back with the program's binary loader, so the test
            // checks what was saved as well as what was shown.
            SerialisationManager.LoadBinary(Directory.GetFiles(Path.Combine(project, "Pages"), "*.pelvotix").Single(), out PageData page);
            // Index 1 of the ordered frame ids is the frame that NextCase moved to. Exactly one
            // frame, which is that one, may hold content.
            var second = page.graph.GetOrderedCase()[1];
            var frame = Assert.Single(page.frames, f => f.texts.Count + f.assets.Count > 0);
            Assert.Equal(second, frame.nodeId);
            Assert.Single(frame.texts);
            // 400x300 on screen before, 800x600 turned a quarter after; saved in page units.
            var shown = Printed(output, "Page(Clone)");
            Assert.Contains("AssetItem(Clone) rect=(1620,133,-600,800)", shown);
            // The third comma-separated field of the print is the width of its first rect. Divided
            // by the saved page width, it gives screen pixels per page unit.
            float zoom = float.Parse(shown.Split(',')[2], System.Globalization.CultureInfo.InvariantCulture) / page.width;
            var image = Assert.Single(frame.assets).transform;
            // Dimension times scale times that zoom must give the on-screen size after the spread,
            // 800 by 600, to the nearest pixel.
            Assert.Equal(800, image.dimension.x * image.scale.x * zoom, 0);
            Assert.Equal(600, image.dimension.y * image.scale.y * zoom, 0);
            // The quarter turn of the two touches is saved as a z angle of 90 degrees, checked to
            // one decimal place.
            Assert.Equal(90, image.rotation.AsQuaternion().eulerAngles.z, 1);
        }

        [Fact]
        public void ThePopUpIsAskedAtEachStartUntilAccepted()
        {
            var home = HostRun.NewHome();
            // Cancel lets the modal come back on the next start in the same folder. Only after
            // Continue does the third start find no modal.
            Assert.Contains("InformModal(Clone) rect", Run(home, "print InformModal(Clone)\nclick CancelButton\n"));
            Assert.Contains("InformModal(Clone) rect", Run(home, "print InformModal(Clone)\nclick ContinueButton\n"));
            Assert.Contains("error: no object InformModal(Clone)", Run(home, "print InformModal(Clone)\n"));
        }

        [Fact]
        public void TheNameMustBeAFileNameAndTheCarouselStopsAtItsEnds()
        {
            var output = Run(HostRun.NewHome(), "click ContinueButton\nprint ValidateButton\ntype NameInput a/b\nprint ValidateButton\ntype NameInput ab\nprint ValidateButton\n"
                + "click PreviousFormat\nprint FormatLabel\n" + string.Concat(Enumerable.Repeat("click NextFormat\n", 6)) + "print FormatLabel\n");
            // Each ValidateButton print becomes true only when its CanvasGroup is fully visible
            // and usable. The three prints come with no name, with a name holding a slash, and
            // with a plain name.
            var states = output.Split("> print ValidateButton").Skip(1).Select(p => p.Contains("[CanvasGroup] alpha=1 interactable=True blocksRaycasts=True")).ToArray();
            Assert.Equal(new[] { false, false, true }, states);
            // PreviousFormat at the first format stays at 1/5. Six NextFormat clicks, two more
            // than the four needed, stop at 5/5 instead of wrapping around.
            Assert.Contains("m_Text=\"1/5\"", Printed(output, "FormatLabel"));
            Assert.Contains("m_Text=\"5/5\"", output.Split("> print FormatLabel")[2]);
        }
    }
}
