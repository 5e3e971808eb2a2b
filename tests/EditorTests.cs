/*
 * Drives the host through scripted clicks, key presses and prints, then checks the page layouts it
 * printed and the files it saved. NewComic builds a user and a long comic project of a chosen
 * format, up to its first generated page. Pages parses each "print Page(Clone)" block into the
 * page rect followed by its frames' rects, and Layout checks those frames against the page and
 * turns them into an order-independent string. Each test adds its edits and prints after
 * NewComic's commands and reads the parsed pages by index, so the order of prints in the script
 * fixes what each index means.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Page layout, undo/redo and shortcuts, and the layout rules they rest on.</summary>
    public class EditorTests
    {
        /// <summary>A user, a long comic project of the given format, its first page opened (frames selected with the arrow keys).</summary>
        static string NewComic(string format) =>
            "type UserCreator/InputName Alice\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 0.5\nclick NewProjectButton\n" +
            "type ProjectNameInput Comic\nclick CreateProjectButton\nwait 0.5\nclick LongButton\nwait 1\nclick " + format + "\nwait 0.5\n" +
            "click ChooseButton\nwait 0.5\nclick Footer/Next/Button\nclick Footer/Next/Button\nclick PageGenerator\nwait 2\nclick CloseEmptyState\n";

        /// <summary>The output of each "print Page(Clone)": the page rect, then its frames' rects.</summary>
        static float[][][] Pages(string output) => output.Split("> print Page(Clone)").Skip(1).Select(b => Regex
            .Matches(b.Split("\n> ")[0], @"^(?:Page|  WCase)\(Clone\) rect=\(([-\d.]+),([-\d.]+),([-\d.]+),([-\d.]+)\)", RegexOptions.Multiline)
            .Select(m => Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray()).ToArray()).ToArray();

        /// <summary>Frames with a size, inside the page, not overlapping; returned relative to the page, in a fixed order.</summary>
        static string Layout(float[][] page)
        {
            // The first rect is taken as the page and the rest as frames, the order in which Pages
            // reads them from the print.
            var p = page[0];
            var frames = page.Skip(1).ToArray();
            foreach (var f in frames)
            {
                Assert.True(f[2] > 1 && f[3] > 1, "empty frame");
                // Edges may lie on the page's own bounds, since the checks use >= and <=.
                Assert.True(f[0] >= p[0] && f[1] >= p[1] && f[0] + f[2] <= p[0] + p[2] && f[1] + f[3] <= p[1] + p[3], "frame outside the page");
                // Two frames overlap only when both their x spans and their y spans intersect
                // strictly, so neighbours sharing an edge pass, e.g. one spanning x 5..321 and the
                // next starting at 321.
                Assert.DoesNotContain(frames, g => g != f && f[0] < g[0] + g[2] && g[0] < f[0] + f[2] && f[1] < g[1] + g[3] && g[1] < f[1] + f[3]);
            }
            // Page-relative, rounded to whole units and sorted as strings, so two prints listing
            // the same frames in another order or at another page position give equal strings.
            return string.Join(" ", frames.Select(f => $"{f[0] - p[0]:0},{f[1] - p[1]:0},{f[2]:0},{f[3]:0}").OrderBy(s => s));
        }

        [Fact]
        public void PageLayoutIsCutEditedSavedAndReopened()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, NewComic("WAFFLE") +
                "click ADD_PAGE\nwait 0.5\nclick PREVIOUS_PAGE\nwait 0.5\nclick PRE_CUT\nclick PreCut4\nclick PreCutConfirm\nwait 0.5\n" +
                "key leftarrow\nwait 0.5\nclick SPLIT_V\nkey esc\nwait 0.5\n" +
                "click LayoutMode\ndrag Handle(Clone) -150 0 -150 -30\nclick ExitLayoutMode\n" +
                "key rightarrow\nkey rightarrow\nkey delete\nkey esc\nwait 0.5\nprint Page(Clone)\n" +
                "key ctrl+z\nwait 0.5\nprint Page(Clone)\nkey ctrl+y\nwait 0.5\nprint Page(Clone)\n" +
                "key ctrl+s\nwait 1\nclick HomeButton/Button\nwait 0.5\nclick ProjectItem(Clone)[Comic]/OpenButton\nwait 2\n" +
                "click PageProjectViewItem(Clone)[Page 1]\nwait 0.2\nclick PageProjectViewItem(Clone)[Page 1]\nwait 0.5\nprint Page(Clone)\n");
            var pages = Pages(output);
            // Frame counts per print: after the delete, after undo brings the fifth frame back,
            // after redo, and after reopening the saved project.
            Assert.Equal(new[] { 4, 5, 4, 4 }, pages.Select(p => p.Length - 1));
            var saved = Layout(pages[2]);
            Assert.Contains("5,5,316,349", saved);   // the dragged divider shortened the bottom row (391 high before)
            Assert.Equal(saved, Layout(pages[3]));
            // The undone state is only checked for validity, not compared.
            Layout(pages[1]);

            var project = Directory.GetDirectories(Path.Combine(home, "PELVOTIXProjects", "Users", "Alice", "Projects")).Single();
            // One guid per page in project.xml: the generated page and the one from ADD_PAGE.
            var ids = Regex.Matches(File.ReadAllText(Path.Combine(project, "project.xml")), "<guid>(.*?)</guid>").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(2, ids.Count);
            Assert.All(ids, id => Assert.True(File.Exists(Path.Combine(project, "Pages", id + ".pelvotix"))));
            // A thumbnail is written for each page, including the one that was not open when
            // saving.
            Assert.All(ids, id => Assert.True(new FileInfo(Path.Combine(project, "Exports", "Thumbnails", id + ".png")).Length > 0));
        }

        [Fact]
        public void EditsUndoAndRedoFromToolbarAndKeys()
        {
            var output = HostRun.Run(HostRun.NewHome(), NewComic("WAFFLE") +
                "type Gutter 30\nprint Page(Clone)\nclick UNDO\nprint Page(Clone)\nclick REDO\nprint Page(Clone)\n" +
                "key leftarrow\nwait 0.5\nclick SPLIT_H\nkey esc\nwait 0.5\nprint Page(Clone)\nkey ctrl+z\nprint Page(Clone)\nkey ctrl+y\nprint Page(Clone)\n" +
                "type Gutter 40\ntype Gutter 30\nprint Page(Clone)\n");
            // One gutterWidth per print, in order: set to 30, undone to the starting 17, redone,
            // then unchanged by the split and its undo and redo.
            var gutters = Regex.Matches(output, @"\[PageRenderer\].*?gutterWidth=(\d+)").Select(m => m.Groups[1].Value);
            // The last value, typed back to the one shown before, is kept too.
            Assert.Equal(new[] { "30", "17", "30", "30", "30", "30", "30" }, gutters);
            // Gutter edits leave the single frame; the split makes two, ctrl+z removes one, ctrl+y
            // restores it.
            Assert.Equal(new[] { 1, 1, 1, 2, 1, 2, 2 }, Pages(output).Select(p => p.Length - 1));
        }

        [Fact]
        public void FrameSplitsStopAtTheMinimumSizeAndDepth()
        {
            // The first page gets six horizontal splits of one frame; the second gets three
            // vertical and horizontal pairs, then a seventh split.
            var output = HostRun.Run(HostRun.NewHome(), NewComic("WAFFLE") + "key leftarrow\nwait 0.5\n" +
                string.Concat(Enumerable.Repeat("click SPLIT_H\n", 6)) + "print AlertModal(Clone)\nclick OkButton\nwait 0.5\nkey esc\nwait 0.5\nprint Page(Clone)\n" +
                "click ADD_PAGE\nwait 0.5\nkey leftarrow\nwait 0.5\n" + string.Concat(Enumerable.Repeat("click SPLIT_V\nclick SPLIT_H\n", 3)) +
                "click SPLIT_V\nprint AlertModal(Clone)\nclick OkButton\nwait 0.5\nkey esc\nwait 0.5\nprint Page(Clone)\n");
            // One refused split per page, each raising its own alert.
            Assert.Equal(2, Regex.Matches(output, "too small|too deep", RegexOptions.IgnoreCase).Count);
            var pages = Pages(output);
            // Five of six splits went through on the first page; on the second, all six
            // alternating splits gave seven frames and the seventh split was refused.
            Assert.Equal(new[] { 6, 7 }, pages.Select(p => p.Length - 1));
            Layout(pages[0]);
            Layout(pages[1]);
        }

        [Fact]
        public void InfiniteStripDividerDragPushesTheFollowingFramesDownAndADeleteShiftsThemUp()
        {
            var pages = Pages(HostRun.Run(HostRun.NewHome(), NewComic("INFINITE_SCROLLER") + "click ADD_CASE\nclick ADD_CASE\nwait 0.5\nprint Page(Clone)\n" +
                "click LayoutMode\ndrag Handle(Clone) 0 0 0 -50\nclick ExitLayoutMode\nwait 0.5\nprint Page(Clone)\n" +
                "key leftarrow\nwait 0.5\nkey rightarrow\nwait 0.5\nkey delete\nkey esc\nwait 0.5\nprint Page(Clone)\n"));
            // Three frames after two ADD_CASE, unchanged by the divider drag, then two after the
            // delete.
            Assert.Equal(new[] { 3, 3, 2 }, pages.Select(p => p.Length - 1));
            Layout(pages[0]);
            Layout(pages[1]);
            Layout(pages[2]);
            Assert.Equal(pages[0][0][3] + 90, pages[1][0][3]);   // the strip grows by the drag (2 units a pixel, past the 10 px threshold)
            // Frames after the first keep their heights, so the drag's growth is not in them.
            Assert.Equal(pages[0].Skip(2).Select(f => f[3]), pages[1].Skip(2).Select(f => f[3]));
            // The middle frame deleted: the others keep their heights, the last moves up, the strip shortens.
            Assert.Equal(new[] { pages[1][1][3], pages[1][3][3] }, pages[2].Skip(1).Select(f => f[3]));
            Assert.Equal(pages[1][0][3] - 666, pages[2][0][3]);
        }

        [Fact]
        public void UndoStopsAtTheOpenedPageAndANewEditDropsTheRedo()
        {
            // ctrl+z right after opening has nothing to undo; then one split is undone and another
            // made, so the ctrl+y after it must find no redo left.
            var pages = Pages(HostRun.Run(HostRun.NewHome(), NewComic("WAFFLE") + "key ctrl+z\nwait 0.5\nprint Page(Clone)\n" +
                "key leftarrow\nwait 0.5\nclick SPLIT_H\nkey esc\nwait 0.5\nkey ctrl+z\nwait 0.5\n" +
                "key leftarrow\nwait 0.5\nclick SPLIT_V\nkey esc\nwait 0.5\nkey ctrl+y\nwait 0.5\nprint Page(Clone)\n"));
            Assert.Single(pages[0].Skip(1));
            // Two frames, not three: the undone SPLIT_H was not redone on top of SPLIT_V.
            Assert.Equal(2, pages[1].Length - 1);
            Assert.All(pages[1].Skip(1), f => Assert.True(f[2] > 600));   // stacked by the split, not side by side
        }
    }
}
