using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>J20: the mobile variant (host switch --mobile), through the host's scenes.</summary>
    public class MobileTests
    {
        static string Run(string home, string commands) => HostRun.Run(home, "wait 6\n" + commands, "--mobile");

        static string[] Projects(string home) => Directory.GetFiles(Path.Combine(home, "PELVOTIXProjects", "Users", "Default", "Projects"), "project.xml", SearchOption.AllDirectories)
            .Select(File.ReadAllText).ToArray();

        static string Printed(string output, string what) => output.Split("> print " + what)[1].Split("\n> ")[0];

        [Fact]
        public void J20_AProjectFromTheCarouselIsEditedFromTheBar()
        {
            var home = HostRun.NewHome();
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
            var frames = Printed(output, "Page(Clone)").Split("WCase(Clone)");
            Assert.Contains("[TextItem]", frames[1]);
            Assert.DoesNotContain("[TextItem]", frames[2] + frames[3]);
        }

        [Fact]
        public void ThePopUpIsAskedAtEachStartUntilAccepted()
        {
            var home = HostRun.NewHome();
            Assert.Contains("InformModal(Clone) rect", Run(home, "print InformModal(Clone)\nclick CancelButton\n"));
            Assert.Contains("InformModal(Clone) rect", Run(home, "print InformModal(Clone)\nclick ContinueButton\n"));
            Assert.Contains("error: no object InformModal(Clone)", Run(home, "print InformModal(Clone)\n"));
        }

        [Fact]
        public void TheNameMustBeAFileNameAndTheCarouselStopsAtItsEnds()
        {
            var output = Run(HostRun.NewHome(), "click ContinueButton\nprint ValidateButton\ntype NameInput a/b\nprint ValidateButton\ntype NameInput ab\nprint ValidateButton\n"
                + "click PreviousFormat\nprint FormatLabel\n" + string.Concat(Enumerable.Repeat("click NextFormat\n", 6)) + "print FormatLabel\n");
            var states = output.Split("> print ValidateButton").Skip(1).Select(p => p.Contains("[CanvasGroup] alpha=1 interactable=True blocksRaycasts=True")).ToArray();
            Assert.Equal(new[] { false, false, true }, states);
            Assert.Contains("m_Text=\"1/5\"", Printed(output, "FormatLabel"));
            Assert.Contains("m_Text=\"5/5\"", output.Split("> print FormatLabel")[2]);
        }
    }
}
