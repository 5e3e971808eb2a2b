using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharp.Pdf.IO;
using StbImageSharp;
using Xunit;

namespace Tests
{
    /// <summary>Comic export through the export dialog.</summary>
    public class ExportTests
    {
        // A user and a long comic project (BD strip, portrait: pages of 266x800) whose first page comes from the script.
        const string NewProject = "type UserCreator/InputName Alice\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 0.5\nclick NewProjectButton\n" +
            "type ProjectNameInput {0}\nclick CreateProjectButton\nwait 0.5\nclick LongButton\nwait 1\nclick {1}\nwait 0.5\nclick ChooseButton\nwait 0.5\n" +
            "click Footer/Next/Button\nclick Footer/Next/Button\nclick PageGenerator\nwait 2\nclick CloseEmptyState\n";

        static string Export(string format, string answer, float wait) =>
            $"click EXPORT\nclick Format{format}\nclick ChooseEffect\ndialog {answer}\nclick ConfirmExport\nwait {wait}\n";

        static ImageResult Png(string path) => ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlue);

        [Fact]
        public void TwoPageProjectExportsPagePngFolderPdfVideoAndAFrameImportedAsProjectImage()
        {
            var home = HostRun.NewHome();
            var dir = Path.Combine(home, "out");
            Directory.CreateDirectory(Path.Combine(dir, "pages"));
            var output = HostRun.Run(home, (string.Format(NewProject, "Story", "BD_STRIP") + "click ADD_PAGE\nwait 2\nclick PREVIOUS_PAGE\nwait 1\n" +
                Export("PNG", "OUT/page1.png", 1) +
                "click EXPORT\nclick FormatMP4\nclick ChooseEffect\nclick EffectSEPIA\ndrag Saturation -150 0 150 0\ndialog OUT/page1.mp4\nclick ConfirmExport\nwait 8\n" +
                // The frame (selected with the arrow key): the dialog then offers "import afterwards".
                "key rightarrow\nwait 1\nclick EXPORT\nclick ImportAfterward\nclick FormatPNG\nclick ChooseEffect\ndialog OUT/frame.png\nclick ConfirmExport\nwait 1\nprint LocalAssets\n" +
                "click HOME_PAGE\nwait 1\n" + Export("PNG", "OUT/pages", 2) + Export("PDF", "OUT/comic.pdf", 3) +
                Export("PELVOTIX", "OUT/story.pelvotix", 2) + "quit\n").Replace("OUT", dir));

            // Page 1 at HIGH quality (4 pixels per page unit), the watermark (64x16) stamped in its bottom right corner.
            var page = Png(Path.Combine(dir, "page1.png"));
            Assert.Equal((1064, 3200), (page.Width, page.Height));
            int Pixel(int x, int y) => page.Data[(y * page.Width + x) * 3];
            Assert.Equal(255, Pixel(page.Width - 1, page.Height - 1));
            Assert.Equal(255, Pixel(page.Width - 64, page.Height - 16));
            Assert.Equal(Pixel(0, 0), Pixel(page.Width - 65, page.Height - 1));
            Assert.Equal(Pixel(0, 0), Pixel(page.Width - 1, page.Height - 17));

            Assert.Equal(new[] { "Story_1.png", "Story_2.png" }, Directory.GetFiles(Path.Combine(dir, "pages")).Select(Path.GetFileName).OrderBy(n => n));
            using (var pdf = PdfReader.Open(Path.Combine(dir, "comic.pdf"), PdfDocumentOpenMode.Import))
                Assert.Equal(2, pdf.PageCount);
            using (var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(dir, "story.pelvotix")))
                Assert.Contains(zip.Entries, e => e.Name == "project.xml");
            var probe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries stream=codec_name,width -of csv=p=0 " + Path.Combine(dir, "page1.mp4")) { RedirectStandardOutput = true });
            Assert.Equal("h264,1920", probe.StandardOutput.ReadToEnd().Trim());

            // The frame, its file, and the same image in the list of the project's images.
            Assert.True(File.Exists(Path.Combine(dir, "frame.png")));
            Assert.Contains("spriteToDisplay=Sprite(Story_1_1.png)", output.Split("> print LocalAssets")[1].Split("\n> ")[0]);
        }

        [Fact]
        public void QualitiesScaleThePageAndATallPageIsCutInStripsWithValidFileNames()
        {
            var home = HostRun.NewHome();
            var dir = Path.Combine(home, "out");
            Directory.CreateDirectory(Path.Combine(dir, "pages"));
            // A vertical strip of 650x666 frames, grown to four frames (650x2664); the page's own export is MEDIUM.
            HostRun.Run(home, (string.Format(NewProject, "Lune: episode 1.", "INFINITE_SCROLLER") + "click ADD_CASE\nclick ADD_CASE\nclick ADD_CASE\nwait 1\n" +
                "call PageEditor PageEditor.Export\nwait 2\n" + Export("PNG", "OUT/pages", 3) + Export("PDF", "OUT/tall.pdf", 4) + "wait 3\nquit\n").Replace("OUT", dir));

            var exports = Directory.GetDirectories(Path.Combine(home, "PELVOTIXProjects", "Users", "Alice", "Projects")).Single() + "/Exports";
            // THUMBNAIL (a quarter), written when the page was generated with its first frame (650x666).
            var thumbnail = Png(Directory.GetFiles(exports + "/Thumbnails").Single());
            Assert.Equal((162, 166), (thumbnail.Width, thumbnail.Height));
            var medium = Png(Directory.GetFiles(exports + "/Pages").Single());
            Assert.Equal((1300, 5328), (medium.Width, medium.Height));
            // HIGH gives 2600x10656: strips of at most 8000 pixels, numbered from 1, the name's trailing dot replaced.
            var strips = Directory.GetFiles(Path.Combine(dir, "pages")).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "Lune: episode 1__1-1.png", "Lune: episode 1__1-2.png" }, strips.Select(Path.GetFileName));
            Assert.Equal(new[] { (2600, 8000), (2600, 2656) }, strips.Select(Png).Select(p => (p.Width, p.Height)));
            using var pdf = PdfReader.Open(Path.Combine(dir, "tall.pdf"), PdfDocumentOpenMode.Import);
            Assert.Equal(new[] { (2600.0, 8000.0), (2600.0, 2656.0) }, pdf.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => (p.Width.Point, p.Height.Point)));
        }
    }
}
