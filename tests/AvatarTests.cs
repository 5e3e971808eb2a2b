using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StbImageSharp;
using Xunit;

namespace Tests
{
    /// <summary>J17: avatars, through the host's scene 1 (the avatar modal, the avatar characters panel).</summary>
    public class AvatarTests
    {
        const string User = "call UserManager UserManager.SwitchUserByName Ann\n";
        const string NewAvatar = "type AvatarNameField {0}\nclick CreateAvatarButton\nwait 2\nclick HeadMenu/Assets/Asset2\n{1}click SaveAvatar\nwait 3\n";

        static string Home()
        {
            var home = HostRun.NewHome();
            var user = Directory.CreateDirectory(Path.Combine(home, "PELVOTIXProjects", "Users", "Ann")).FullName;
            File.WriteAllText(Path.Combine(user, "Ann.xml"), "<User><name>Ann</name></User>");
            return home;
        }

        static string Projects(string home) => Path.Combine(home, "PELVOTIXProjects", "Users", "Ann", "Projects");

        static string Project(string home, string name) =>
            Directory.GetDirectories(Projects(home)).Single(d => File.ReadAllText(Path.Combine(d, "avatarProject.xml")).Contains("<name>" + name + "<"));

        [Fact]
        public void AnAvatarIsCreatedGivenAPoseAndThePoseDeleted()
        {
            var home = Home();
            HostRun.Run(home, User + string.Format(NewAvatar, "Bob", "click HeadMenu/Colors/Colors1/Blue\n")
                + "click ShowAvatarCharacters\nclick AvatarCharacter(Clone)/AddPose\nwait 2\nclick ChestMenu/Assets/Asset2\nclick SaveAvatar\nwait 3\n");
            Assert.True(File.Exists(Path.Combine(home, "PELVOTIXProjects", "AvatarAssets", "Head", "Highres", "Head_long.svg")));
            var project = Project(home, "Bob");
            var id = Path.GetFileName(project);
            var xml = File.ReadAllText(Path.Combine(project, "avatarProject.xml"));
            Assert.Matches("<BodyPart>Head</BodyPart>.*<indexClusterSVG>2</indexClusterSVG>\\s*<colorsShape>\\s*<Color>\\s*<r>0.1882353</r>\\s*<g>0.3137255</g>\\s*<b>0.7529412</b>",
                xml.Replace("\n", " "));
            Assert.True(File.Exists(Path.Combine(project, "Exports", id + ".png")));
            // The head and the three body poses of a new avatar, then the chest pose added.
            var versions = Directory.GetDirectories(Path.Combine(project, "Version"));
            Assert.Equal(5, versions.Length);
            var added = versions.Single(v => Regex.IsMatch(File.ReadAllText(Path.Combine(v, "avatarProject.xml")), "<BodyPart>Chest<.*<indexClusterSVG>2<(?!.*<indexClusterSVG>)", RegexOptions.Singleline));
            Assert.True(File.Exists(Path.Combine(added, "Exports", Path.GetFileName(added) + ".png")));

            HostRun.Run(home, User + "click ShowAvatarCharacters\nclick AvatarPose(Clone)\nclick DeleteAvatarPoses\nkey enter\n");
            Assert.Equal(4, Directory.GetDirectories(Path.Combine(project, "Version")).Length);
        }

        [Fact]
        public void APartTakenAgainWithoutColoursShowsItsOwnColours()
        {
            var home = Home();
            HostRun.Run(home, User + string.Format(NewAvatar, "Bob", "click HeadMenu/Colors/Colors1/Blue\n") + string.Format(NewAvatar, "Carl", ""));
            var png = ImageResult.FromMemory(File.ReadAllBytes(Directory.GetFiles(Path.Combine(Project(home, "Carl"), "Exports"))[0]), ColorComponents.RedGreenBlueAlpha);
            // A pixel of the long hair's left side: the asset's own #E0B040, not Bob's blue.
            var i = (339 * png.Width + 64) * 4;
            Assert.Equal(new byte[] { 0xE0, 0xB0, 0x40, 255 }, png.Data.Skip(i).Take(4).ToArray());
        }
    }
}
