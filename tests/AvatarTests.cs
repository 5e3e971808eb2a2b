/*
 * Drives the host through scripted command text passed to HostRun.Run (wait, type, click, key),
 * then checks the files it writes under a fresh home folder. Every HostRun.Run call in one test
 * reuses the same home, so users, projects and versions saved by one run are found by the next.
 * The User and NewAvatar templates are filled with string.Format. Project locates an avatar
 * project folder by the name in its avatarProject.xml, and Colour pulls the head's first colour
 * out of that XML for comparison.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StbImageSharp;
using Xunit;

namespace Tests
{
    /// <summary>Avatars, through the host's scene 1 (the avatar modal, the avatar characters panel).</summary>
    public class AvatarTests
    {
        /// <summary>
        /// The {0} slot sits before CreateButton, so extra steps run while the user is being
        /// created. The first test creates an avatar there, and the second passes an empty string.
        /// Either way the script ends on the projects tab filtered to avatars.
        /// </summary>
        const string User = "wait 6\ntype UserCreator/InputName Ann\nclick UserCreator/CGU\n{0}click UserCreator/CreateButton\nwait 1\nclick ProjectsTab\nclick ProjectTypeFilter/Avatar\n";
        /// <summary>
        /// {0} is the avatar's name, and {1} holds steps run after the head asset is picked but
        /// before saving, for example a colour click; an empty {1} saves the asset's own colours.
        /// </summary>
        const string NewAvatar = "type AvatarNameField {0}\nclick CreateAvatarButton\nwait 2\nclick HeadMenu/Assets/Asset2\n{1}click SaveAvatar\nwait 3\n";

        /// <summary>
        /// Single throws unless exactly one project's XML contains that name tag. Matching on
        /// "&lt;name&gt;" plus the closing "&lt;" keeps one name from matching a longer one.
        /// </summary>
        static string Project(string home, string name) =>
            Directory.GetDirectories(Path.Combine(home, "PELVOTIXProjects", "Users", "Ann", "Projects"))
                .Single(d => File.Exists(Path.Combine(d, "avatarProject.xml")) && File.ReadAllText(Path.Combine(d, "avatarProject.xml")).Contains("<name>" + name + "<"));

        /// <summary>The red and green of the head part's first colour.</summary>
        static string Colour(string xml) => Regex.Match(xml, "<BodyPart>Head<.*?<colorsShape>\\s*<Color>\\s*<r>([^<]*)</r>\\s*<g>([^<]*)</g>", RegexOptions.Singleline).Result("$1 $2");

        [Fact]
        public void AvatarsAreCreatedEditedPosedAndUsed()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, string.Format(User, "click UserCreator/AvatarButton\nwait 2\nclick SaveAvatar\nwait 3\n")
                + string.Format(NewAvatar, "Bob", "click HeadMenu/Colors/Colors1/Blue\n"));
            Assert.Contains("<avatarData>", File.ReadAllText(Path.Combine(home, "PELVOTIXProjects", "Users", "Ann", "Ann.xml")));
            Assert.True(File.Exists(Path.Combine(home, "PELVOTIXProjects", "AvatarAssets", "Head", "Highres", "Head_long.svg")));
            var project = Project(home, "Bob");
            var xml = Path.Combine(project, "avatarProject.xml");
            Assert.DoesNotContain("error:", output);
            // Newlines are stripped so that the pattern's ".*", which has no Singleline option,
            // can run from the head part to its first anatomy element.
            Assert.Matches("<BodyPart>Head<.*<itemAnatomyData>\\s*<AnatomyElementData>\\s*<indexClusterSVG>2<", File.ReadAllText(xml).Replace("\n", ""));
            // The blue choice stores r 0.1882353 and g 0.3137255, which are 48/255 and 80/255.
            Assert.Equal("0.1882353 0.3137255", Colour(File.ReadAllText(xml)));
            Assert.True(File.Exists(Path.Combine(project, "Exports", Path.GetFileName(project) + ".png")));
            // A new avatar's versions: its head and its three body poses.
            Assert.Equal(4, Directory.GetDirectories(Path.Combine(project, "Version")).Length);

            // Edited from the project list's avatar tab, a chest pose added, a pose deleted, a pose sent to a comic's images.
            output = HostRun.Run(home, "click UserItem(Clone)[Ann]\nwait 1\nclick ProjectsTab\nclick ProjectTypeFilter/Avatar\nclick AvatarItem(Clone)[Bob]/EditAvatar\nwait 2\n"
                + "click HeadMenu/Colors/Colors1/Green\nclick SaveAvatar\nwait 3\nclick ShowAvatarCharacters\nclick AvatarCharacter(Clone)[Bob]/AddPose\nwait 2\n"
                + "click ChestMenu/Assets/Asset2\nclick SaveAvatar\nwait 3\n");
            Assert.DoesNotContain("error:", output);
            // Editing must update the same project folder rather than create a second project with
            // that name.
            Assert.Equal(project, Project(home, "Bob"));
            // Red is unchanged at 48/255, and green becomes 160/255 (0.627451).
            Assert.Equal("0.1882353 0.627451", Colour(File.ReadAllText(xml)));
            var versions = Directory.GetDirectories(Path.Combine(project, "Version"));
            // The negative lookahead requires that the chest's cluster-2 entry is the last
            // indexClusterSVG in the file. Exactly one version folder, the added chest pose, must
            // match this.
            Assert.Single(versions, v => Regex.IsMatch(File.ReadAllText(Path.Combine(v, "avatarProject.xml")), "<BodyPart>Chest<.*<indexClusterSVG>2<(?!.*<indexClusterSVG>)", RegexOptions.Singleline));

            // One pose is selected and deleted, with enter confirming. A comic project is then
            // made from the MEME choice, and a pose is sent to it.
            output = HostRun.Run(home, "click UserItem(Clone)[Ann]\nwait 1\nclick ShowAvatarCharacters\nclick AvatarPose(Clone)\nclick DeleteAvatarPoses\nkey enter\n"
                + "click ProjectsTab\nclick NewProjectButton\ntype ProjectNameInput Comic\nclick CreateProjectButton\nwait 1\nclick DiscoverButton\nwait 1\nclick MEME\nwait 1\nclick ChooseButton\nwait 2\n"
                + "click ShowAvatarCharacters\nclick AvatarPose(Clone)\nclick UseAvatarPoses\nwait 2\n");
            Assert.DoesNotContain("error:", output);
            // The versions were listed before this run, so exactly 4 of them still existing means
            // the delete removed one folder.
            Assert.Equal(4, versions.Count(Directory.Exists));
            // The comic is the only other project beside the avatar's project. Its LocalAssets
            // must hold exactly one png, the pose that was sent.
            Assert.Single(Directory.GetFiles(Path.Combine(Directory.GetDirectories(Path.GetDirectoryName(project)).Single(d => d != project), "LocalAssets"), "*.png"));
        }

        [Fact]
        public void APartTakenAgainWithoutColoursShowsItsOwnColours()
        {
            var home = HostRun.NewHome();
            // The user is created without an avatar. Then the first avatar's head is coloured
            // blue, and the second takes the same head asset with no colour step.
            HostRun.Run(home, string.Format(User, "") + string.Format(NewAvatar, "Bob", "click HeadMenu/Colors/Colors1/Blue\n") + string.Format(NewAvatar, "Carl", ""));
            // The first file in the second avatar's Exports folder is decoded as RGBA bytes.
            var png = ImageResult.FromMemory(File.ReadAllBytes(Directory.GetFiles(Path.Combine(Project(home, "Carl"), "Exports"))[0]), ColorComponents.RedGreenBlueAlpha);
            // A pixel of the long hair's left side: the asset's own #E0B040, not Bob's blue.
            var i = (339 * png.Width + 64) * 4;
            // The offset is (339 * width + 64) * 4, so these four bytes are R, G, B and A at row
            // 339, column 64.
            Assert.Equal(new byte[] { 0xE0, 0xB0, 0x40, 255 }, png.Data.Skip(i).Take(4).ToArray());
        }
    }
}
