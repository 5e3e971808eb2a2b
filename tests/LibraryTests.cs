using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>J8 image library and J9 project images, through the host's scene 1.</summary>
    public class LibraryTests
    {
        const string Offline = "http://127.0.0.1:9/";
        static readonly string[] Core = { "Decors", "Personnages", "Bulles" };

        static string Global(string home, params string[] parts) => Path.Combine(new[] { home, "PELVOTIXProjects", "GlobalAssets" }.Concat(parts).ToArray());

        /// <summary>A corpus zip made for the run: loose images (one from a built-in corpus), no Cluster.xml.</summary>
        static string LooseZip(string home, string name, params string[] images)
        {
            var assets = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(assets.FullName, "Assets"))) assets = assets.Parent;
            var zip = Path.Combine(home, name + ".zip");
            using var source = ZipFile.OpenRead(Path.Combine(assets.FullName, "Assets", "StreamingAssets", "Personnages.zip"));
            using var target = ZipFile.Open(zip, ZipArchiveMode.Create);
            foreach (var image in images)
                using (Stream from = source.GetEntry("Highres/fille.png").Open(), to = target.CreateEntry(image).Open()) from.CopyTo(to);
            return zip;
        }

        /// <summary>The corpus names of the library, in their listed order.</summary>
        static string[] Listed(string output) => Regex.Matches(output, "Label rect.*\\n.*m_Text=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void FirstStartInstallsTheCorporaOnceAndAZipIsImportedListedAndFiltered()
        {
            var home = HostRun.NewHome();
            var zip = LooseZip(home, "Animaux", "chat.png", "chien.png");
            var first = HostRun.Run(home, $"wait 6\nclick AddImage\nclick Library\ndialog {zip}\nclick ImportCorpus\nwait 4\nprint Names\n"
                + "type FilterInput CHAT\nprint Clusters\nprint NoInternet\nquit\n", "--api", Offline);
            foreach (var name in Core)
            {
                var xml = File.ReadAllText(Global(home, name, "Cluster.xml"));
                Assert.Matches("<id>[0-9a-f-]{36}</id>", xml);
                Assert.DoesNotContain("<id>00000000-", xml);
                Assert.NotEmpty(Directory.GetFiles(Global(home, name, "Highres")));
                Assert.NotEmpty(Directory.GetFiles(Global(home, name, "Thumbnails")));
            }
            Assert.True(File.Exists(Global(home, "GlobalAssets.bin")));
            Assert.Equal(new[] { "Decors", "Personnages", "Bulles", "Animaux" }, Listed(first));
            Assert.True(File.Exists(Global(home, "Animaux", "Highres", "chat.png")));
            Assert.True(File.Exists(Global(home, "Animaux", "Thumbnails", "chien.png")));
            // The filter keeps the corpus holding a title that contains it (any case), and that image only.
            var clusters = first.Substring(first.IndexOf("> print Clusters"));
            Assert.Equal(3, Regex.Matches(clusters, @"  ClusterItem\(Clone\) \(inactive\)").Count);
            Assert.Single(Regex.Matches(clusters, @"      ClusterAssetItem\(Clone\) rect"));
            Assert.Matches("NoInternet rect=.*\\n.*No internet connection", first);

            var ids = File.ReadAllText(Global(home, "Decors", "Cluster.xml"));
            var second = HostRun.Run(home, "wait 6\nprint Names\nquit\n", "--api", Offline);
            Assert.DoesNotContain("nbr of assets", second);
            Assert.Equal(ids, File.ReadAllText(Global(home, "Decors", "Cluster.xml")));
            Assert.Equal(new[] { "Decors", "Personnages", "Bulles", "Animaux" }, Listed(second));

            // An older Version.xml (an upgrade) wipes the library: the built-in corpora are installed anew, imported ones go.
            var version = Path.Combine(home, "PELVOTIXProjects", "Version.xml");
            File.WriteAllText(version, File.ReadAllText(version).Replace("1.0.0", "0.9.0"));
            var third = HostRun.Run(home, "wait 6\nprint Names\nquit\n", "--api", Offline);
            Assert.Contains("Decors nbr of assets", third);
            Assert.NotEqual(ids, File.ReadAllText(Global(home, "Decors", "Cluster.xml")));
            Assert.Equal(Core, Listed(third));
        }

        [Fact]
        public void WithTheServerItsCorporaAreListedAfterTheLocalOnesAndOneIsDownloadedAndInstalled()
        {
            var home = HostRun.NewHome();
            using var server = HostRun.StartServer(out var url);
            try
            {
                var output = HostRun.Run(home, "wait 8\nprint Names\nclick AddImage\nclick Library\nclick Clusters/ClusterItem(Clone)/Download\nwait 5\nprint Names\nprint NoInternet\nquit\n", "--api", url);
                var after = output.Substring(output.IndexOf("> wait 5"));
                Assert.Equal(new[] { "Decors", "Personnages", "Bulles", "Ferme", "Jouets" }, Listed(output.Substring(0, output.Length - after.Length)));
                Assert.Equal(new[] { "Decors", "Personnages", "Bulles", "Ferme", "Jouets" }, Listed(after));
                // The "new" badge of an online corpus goes once it is downloaded.
                Assert.Matches("\"Ferme\".*\n.*\n *NewBadge rect", output);
                Assert.Matches("\"Ferme\".*\n.*\n *NewBadge \\(inactive\\)", after);
                Assert.Matches("\"Jouets\".*\n.*\n *NewBadge rect", after);
                Assert.Contains("NoInternet (inactive)", after);
                Assert.Matches("<id>[0-9a-f-]{36}</id>", File.ReadAllText(Global(home, "Ferme", "Cluster.xml")));
                Assert.True(File.Exists(Global(home, "Ferme", "Highres", "vache.png")));
                Assert.False(File.Exists(Global(home, "Ferme.zip")));
                Assert.False(Directory.Exists(Global(home, "Jouets")));
            }
            finally { server.Kill(true); }
        }
    }
}
