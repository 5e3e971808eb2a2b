using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PELVOTIX.Serialization;
using Xunit;

namespace Tests
{
    /// <summary>J11 frame content (images, text bubbles, selection, arrangement) and the rules it rests on.</summary>
    public class ContentTests
    {
        /// <summary>A user, a long comic project, its first page cut in two frames, the top frame focused (zoomed in).</summary>
        const string Frames = "type UserCreator/InputName Alice\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 0.5\nclick NewProjectButton\n" +
            "type ProjectNameInput Comic\nclick CreateProjectButton\nwait 0.5\nclick LongButton\nwait 1\nclick WAFFLE\nwait 0.5\nclick ChooseButton\nwait 0.5\n" +
            "click Footer/Next/Button\nclick Footer/Next/Button\nclick PageGenerator\nwait 2\nclick CloseEmptyState\nclick PRE_CUT\nclick PreCut2\nclick PreCutConfirm\nwait 0.5\n";
        const string Focus = "key leftarrow\nwait 0.5\n", Anchor = "print Page(Clone)/WCase(Clone)/Content/ContentAnchor\n";

        /// <summary>A text bubble tapped in text mode at (x, y) (a 200x100 box on screen), its text typed.</summary>
        static string Text(int x, int y, string text) => $"click TEXT\nclick {x} {y}\nwait 0.2\ntype - {text}\n";

        static readonly Regex Rect = new Regex(@"^(\s*(\S+).*?) rect=\(([-\d.]+),([-\d.]+),([-\d.]+),([-\d.]+)\)", RegexOptions.Multiline);

        /// <summary>The rects (x, y, w, h) of the objects of that name in a print block.</summary>
        static float[][] Rects(string block, string name) => Rect.Matches(block).Where(m => m.Groups[2].Value == name)
            .Select(m => Enumerable.Range(3, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray()).ToArray();

        static string Block(string output, string command, int index = 0) => output.Split("> " + command + "\n")[index + 1].Split("\n> ")[0];

        /// <summary>The frames of a page's print, each rect relative to its frame: the lines without rects, and the rects.</summary>
        static (string[] lines, float[][] rects) Relative(string block)
        {
            float fx = 0, fy = 0;
            bool frame = false;
            var lines = block.Split('\n').Where(l => (frame = l.StartsWith("  WCase(Clone)") || frame && !Regex.IsMatch(l, @"^  \S"))).ToArray();
            var rects = new float[lines.Length][];
            for (int i = 0; i < lines.Length; i++)
            {
                var r = Rects(lines[i], Rect.Match(lines[i]).Groups[2].Value).FirstOrDefault();
                if (r == null) continue;
                if (lines[i].TrimStart().StartsWith("WCase(Clone)")) (fx, fy) = (r[0], r[1]);
                rects[i] = new[] { r[0] - fx, r[1] - fy, r[2], r[3] };
                lines[i] = Rect.Match(lines[i]).Groups[1].Value;
            }
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = Regex.Replace(lines[i], @"Sprite\(.*?\) ", "Sprite ");   // a sprite's name is the last list row's that showed it
            }
            return (lines, rects);
        }

        /// <summary>Three quick clicks on the same point, the outline printed after each.</summary>
        const string Cycle = "click 860 720\nprint ItemOutline(Clone)\nclick 860 720\nprint ItemOutline(Clone)\nclick 860 720\nprint ItemOutline(Clone)\nwait 0.5\n";

        /// <summary>Each outline print: its rect, or null while no item is outlined.</summary>
        static string[] Outlines(string output) => output.Split("> print ItemOutline(Clone)\n").Skip(1)
            .Select(b => b.StartsWith("ItemOutline(Clone) (inactive)") ? null : string.Join(",", Rects(b, "ItemOutline(Clone)")[0])).ToArray();

        [Fact]
        public void RepeatedClicksCycleThroughStackedItemsAndALockedItemIsLeftOutUntilItsRowUnlocksIt()
        {
            var output = HostRun.Run(HostRun.NewHome(), Frames + Focus + Text(800, 700, "Hello") + Text(850, 720, "World") + "click 500 400\nwait 0.5\n" + Cycle +
                "click 710 660\nwait 0.5\nclick LOCK\nwait 0.5\n" + Cycle + "click 710 660\nwait 0.5\nprint ItemOutline(Clone)\nclick CaseItemRow(Clone)\nwait 0.5\nprint ItemOutline(Clone)\n");
            const string world = "750,670,200,100", hello = "700,650,200,100";
            Assert.Equal(new[] { world, hello, null, world, null, world, null, hello }, Outlines(output));   // the stack wraps round
        }

        [Fact]
        public void ABoxSelectionGroupsTheUnlockedItemsItTouchesWithinTheirBoundsAndTheGroupMovesThemTogether()
        {
            var output = HostRun.Run(HostRun.NewHome(), Frames + Focus + Text(800, 700, "A") + Text(1100, 400, "B") + Text(1000, 600, "C") + "click LOCK\nwait 0.5\n" +
                "drag - 650 800 1250 300 0.5\nwait 0.3\nprint ItemOutline(Clone)\ndrag MoveHandle 0 0 -100 -50\nwait 0.3\nclick 450 300\nwait 0.5\n" + Anchor);
            Assert.Equal(new[] { "700,350,500,400" }, Outlines(output));
            var items = Rect.Matches(Block(output, Anchor.Trim())).Where(m => m.Groups[2].Value == "TextItem(Clone)").Select(m => m.Value.Trim()).ToArray();
            Assert.Equal(new[] { "TextItem(Clone) rect=(610,605,200,100)", "TextItem(Clone) rect=(910,305,200,100)", "TextItem(Clone) rect=(900,550,200,100)" }, items);
            Assert.DoesNotContain("MultiSelection", Block(output, Anchor.Trim()));
        }
    }
}
