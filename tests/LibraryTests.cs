using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using PELVOTIX.Serialization;
using Xunit;

namespace Tests
{
    /// <summary>The image library and project images, through the host's scene 1.</summary>
    public class LibraryTests
    {
        const string Offline = "http://127.0.0.1:9/";
        static readonly string[] Core = { "Decors", "Personnages", "Bulles" };

        static string Global(string home, params string[] parts) => Path.Combine(new[] { home, "PELVOTIXProjects", "GlobalAssets" }.Concat(parts).ToArray());

        /// <summary>A file of a built-in corpus zip, e.g. ("Decors", "Highres/ciel.png").</summary>
        static Stream CoreFile(string corpus, string entry)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "Assets"))) dir = dir.Parent;
            var bytes = new MemoryStream();
            using (var zip = ZipFile.OpenRead(Path.Combine(dir.FullName, "Assets", "StreamingAssets", corpus + ".zip")))
                zip.GetEntry(entry).Open().CopyTo(bytes);
            bytes.Position = 0;
            return bytes;
        }

        /// <summary>A corpus zip made for the run: loose images (a built-in corpus's), no Cluster.xml.</summary>
        static string LooseZip(string home, string name, params string[] images)
        {
            var zip = Path.Combine(home, name + ".zip");
            using var target = ZipFile.Open(zip, ZipArchiveMode.Create);
            foreach (var image in images)
                using (Stream from = CoreFile("Personnages", "Highres/fille.png"), to = target.CreateEntry(image).Open()) from.CopyTo(to);
            return zip;
        }

        /// <summary>A user, a comic project open in the page editor ({0}: a short one, or a long one with pages generated from its
        /// script), its image list and the new-image modal.</summary>
        const string Open = "type UserCreator/InputName ClasseA\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 1\nclick NewProjectButton\n"
            + "type ProjectNameInput BD1\nclick CreateProjectButton\nwait 1\n{0}wait 1\nclick LibraryTab\nclick AddImage\n";
        static readonly string OpenLibrary = string.Format(Open, "click DiscoverButton\nwait 1\n" + string.Format(UsersTests.Format, "MEME"));
        static readonly string OpenWithPages = string.Format(Open, "click LongButton\nwait 1\n" + string.Format(UsersTests.Format, "WAFFLE")
            + "click Footer/Next/Button\nclick Footer/Next/Button\nclick PageGenerator\nwait 2\nclick CloseEmptyState\n");

        /// <summary>The corpus names of the library, in their listed order.</summary>
        static string[] Listed(string output) => Regex.Matches(output, "Label rect.*\\n.*m_Text=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void FirstStartInstallsTheCorporaOnceAndAZipIsImportedListedAndFiltered()
        {
            var home = HostRun.NewHome();
            var zip = LooseZip(home, "Animaux", "chat.png", "chien.png");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Update))
            using (var photo = archive.CreateEntry("grand.png").Open())
                photo.Write(UnityEngine.ImageConversion.EncodeToPNG(new UnityEngine.Texture2D(3000, 2000)));
            var first = HostRun.Run(home, $"wait 6\n{OpenLibrary}click Library\ndialog {zip}\nclick ImportCorpus\nwait 4\nprint Names\n"
                + "type FilterInput CHAT\nprint Clusters\ntype FilterInput decors\nprint Clusters\nprint NoInternet\nquit\n", "--api", Offline);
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
            // An image over maxAssetSize (4,194,304 pixels) is scaled to about that many, its sides in ratio.
            var png = File.ReadAllBytes(Global(home, "Animaux", "Highres", "grand.png"));
            Assert.Equal((2508, 1672), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
            // The filter keeps the corpus holding a title that contains it (any case), and that image only;
            // a corpus name (any case) keeps the whole corpus.
            var clusters = first.Split("> print Clusters");
            foreach (var (shown, images) in new[] { (clusters[1], 1), (clusters[2], 3) })
            {
                Assert.Equal(3, Regex.Matches(shown, @"  ClusterItem\(Clone\) \(inactive\)").Count);
                Assert.Equal(images, Regex.Matches(shown, @"      ClusterAssetItem\(Clone\) rect").Count);
            }
            Assert.Contains("m_Text=\"Decors\"", clusters[2].Substring(clusters[2].IndexOf("  ClusterItem(Clone) rect")));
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
                var output = HostRun.Run(home, "wait 8\nprint Names\n" + OpenLibrary + "click Library\nclick ClusterItem(Clone)[Ferme]/Download\nwait 5\nprint Names\nprint NoInternet\nquit\n", "--api", url);
                var after = output.Substring(output.IndexOf("> wait 5"));
                // On a failure the message is the program's output up to there (the corpus list request's log).
                Assert.True(new[] { "Decors", "Personnages", "Bulles", "Ferme", "Jouets" }.SequenceEqual(Listed(output.Substring(0, output.Length - after.Length))), output);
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

        [Fact]
        public void ProjectImagesFromDiskLibraryAndANewBlankImageAreAddedDeletedAndListedAgainAfterReopening()
        {
            var home = HostRun.NewHome();
            foreach (var name in new[] { "ciel.png", "foret.jpg" })
                using (Stream from = CoreFile("Decors", "Highres/" + name), to = File.Create(Path.Combine(home, name))) from.CopyTo(to);
            var photos = LooseZip(home, "Photos", "Highres/photo.jpg");
            var output = HostRun.Run(home, $"wait 6\n{OpenWithPages}dialog {home}/ciel.png|{home}/foret.jpg\nclick ImportImages\nwait 2\n"
                + $"click AddImage\nclick Library\ndialog {photos}\nclick ImportCorpus\nwait 4\ntype FilterInput plaine\nclick Images/ClusterAssetItem(Clone)\ntype FilterInput bulle\n"
                + "click Images/ClusterAssetItem(Clone)\ntype FilterInput\nclick UseSelection\nwait 4\nclick LocalAssets/AssetSourceItem(Clone)#3\nprint SelectedTitle\n"
                + "click AddImage\nclick Draw\ntype DimensionSelector(Clone)/Width 64\ntype DimensionSelector(Clone)/Height 48\nclick DimensionSelector(Clone)/Confirm\nwait 1\n"
                + "click LocalAssets/AssetSourceItem(Clone)/Delete\nwait 1\nclick SAVE\nclick HomeButton/Button\nwait 1\n"
                + "click ProjectItem(Clone)[BD1]/OpenButton\nwait 3\nprint LocalAssets\nquit\n", "--api", Offline);
            var local = Directory.GetDirectories(Path.Combine(home, "PELVOTIXProjects", "Users", "ClasseA", "Projects")).Single();
            local = Path.Combine(local, "LocalAssets");
            Assert.True(File.Exists(Path.Combine(local, "LocalAssets.bin")));
            // A library image clicked in the list is shown selected with its title and author.
            Assert.Contains("m_Text=\"Plaine - PELVOTIX\"", output.Split("> print SelectedTitle")[1].Split("> click")[0]);
            // A corpus JPEG already in Highres becomes a PNG, listed with a thumbnail that is on disk.
            SerialisationManager.LoadBinary(Global(home, "GlobalAssets.bin"), out Dictionary<Guid, AssetSourceData> library);
            var photo = library.Values.Single(a => a.sourceAdress.Contains("photo"));
            Assert.Equal(Path.Combine("Photos", "Highres", "photo.png"), photo.sourceAdress);
            Assert.True(File.Exists(Global(home, photo.thumbnailAdress)));
            var files = Directory.GetFiles(local, "*.png").Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(4, files.Length);
            var listed = Regex.Matches(output, @"AssetSourceItem\(Clone\) rect.*\n.*\n.*spriteToDisplay=Sprite\(([^)]*)\)");
            Assert.Equal(files, listed.Select(m => m.Groups[1].Value).OrderBy(f => f));
            // Each file is a PNG; the library image over the size limit (2400x1800 pixels) comes down to about 4 Mpixels, its ratio kept.
            var sizes = files.Select(f => File.ReadAllBytes(Path.Combine(local, f))).Select(b => (w: b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], h: b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23], png: b[1] == 'P')).ToList();
            Assert.All(sizes, s => Assert.True(s.png));
            Assert.Contains((64, 48, true), sizes);
            var big = sizes.OrderBy(s => s.w * s.h).Last();
            Assert.InRange(big.w * big.h, 4_150_000, 4_200_000);
            Assert.Equal(4.0 / 3, (double)big.w / big.h, 2);
        }
    }
}
