using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>J6 project files and J7 online share, through the host's scenes and the local server.</summary>
    public class ShareTests
    {
        const string User = "type UserCreator/InputName {0}\nclick UserCreator/CGU\nclick UserCreator/CreateButton\nwait 1\n";
        const string NewUser = "click UserDropdown/Button\nclick ChangeProfileButton\nwait 1\nclick NewUserButton\n" + User;
        const string Project = "click NewProjectButton\ntype ProjectNameInput Histoire\nclick CreateProjectButton\nclick ShortButton\nwait 1\nclick COMIC_STRIP\nwait 1\nclick FormatModal_COMIC_STRIP(Clone)/ChooseButton\nwait 1\n";
        const string ClasseA = "click UserItem(Clone)[ClasseA]\nwait 1\n";
        const string Export = "click ProjectItem(Clone)[Histoire]/ExportButton\nclick QuestionModal(Clone)/{0}\nwait 2\n";
        const string Import = "click ImportProject\n";
        const string Download = Import + "click QuestionModal(Clone)/Button1\ntype ImportProjectModal(Clone)/Code {0}\nclick ImportProjectModal(Clone)/Download\nwait 2\n";

        static string Projects(string home, string user) => Path.Combine(home, "PELVOTIXProjects", "Users", user, "Projects");

        /// <summary>ClasseA's project Histoire, made in a run of its own.</summary>
        static string Home()
        {
            var home = HostRun.NewHome();
            HostRun.Run(home, string.Format(User, "ClasseA") + Project);
            return home;
        }

        [Fact]
        public void ExportedFileIsImportedByAnotherUserAndAgainUnderANewId()
        {
            var home = Home();
            var file = Path.Combine(home, "histoire.pelvotix");
            var open = $"{Import}dialog {file}\nclick QuestionModal(Clone)/Button2\nwait 1\n";
            var backup = Path.Combine(home, "backup.pelvotix");
            var output = HostRun.Run(home, ClasseA + $"dialog {file}\n" + string.Format(Export, "Button2") + string.Format(NewUser, "ClasseB") + open + open + "print Grid\n"
                + $"click ProjectItem(Clone)[Histoire]/OpenButton\nwait 2\ndialog {backup}\nclick BackupButton\nwait 2\n");
            Assert.True(File.Exists(backup));
            var a = Path.GetFileName(Directory.GetDirectories(Projects(home, "ClasseA")).Single());
            var b = Directory.GetDirectories(Projects(home, "ClasseB")).Select(Path.GetFileName).OrderBy(d => d != a).ToList();
            Assert.Equal(2, b.Count);
            Assert.Equal(a, b[0]);
            Assert.Contains("<id>" + b[1] + "</id>", File.ReadAllText(Path.Combine(Projects(home, "ClasseB"), b[1], "project.xml")));
            Assert.True(File.Exists(Path.Combine(Projects(home, "ClasseB"), b[0], "Script.xml")));
            Assert.Equal(2, Regex.Matches(output.Split("> print Grid")[1], "m_text=\"Histoire\"").Count);
        }

        [Fact]
        public void SharedProjectIsDownloadedByItsCodeAndAWrongCodeShowsTheError()
        {
            using var server = new LocalServer();
            var home = Home();
            var api = new[] { "--api", server.Url };
            var shared = HostRun.Run(home, ClasseA + string.Format(Export, "Button1") + "print ExportProjectModal(Clone)/Code\n" + string.Format(NewUser, "ClasseB"), api);
            var code = Regex.Match(shared, "m_Text=\"([A-Z0-9]{6})\"").Groups[1].Value;
            Assert.NotEmpty(code);

            var got = HostRun.Run(home, "click UserItem(Clone)[ClasseB]\nwait 1\n" + string.Format(Download, "ZZZZ99") + "print ImportProjectModal(Clone)/ErrorMessage\n"
                + string.Format(Download, code) + "print Grid\n", api);
            Assert.Contains("No project was found for this code.", got);
            Assert.Contains("m_text=\"Histoire\"", got.Split("> print Grid")[1]);
            Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(Projects(home, "ClasseB")).Single(), "Script.xml")));
        }
    }

    /// <summary>The local server (stubs/Server) on a free port of 127.0.0.1, stopped on Dispose.</summary>
    sealed class LocalServer : IDisposable
    {
        readonly Process process;
        public readonly string Url;

        public LocalServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "Server"))) dir = dir.Parent;
            var dll = Path.Combine(dir.FullName, "stubs", "Server", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "Server.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var a in new[] { dll, "--port", port.ToString(), "--store", HostRun.NewHome() }) info.ArgumentList.Add(a);
            process = Process.Start(info);
            Url = process.StandardOutput.ReadLine()?.Replace("listening on ", "") ?? throw new Exception("server did not start");
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
