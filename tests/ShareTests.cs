/*
 * Checks that projects move between users, both through exported files and through share codes
 * from the local server. The Histoire script builds and saves one user's long comic, and the
 * Export, Import and Download templates are filled with string.Format and chained after it. The
 * tests then inspect the project folders and character files that each user gets on disk, along
 * with the printed project grid.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Project files and online share, through the host's scenes and the local server.</summary>
    public class ShareTests
    {
        /// <summary>ClasseA's long comic project Histoire: a character, a described frame, the generated page, saved; then the project list.</summary>
        const string Histoire = "type UserCreator/InputName ClasseA\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 1\nclick NewProjectButton\ntype ProjectNameInput Histoire\n"
            + "click CreateProjectButton\nwait 0.5\nclick LongButton\nwait 1\nclick WAFFLE\nwait 0.5\nclick ChooseButton\nwait 0.5\nclick AddCharacter\nclick NewCharacter\nwait 1\n"
            + "type CharacterEditor/nameField Alice\nclick Footer/Next/Button\nwait 1\ntype ScriptCases/ScriptingCase(Clone)#1/description A dark forest\nclick Footer/Next/Button\nwait 1\n"
            + "click PageGenerator\nwait 2\nclick CloseEmptyState\nkey ctrl+s\nwait 1\nclick HomeButton/Button\nwait 1\n";
        /// <summary>
        /// Reuses UsersTests.User, so its {0} is the new user's name.
        /// </summary>
        const string NewUser = "click UserDropdown/Button\nclick ChangeProfileButton\nwait 1\nclick NewUserButton\n" + UsersTests.User;
        const string Avatar = "click ProjectTypeFilter/Avatar\ntype AvatarNameField Bob\nclick CreateAvatarButton\nwait 2\nclick HeadMenu/Assets/Asset2\nclick SaveAvatar\nwait 3\n";
        /// <summary>
        /// {0} is the export button to click and {1} is the answer in the question modal. Button2
        /// writes a file to the path given by the dialog line before it, and Button1 shares online
        /// and shows a code.
        /// </summary>
        const string Export = "click {0}\nclick QuestionModal(Clone)/{1}\nwait 4\n";
        const string Import = "click ImportProject\n";
        /// <summary>
        /// Button1 of the import question chooses download by code, and {0} is the code typed.
        /// </summary>
        const string Download = Import + "click QuestionModal(Clone)/Button1\ntype ImportProjectModal(Clone)/Code {0}\nclick ImportProjectModal(Clone)/Download\nwait 4\n";

        static string Projects(string home, string user) => Path.Combine(home, "PELVOTIXProjects", "Users", user, "Projects");

        [Fact]
        public void ExportedFileIsImportedByAnotherUserAndAgainUnderANewId()
        {
            var home = HostRun.NewHome();
            var file = Path.Combine(home, "histoire.pelvotix");
            var backup = Path.Combine(home, "backup.pelvotix");
            // The same file is imported twice, and the second copy must end up under a new project
            // id.
            var open = $"{Import}dialog {file}\nclick QuestionModal(Clone)/Button2\nwait 1\n";
            var bob = $"dialog {Path.Combine(home, "bob.pelvotix")}\n" + string.Format(Export, "AvatarItem(Clone)[Bob]/ExportAvatar", "Button2");
            // Histoire is exported to a file and the avatar is exported twice to one path. Then
            // ClasseB imports the file twice, opens a copy and saves a backup.
            var output = HostRun.Run(home, Histoire + $"dialog {file}\n" + string.Format(Export, "ProjectItem(Clone)[Histoire]/ExportButton", "Button2")
                + Avatar + bob + bob + "click ProjectTypeFilter/History\n" + string.Format(NewUser, "ClasseB")
                + open + open + "print Grid\nclick ProjectItem(Clone)[Histoire]/OpenButton\nwait 2\nprint PageProjectViewItem(Clone)\n" + $"dialog {backup}\nclick BACKUP\nwait 2\n");
            Assert.True(File.Exists(backup));
            // The avatar's second export replaces the first file: both archives left the export folder.
            Assert.True(File.Exists(Path.Combine(home, "bob.pelvotix")));
            Assert.Empty(Directory.GetFiles(Path.Combine(home, "PELVOTIXProjects", "Users", "ClasseA", "Export"), "*.pelvotix"));
            var a = Path.GetFileName(Directory.GetDirectories(Projects(home, "ClasseA")).Single(d => File.Exists(Path.Combine(d, "project.xml"))));
            // Ordering by d != a puts the folder named like ClasseA's project first, because false
            // sorts before true. So b[0] is the import that kept the id and b[1] is the re-import.
            var b = Directory.GetDirectories(Projects(home, "ClasseB")).Select(Path.GetFileName).OrderBy(d => d != a).ToList();
            Assert.Equal(2, b.Count);
            Assert.Equal(a, b[0]);
            // The re-import's folder name is the same as the new id written in its project.xml.
            Assert.Contains("<id>" + b[1] + "</id>", File.ReadAllText(Path.Combine(Projects(home, "ClasseB"), b[1], "project.xml")));
            Assert.Contains("A dark forest", File.ReadAllText(Path.Combine(Projects(home, "ClasseB"), b[0], "Script.xml")));
            Assert.Single(Directory.GetFiles(Path.Combine(Projects(home, "ClasseB"), b[1], "Pages"), "*.pelvotix"));
            // The character travels in the file and is moved to ClasseB's characters; the second import keeps the first as a backup.
            var c = Path.GetFileName(Directory.GetFiles(Path.Combine(home, "PELVOTIXProjects", "Users", "ClasseA", "Characters")).Single());
            // Ordinal order puts the plain file name before the one that carries the " odlVersion"
            // suffix.
            Assert.Equal(new[] { c, c + " odlVersion" }, Directory.GetFiles(Path.Combine(home, "PELVOTIXProjects", "Users", "ClasseB", "Characters")).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));
            Assert.Equal(2, Regex.Matches(output.Split("> print Grid")[1], "m_text=\"Histoire\"").Count);
            Assert.Contains("\"Page 1\"", output.Split("> print PageProjectViewItem")[1]);
        }

        [Fact]
        public void SharedProjectsAreDownloadedByTheirCodesAndAWrongCodeShowsTheError()
        {
            using var server = HostRun.StartServer(out string url);
            // The finally block kills the server even when an assertion fails.
            try { Share(new[] { "--api", url }); } finally { server.Kill(true); }
        }

        static void Share(string[] api)
        {
            var home = HostRun.NewHome();
            var shared = HostRun.Run(home, Histoire + string.Format(Export, "ProjectItem(Clone)[Histoire]/ExportButton", "Button1") + "print ExportProjectModal(Clone)/ProjectCode\n"
                + Avatar + string.Format(Export, "AvatarItem(Clone)[Bob]/ExportAvatar", "Button1") + "print ExportProjectModal(Clone)/ProjectCode\n" + string.Format(NewUser, "ClasseB"), api);
            // Six-character codes of capitals and digits are collected from the log, and Distinct
            // removes repeated prints, so the comic and the avatar must give two different codes.
            var codes = Regex.Matches(shared, "m_Text=\"([A-Z0-9]{6})\"").Select(m => m.Groups[1].Value).Distinct().ToList();
            Assert.Equal(2, codes.Count);

            // The second run uses the same folder and starts with ClasseB. The unknown code ZZZZ99
            // has to produce the error message before the two real codes are downloaded.
            var got = HostRun.Run(home, "click UserItem(Clone)[ClasseB]\nwait 1\n" + string.Format(Download, "ZZZZ99") + "print ImportProjectModal(Clone)/ErrorMessage\n"
                + string.Format(Download, codes[0]) + string.Format(Download, codes[1]) + "print Grid\nclick ProjectTypeFilter/Avatar\nprint AvatarsPanel\n", api);
            Assert.Contains("No project was found for this code.", got.Split("> print ImportProjectModal")[1]);
            Assert.Contains("m_text=\"Histoire\"", got.Split("> print Grid")[1]);
            Assert.Contains("m_text=\"Bob\"", got.Split("> print AvatarsPanel")[1]);
            var projects = Directory.GetDirectories(Projects(home, "ClasseB"));
            // The downloaded comic is recognised by its Script.xml and single page file, and the
            // avatar by its avatarProject.xml.
            Assert.Single(projects, p => File.Exists(Path.Combine(p, "Script.xml")) && Directory.GetFiles(Path.Combine(p, "Pages")).Length == 1);
            Assert.Single(projects, p => File.Exists(Path.Combine(p, "avatarProject.xml")));
        }
    }
}
