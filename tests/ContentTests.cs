using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PELVOTIX.Serialization;
using Xunit;

namespace Tests
{
    /// <summary>Frame content (images, text bubbles, selection, arrangement) and the rules it rests on.</summary>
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
            // (a sprite's name is that of the last list row that showed it)
            var lines = block.Split('\n').Where(l => (frame = l.StartsWith("  WCase(Clone)") || frame && !Regex.IsMatch(l, @"^  \S")))
                .Select(l => Regex.Replace(l, @"Sprite\(.*?\) ", "Sprite ")).ToArray();
            var rects = new float[lines.Length][];
            for (int i = 0; i < lines.Length; i++)
            {
                var r = Rects(lines[i], Rect.Match(lines[i]).Groups[2].Value).FirstOrDefault();
                if (r == null) continue;
                if (lines[i].TrimStart().StartsWith("WCase(Clone)")) (fx, fy) = (r[0], r[1]);
                rects[i] = new[] { r[0] - fx, r[1] - fy, r[2], r[3] };
                lines[i] = Rect.Match(lines[i]).Groups[1].Value;
            }
            return (lines, rects);
        }

        [Fact]
        public void FrameContentIsEditedArrangedCopiedAndKeptAfterReopening()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, "wait 6\n" + Frames + "click LibraryTab\nclick AddImage\nclick Library\ntype FilterInput bulle\n" +
                "click Images/ClusterAssetItem(Clone)\ntype FilterInput\nclick UseSelection\nwait 4\n" + Focus +
                // the image with its preset bubble, the bubble's text and style, a second bubble drawn in text mode
                "drag LocalAssets/AssetSourceItem(Clone) 0 0 -1070 -410\nwait 0.5\nclick 644 488\ntype - Hello\nclick BOLD\nclick ITALIC\n" +
                "type Font Bangers\ntype FontSize 28\nclick FONTCOLOR\ntype FONTCOLORPicker #FF0000\nclick FONTBACKGROUND\ntype FONTBACKGROUNDPicker #FFFF00\n" +
                "click ALIGN_LEFT\nclick TEXT\ndrag - 900 750 1100 650 0.8\nwait 0.3\nclick 1000 700\ntype - Bye\nclick UNDERLINE\nclick ALIGN_RIGHT\n" +
                // the image and the second bubble boxed into a group and dragged; the second bubble rotated and locked
                "click 450 350\nwait 0.5\ndrag - 500 800 1200 400 0.5\nwait 0.3\n" + Anchor + "drag MoveHandle 0 0 -100 -50\nwait 0.3\nclick 450 350\nwait 0.5\n" +
                Anchor + "click 900 650\nwait 0.5\ndrag RotateHandle 0 0 90 -90\nwait 0.3\nclick LOCK\nwait 0.3\nprint CaseAssetDisplay\n" +
                // the image copied into the bottom frame, the copy deleted and brought back
                "click 490 465\nwait 0.5\nkey ctrl+c\nclick 800 150\nwait 0.5\nkey ctrl+v\nwait 0.3\nkey delete\nwait 0.3\nprint Page(Clone)\nkey ctrl+z\nwait 0.3\n" +
                "key esc\nwait 0.5\nprint Page(Clone)\nkey ctrl+s\nwait 1\nclick HomeButton/Button\nwait 0.5\nclick ProjectItem(Clone)[Comic]/OpenButton\nwait 2\n" +
                "click PageProjectViewItem(Clone)[Page 1]\nwait 0.2\nclick PageProjectViewItem(Clone)[Page 1]\nwait 0.5\nprint Page(Clone)\n", "--api", "http://127.0.0.1:9/");

            // The group's drag moved the image, its bubble (linked to it) and the second bubble alike.
            float[][] Items(int i) => Rects(Block(output, Anchor.Trim(), i), "AssetItem(Clone)").Concat(Rects(Block(output, Anchor.Trim(), i), "TextItem(Clone)").OrderBy(r => r[0])).ToArray();
            var moves = Items(0).Zip(Items(1), (b, a) => (a[0] - b[0], a[1] - b[1])).Distinct().ToList();
            Assert.Equal(3, Items(0).Length);
            Assert.True(moves.Count == 1 && moves[0].Item1 < -50 && moves[0].Item2 < -20, string.Join(" ", moves));
            // The rows of the frame's items: the last one (the second bubble) shows its lock.
            Assert.Equal(new[] { true, true, false }, Regex.Matches(Block(output, "print CaseAssetDisplay"), @"^\s+Lock( \(inactive\))? rect", RegexOptions.Multiline).Select(m => m.Groups[1].Success));
            // Deleting the copy (Del) takes its bubble along; undo brings both back.
            Assert.Equal(3, Rects(Block(output, "print Page(Clone)", 0), "TextItem(Clone)").Length + Rects(Block(output, "print Page(Clone)", 0), "AssetItem(Clone)").Length);
            Assert.Equal(5, Rects(Block(output, "print Page(Clone)", 1), "TextItem(Clone)").Length + Rects(Block(output, "print Page(Clone)", 1), "AssetItem(Clone)").Length);

            var before = Relative(Block(output, "print Page(Clone)", 1));
            var after = Relative(Block(output, "print Page(Clone)", 2));
            Assert.Equal(before.lines, after.lines);
            for (int i = 0; i < before.rects.Length; i++)
                if (before.rects[i] != null) Assert.All(before.rects[i].Zip(after.rects[i]), p => Assert.InRange(p.First - p.Second, -0.25f, 0.25f));
            Assert.Contains(before.lines, l => l.Contains("m_text=\"Hello\" m_fontAsset=TMP_FontAsset(Bangers) m_fontSize=28 m_fontStyle=Bold, Italic m_textAlignment=Left m_Color=RGBA(1.000, 0.000, 0.000, 1.000)"));
            Assert.Contains(before.lines, l => l.Contains("[Image]") && l.Contains("m_Color=RGBA(1.000, 1.000, 0.000, 1.000)"));   // its background
            Assert.Contains(before.lines, l => l.Contains("m_text=\"Bye\"") && l.Contains("SmallCaps m_textAlignment=Right"));

            // The saved page: the copy and its bubble have ids of their own, linked together; the bubble is rotated.
            var project = Directory.GetDirectories(Path.Combine(home, "PELVOTIXProjects", "Users", "Alice", "Projects")).Single();
            SerialisationManager.LoadBinary(Directory.GetFiles(Path.Combine(project, "Pages"), "*.pelvotix").Single(), out PageData page);
            var frames = page.frames.OrderByDescending(f => f.texts.Count).ToList();
            Assert.Equal(new[] { 2, 1 }, frames.Select(f => f.texts.Count));
            Assert.All(frames, f => Assert.Equal(new[] { f.texts[0].itemId }, f.assets.Single().linkedItemsIds));
            Assert.Empty(frames[1].texts.Select(t => t.itemId).Concat(frames[1].assets.Select(a => a.itemId))
                .Intersect(frames[0].texts.Select(t => t.itemId).Concat(frames[0].assets.Select(a => a.itemId))));
            Assert.Equal(-90, frames[0].texts[1].transform.rotation.AsQuaternion().eulerAngles.z - 360, 1);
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
