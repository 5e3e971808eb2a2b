/*
 * Runs catalogue searches and imports through the host, pointed at a local server that HostRun
 * starts. Run first creates a user and a project from the UsersTests templates and then appends
 * the test's commands. Prints cuts the output at each "> print " echo, so the tests can check what
 * each print command showed, and Shown counts the result items in one of those blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The catalogue search and import, through the host's scenes and the local server.</summary>
    public class CatalogueTests
    {
        const string Open = "click CatalogueButton\n";
        static string Search(string term) => "type GallicaSearch " + term + "\nclick SearchButton\nwait 5\nprint GallicaImport\n";

        /// <summary>Runs the commands in a new project of a new user, with the local server as the catalogue.</summary>
        static string Run(string home, string commands)
        {
            // The server lives only for this one host run. The finally block kills it, with its
            // process tree, even when the run throws.
            using var server = HostRun.StartServer(out string url);
            // "--catalogue" with the server's url sends the host's searches to the local server.
            try { return HostRun.Run(home, string.Format(UsersTests.User, "ClasseA") + string.Format(UsersTests.Project, "MyComic", "Short") + commands, "--catalogue", url); }
            finally { server.Kill(true); }
        }

        /// <summary>The printed blocks: [n] is what the n-th print showed.</summary>
        static string[] Prints(string output) => output.Split("> print ").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
        /// <summary>
        /// Each shown result item prints one "GallicaItem(Clone) rect" line, so the count equals
        /// the number of results on screen.
        /// </summary>
        static int Shown(string print) => Regex.Matches(print, @"GallicaItem\(Clone\) rect").Count;

        [Fact]
        public void SearchPagesImportsTwoImagesAndListsTheirCredits()
        {
            var home = HostRun.NewHome();
            var output = Run(home, Open + Search("chat") + "click GallicaLink/Button\nclick NextButton\nwait 5\nprint Results\nclick 50 1030\nclick 150 1030\nclick ImportButton\nwait 5\n"
                + "click CreditsButton\nwait 1\nprint Credits\nclick GallicaNoticeItem(Clone)/Link\nclick HomeButton/Button\nwait 1\n");
            // p[0] is the first search page, p[1] is the page after NextButton, and p[2] is the
            // credits list.
            var p = Prints(output);
            Assert.Equal(10, Shown(p[0]));
            Assert.Contains("maxPage=2", p[0]);
            // 10 results on the first page and 2 on the second, with maxPage=2, is the paging for
            // this search.
            Assert.Equal(2, Shown(p[1]));
            Assert.Contains("m_Text=\"Jeune fille au chat\"", p[2]);
            Assert.Contains("m_Text=\"Renoir, Auguste (1841-1919)\"", p[2]);
            Assert.Contains("m_Text=\"Chien et chat\"", p[2]);
            // The two link clicks must each reach OpenURL: one to the local server and one to
            // gallica.bnf.fr.
            Assert.Contains("OpenURL: http://127.0.0.1:", output);
            Assert.Contains("OpenURL: https://gallica.bnf.fr", output);
            // Single requires that the setup made exactly one project.
            var local = Directory.GetDirectories(Path.Combine(home, "PELVOTIXProjects", "Users", "ClasseA", "Projects")).Single() + "/LocalAssets";
            // The two imported images are saved under their record identifiers, sorted here so the
            // order is fixed.
            Assert.Equal(new[] { "btv1b90000011x.png", "btv1b90000012x.png" }, Directory.GetFiles(local, "*.png").Select(Path.GetFileName).OrderBy(f => f));
            var saved = File.ReadAllText(Path.Combine(local, "LocalAssets.bin"));
            Assert.Contains("Chien et chat", saved);
            Assert.Contains("Grandville, J.-J. (1803-1847)", saved);
            Assert.Contains("ark:/12148/btv1b90000011x/f1", saved);
        }

        /// <summary>No record: the search ends on an empty display with no page; a search after it still pages.</summary>
        [Fact]
        public void SearchWithoutResultEndsAndTheNextSearchStillWorks()
        {
            var output = Run(HostRun.NewHome(), Open + Search("zzzz") + Search("chat"));
            var p = Prints(output);
            // Only output after the empty search's typing is checked, so earlier setup messages
            // cannot fail it.
            Assert.DoesNotContain("Exception", output.Split("> type GallicaSearch zzzz")[1]);
            Assert.Equal(0, Shown(p[0]));
            Assert.Contains("maxPage=0", p[0]);
            // With no result, the filled image's amount is 0 and the Display group stays at alpha
            // 1.
            Assert.Contains("m_Type=Filled m_FillAmount=0 ", p[0]);
            Assert.Matches(@"Display rect=\S+\n\s+\[CanvasGroup\] alpha=1", p[0]);
            // The second search runs after the empty one and must still page normally: 10 items
            // and maxPage=2.
            Assert.Equal(10, Shown(p[1]));
            Assert.Contains("maxPage=2", p[1]);
        }
    }
}
