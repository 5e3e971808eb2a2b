/*
 * Drives user and project management through the host, then checks the printed UI and the files
 * under PELVOTIXProjects/Users. The public User, Project and Format constants are string.Format
 * templates that other test classes reuse as well. U fills them in, and each test chains them with
 * the Home and ChangeUser navigation snippets into one command script per run. Some tests start a
 * second run on the same folder to check what was persisted.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Users and comic projects, through the host's scenes.</summary>
    public class UsersTests
    {
        /// <summary>Creates user {0} from the profile screen (first creation, or after NewUserButton).</summary>
        public const string User = "type UserCreator/InputName {0}\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 1\n";
        /// <summary>Creates comic project {0} of type {1} (Short, Long, Free, Discover, Explore) and opens it at its first step.</summary>
        public const string Project = "click NewProjectButton\ntype ProjectNameInput {0}\nclick CreateProjectButton\nclick {1}Button\nwait 1\n";
        /// <summary>Picks format {0} with the format modal's defaults: the workflow moves on.</summary>
        public const string Format = "click {0}\nwait 1\nclick FormatModal_{0}(Clone)/ChooseButton\nwait 1\n";
        /// <summary>
        /// Goes back to the profile screen through the user menu, where users can be picked, added
        /// or edited.
        /// </summary>
        const string ChangeUser = "click UserDropdown/Button\nclick ChangeProfileButton\nwait 1\n";
        const string Home = "click HomeButton/Button\nwait 1\n";

        static string U(string s, params object[] a) => string.Format(s, a);
        static string UsersDir(string home, params string[] parts) => Path.Combine(new[] { home, "PELVOTIXProjects", "Users" }.Concat(parts).ToArray());
        /// <summary>
        /// Reads every project.xml below the user's Projects folder at any depth, for ClasseA
        /// unless another user is named.
        /// </summary>
        static string[] Projects(string home, string user = "ClasseA") =>
            Directory.GetFiles(UsersDir(home, user, "Projects"), "project.xml", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray();

        /// <summary>A 6x3 PNG file to answer the picture dialogs with.</summary>
        static string Picture()
        {
            // Each call writes the picture into a new temporary folder of its own, so every dialog
            // gets a separate file.
            var png = Path.Combine(HostRun.NewHome(), "red.png");
            File.WriteAllBytes(png, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAYAAAADCAYAAACwAX77AAAAEklEQVR4nGP4z8DwHxtmIFkCAEFQI923r+TwAAAAAElFTkSuQmCC"));
            return png;
        }

        [Fact]
        public void UsersAreCreatedPickedRenamedAndDeleted()
        {
            var home = HostRun.NewHome();
            // Each icon click is preceded by a dialog line that supplies the picture. ClasseB is
            // later renamed ClasseC and given a new icon.
            var output = HostRun.Run(home, "dialog " + Picture() + "\nclick UserCreator/Icon\n" + U(User, "ClasseA") + ChangeUser
                + "click NewUserButton\n" + U(User, "ClasseB") + ChangeUser + "print UserDisplay\nclick UserItem(Clone)[ClasseA]\nwait 1\nprint UserDropdown/UserName\n"
                + ChangeUser + "click EditUsersButton\nclick UserItem(Clone)[ClasseB]\ntype UserEditor/InputName ClasseC\ndialog " + Picture() + "\nclick UserEditor/Icon\nclick UserEditor/SaveButton\nwait 1\n");
            // Both user names must appear in the user list printed before the next click.
            Assert.Contains("m_Text=\"ClasseB\"", output.Split("> print UserDisplay")[1].Split("> click")[0]);
            Assert.Contains("m_Text=\"ClasseA\"", output.Split("> print UserDisplay")[1].Split("> click")[0]);
            Assert.Contains("m_Text=\"ClasseA\"", output.Split("> print UserDropdown/UserName")[1]);
            // In a PNG, bytes 16 to 19 hold the big-endian width, so byte 19 is 6 for the
            // 6-pixel-wide picture, which shows that the saved icon is that image.
            Assert.Equal(6, File.ReadAllBytes(UsersDir(home, "ClasseA", "ClasseA.png"))[19]);
            Assert.Contains("<name>ClasseA</name>", File.ReadAllText(UsersDir(home, "ClasseA", "ClasseA.xml")));
            // After the rename no folder for ClasseB is left, and ClasseC has its own XML and
            // icon.
            Assert.False(Directory.Exists(UsersDir(home, "ClasseB")));
            Assert.Contains("<name>ClasseC</name>", File.ReadAllText(UsersDir(home, "ClasseC", "ClasseC.xml")));
            Assert.Equal(6, File.ReadAllBytes(UsersDir(home, "ClasseC", "ClasseC.png"))[19]);

            // The deletion is confirmed with ContinueButton, and only the edited user's folder
            // goes.
            HostRun.Run(home, "click EditUsersButton\nclick UserItem(Clone)[ClasseC]\nclick UserEditor/DeleteButton\nwait 1\nclick ContinueButton\nwait 1\n");
            Assert.False(Directory.Exists(UsersDir(home, "ClasseC")));
            Assert.True(Directory.Exists(UsersDir(home, "ClasseA")));
        }

        [Fact]
        public void EachProjectTypeIsCreatedAndItsWorkflowMovesOn()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, U(User, "ClasseA") + U(Project, "Court", "Short") + "click COMIC_STRIP\nwait 1\nclick Paysage\nclick FormatModal_COMIC_STRIP(Clone)/ChooseButton\nwait 1\nprint StateManager\n" + Home
                + U(Project, "Long", "Long") + "click INFINITE_SCROLLER\nwait 1\ndrag SizeSlider 0 0 480 0\nclick FormatModal_INFINITE_SCROLLER(Clone)/ChooseButton\nwait 1\nclick Footer/Next/Button\nwait 1\nprint StateManager\n" + Home
                + U(Project, "Libre", "Free") + "print StateManager\n" + Home + U(Project, "Decouverte", "Discover") + U(Format, "MEME") + "print StateManager\n" + Home
                + U(Project, "Grille", "Explore") + U(Format, "WAFFLE") + "print StateManager\n");
            // The word after each currentStep= is collected, one per StateManager print, in the
            // order the projects were made.
            var steps = output.Split("currentStep=").Skip(1).Select(s => s.Split(' ')[0]).ToArray();
            // Each type lands on its own step after its format is chosen: Short on character
            // creation, Long on scripting after one Next, Free directly on its settings, Discover
            // on page edition and Explore on composing.
            Assert.Equal(new[] { "CHARACTERS_CREATION", "SCRIPTING", "FREE_MODE_SETTINGS", "EDITION_PAGE", "COMPOSING" }, steps);
            var projects = Projects(home);
            Assert.Equal(5, projects.Length);
            foreach (var (type, format) in new[] { ("SHORT", "COMIC_STRIP"), ("LONG", "INFINITE_SCROLLER"), ("FREE", "FREE"), ("DISCOVER", "MEME"), ("EXPLORE", "WAFFLE") })
                Assert.Single(projects, p => p.Contains("<projectType>" + type + "<") && p.Contains("<format>" + format + "<"));
            // Choosing Paysage saves a horizontal orientation, and the slider drag must leave
            // caseSize at 777 in Long's file.
            Assert.Contains(projects, p => p.Contains("<isOrientationVertical>false<") && p.Contains("<name>Court<"));
            Assert.Contains(projects, p => p.Contains("<caseSize>777<") && p.Contains("<name>Long<"));
            // Every project folder, of whatever type, gets a Script.xml, a Pages folder and an
            // Exports folder.
            foreach (var dir in Directory.GetDirectories(UsersDir(home, "ClasseA", "Projects")))
                Assert.True(File.Exists(Path.Combine(dir, "Script.xml")) && Directory.Exists(Path.Combine(dir, "Pages")) && Directory.Exists(Path.Combine(dir, "Exports")));
        }

        [Fact]
        public void ProjectListOpensRenamesGivesAThumbnailDeletesAndReopensAtTheSavedStep()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, U(User, "ClasseA") + U(Project, "Court", "Short") + Home + U(Project, "Long", "Long") + U(Format, "BD_STRIP")
                + "click Footer/Next/Button\nwait 1\n" + Home + "print Grid\nclick ProjectTypeDisplay/List\nprint List\nclick ProjectTypeDisplay/Grid\nclick ImportedFilter\nprint Grid\nclick ImportedFilter\n"
                + "click ProjectTypeFilter/Avatar\nprint ComicsPanel\nclick ProjectTypeFilter/History\n"
                + "type SearchInput lon\nprint Grid\ntype SearchInput \nclick ProjectItem(Clone)[Court]/OpenButton\nwait 2\ntype TitleInput Court2\n" + Home
                + "dialog " + Picture() + "\nclick ProjectItem(Clone)[Court2]/EditButton\nclick ProjectItem(Clone)[Court2]/EditPanel/ThumbnailButton\nwait 1\n"
                + "click ProjectItem(Clone)[Court2]/EditButton\nclick ProjectItem(Clone)[Court2]/EditPanel/CancelButton\nprint ProjectItem(Clone)[Court2]/projectProfile\n");
            // Gives the text of the n-th print of what, up to the next command echo.
            string Printed(string what, int n = 1) => output.Split("> print " + what)[n].Split("\n> ")[0];
            Assert.Contains("m_text=\"Court\"", Printed("Grid"));
            Assert.Contains("m_text=\"Long\"", Printed("Grid"));
            Assert.Contains("ProjectShortItem(Clone) rect", Printed("List"));
            // With the imported filter on, no project item is printed, since both projects were
            // made here.
            Assert.DoesNotContain("ProjectItem(Clone) rect", Printed("Grid", 2));
            // Under the avatar filter the comics panel is hidden by its CanvasGroup and does not
            // take input.
            Assert.Contains("[CanvasGroup] alpha=0 interactable=False", Printed("ComicsPanel"));
            // A project counts as shown when the line before its title text does not mark the item
            // inactive.
            bool Shown(string print, string name) { var l = print.Split('\n'); return !l[System.Array.FindIndex(l, x => x.Contains("m_text=\"" + name + "\"")) - 1].Contains("(inactive)"); }
            // The third grid print follows the search for lon, which keeps Long and hides Court.
            Assert.True(Shown(Printed("Grid", 3), "Long") && !Shown(Printed("Grid", 3), "Court"));
            var court = Projects(home).Single(p => p.Contains("<projectType>SHORT<"));
            Assert.Contains("<name>Court2</name>", court);
            // The id in project.xml names both the project folder and the thumbnail file made from
            // the picture.
            var id = court.Split("<id>")[1].Split('<')[0];
            Assert.Contains("<profileImagePath>" + id + ".png<", court);
            // Byte 19 is the low byte of the PNG width again, so the thumbnail is the 6-pixel-wide
            // picture.
            Assert.Equal(6, File.ReadAllBytes(UsersDir(home, "ClasseA", "Projects", id, id + ".png"))[19]);
            // An edit given up shows the saved icon again.
            Assert.Contains("m_Color=RGBA(1.000, 1.000, 1.000, 1.000)", Printed("ProjectItem(Clone)[Court2]/projectProfile"));

            // A second run picks ClasseA, deletes the renamed project after confirmation, and
            // reopens Long, which must come back at its saved step.
            output = HostRun.Run(home, "wait 2\nclick UserItem(Clone)[ClasseA]\nwait 1\nclick ProjectItem(Clone)[Court2]/DeleteButton\nclick ContinueButton\nwait 3\n"
                + "click ProjectItem(Clone)[Long]/OpenButton\nwait 2\nprint StateManager\n");
            Assert.Single(Projects(home));
            Assert.Contains("currentStep=SCRIPTING", output);
        }

        [Fact]
        public void TheLanguageButtonsSwitchTheShownTexts()
        {
            var output = HostRun.Run(HostRun.NewHome(), U(User, "ClasseA") + "print ProjectsTab/Label\nclick UserDropdown/Button\nclick LanguageFR/Button\nwait 1\nprint ProjectsTab/Label\nprint SectionTitle\nclick LanguageEN/Button\nwait 1\nprint SectionTitle\n");
            // The first ext=" of each print matches both m_text and m_Text and gives the label.
            // The four prints come in order: tab label in English, tab label in French, title in
            // French, title in English.
            var texts = output.Split("ext=\"").Skip(1).Select(s => s.Split('"')[0]).ToArray();
            Assert.Equal(new[] { "My projects", "Mes projets", "Mes projets", "My projects" }, texts);
        }

        [Fact]
        public void FullScreenTooltipsLinksAndQuitWithConfirmation()
        {
            var home = HostRun.NewHome();
            var output = HostRun.Run(home, U(User, "ClasseA") + "click UserDropdown/Button\nclick FullScreenButton\nclick ToolTipButton\nwait 1\nclick PedagoLink/Button\nclick MailTo/Button\n"
                + "click QuitButton/Button\nwait 1\nclick CancelButton\nwait 1\nprint ToolTipButton/Label\nclick UserDropdown/Button\nclick QuitButton/Button\nwait 1\nclick ContinueButton\nprint UserScreen\n");
            Assert.Contains("OpenURL: https://pedago-library.example/EN/educational_resources.html", output);
            Assert.Contains("OpenURL: mailto:contact@pelvotix.example", output);
            Assert.Contains("m_Text=\"HELP ON\"", output);
            // Confirming quit ends the program before the last print runs, so its echo never
            // reaches the output.
            Assert.DoesNotContain("> print UserScreen", output);
            // The preferences file in the data folder stores keys built from the user name, with
            // the fullscreen key being the name followed by fullscreen.
            var prefs = File.ReadAllText(Path.Combine(home, "PlayerPrefs.json"));
            Assert.Contains("\"ClasseAfullscreen\":\"i:0\"", prefs);
            Assert.Contains("\"ClasseA\":\"i:1\"", prefs);
        }

        [Fact]
        public void UserCreationIsRefusedForAnEmptyOrInvalidNameUnacceptedTermsOrAnExistingName()
        {
            var home = HostRun.NewHome();
            // Creation is tried with terms but no name, then with a slashed name, then with a
            // valid name but the terms unticked, when the button is not usable, and then succeeds.
            // A second ClasseA is attempted afterwards.
            var output = HostRun.Run(home, "click UserCreator/CGU\nclick UserCreator/CreateButton\ntype UserCreator/InputName A/B\nclick UserCreator/CreateButton\n"
                + "click UserCreator/CGU\ntype UserCreator/InputName ClasseA\nprint UserCreator/CreateButton\nclick UserCreator/CreateButton\nclick UserCreator/CGU\n"
                + "click UserCreator/CreateButton\nwait 1\n" + ChangeUser + "click NewUserButton\n" + U(User, "ClasseA") + "print toastPrefab(Clone)/text\n");
            Assert.Contains("m_Interactable=False", output.Split("> print UserCreator/CreateButton")[1]);
            Assert.Contains("This name is already taken.", output);
            // A split into two pieces means the failure text appears in the log exactly once.
            Assert.Equal(2, output.Split("user creation failed").Length);
            Assert.Equal(new[] { "ClasseA" }, Directory.GetDirectories(UsersDir(home)).Select(Path.GetFileName));
        }

        [Fact]
        public void RenamingAUserOntoAnotherUsersNameIsRefusedAndProjectNamesAreChecked()
        {
            var home = HostRun.NewHome();
            // Renaming ClasseB to ClasseA is refused. Then a 41-character project name and an
            // empty one are both rejected, and ClasseB ends with no project.
            var output = HostRun.Run(home, U(User, "ClasseA") + ChangeUser + "click NewUserButton\n" + U(User, "ClasseB") + ChangeUser
                + "click EditUsersButton\nclick UserItem(Clone)[ClasseB]\ntype UserEditor/InputName ClasseA\nclick UserEditor/SaveButton\nwait 0.5\nprint toastPrefab(Clone)/text\n"
                + "click UserEditor/BackButton\nclick UserItem(Clone)[ClasseB]\nwait 1\nclick NewProjectButton\ntype ProjectNameInput " + new string('x', 41) + "\nclick CreateProjectButton\n"
                + "type ProjectNameInput \nclick CreateProjectButton\n");
            Assert.Contains("This name is already taken.", output);
            // Both users keep their own XML files under their original names, since the refused
            // rename moved nothing.
            Assert.True(File.Exists(UsersDir(home, "ClasseB", "ClasseB.xml")) && File.Exists(UsersDir(home, "ClasseA", "ClasseA.xml")));
            Assert.Empty(Projects(home, "ClasseB"));
        }
    }
}
