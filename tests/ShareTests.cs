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
        const string NewUser = "call UserCreator UserCreator.UpdateUserName {0}\ncall UserCreator UserCreator.UpdateCGU true\ncall UserCreator UserCreator.CreateUser\ncall UserManager UserManager.SwitchUserByName {0}\nwait 1\n";
        const string NewProject = "call ProjectManager ProjectManager.NewProject Histoire BD_STRIP\ncall ProjectManager ProjectManager.NewShortProject\n";
        const string Import = "click ImportProject\n";

        static string Projects(string home, string user) => Path.Combine(home, "PELVOTIXProjects", "Users", user, "Projects");

        [Fact]
        public void ExportedFileIsImportedByAnotherUserTwiceUnderTwoIds()
        {
            var home = HostRun.NewHome();
            var file = Path.Combine(home, "histoire.pelvotix");
            HostRun.Run(home, string.Format(NewUser, "ClasseA") + NewProject + $"dialog {file}\nclick BackupButton\nwait 2\n");
            Assert.True(File.Exists(file));
            var a = Directory.GetDirectories(Projects(home, "ClasseA")).Single();

            HostRun.Run(home, string.Format(NewUser, "ClasseB") + $"{Import}dialog {file}\nclick QuestionModal(Clone)/Button2\nwait 1\n{Import}dialog {file}\nclick QuestionModal(Clone)/Button2\nwait 1\n");
            var b = Directory.GetDirectories(Projects(home, "ClasseB")).Select(Path.GetFileName).OrderBy(d => d != Path.GetFileName(a)).ToList();
            Assert.Equal(2, b.Count);
            Assert.Equal(Path.GetFileName(a), b[0]);
            Assert.Contains("<id>" + b[1] + "</id>", File.ReadAllText(Path.Combine(Projects(home, "ClasseB"), b[1], "project.xml")));
            Assert.True(File.Exists(Path.Combine(Projects(home, "ClasseB"), b[0], "Script.xml")));
        }

        [Fact]
        public void SharedProjectIsDownloadedByItsCodeAndAWrongCodeShowsTheError()
        {
            using var server = new LocalServer();
            var home = HostRun.NewHome();
            var api = new[] { "--api", server.Url };
            var shared = HostRun.Run(home, string.Format(NewUser, "ClasseA") + NewProject + "call ProjectManager ProjectManager.UpdateAvailableProjects\nclick ProjectItem(Clone)/ExportButton\nclick QuestionModal(Clone)/Button1\nwait 2\nprint ExportProjectModal(Clone)/Code\n", api);
            var code = Regex.Match(shared, "m_Text=\"([A-Z0-9]{6})\"").Groups[1].Value;
            Assert.NotEmpty(code);

            var download = "click QuestionModal(Clone)/Button1\ntype ImportProjectModal(Clone)/Code {0}\nclick ImportProjectModal(Clone)/Download\nwait 2\n";
            var got = HostRun.Run(home, string.Format(NewUser, "ClasseB") + Import + string.Format(download, "ZZZZ99") + "print ImportProjectModal(Clone)/ErrorMessage\n"
                + Import + string.Format(download, code), api);
            Assert.Contains("No project was found for this code.", got);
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
