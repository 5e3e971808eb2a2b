/*
 * Runs the built host program and the local stub server as child processes for the tests. NewHome
 * gives each test a data folder of its own, Run writes the commands into a file there and returns
 * the host's standard output, and StartServer picks a free loopback port, starts the server on it
 * and waits until the port accepts connections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>Starts the program the README's way, with a command file, in a data folder of the test's own.</summary>
    public static class HostRun
    {
        public static string NewHome()
        {
            // A fresh GUID in each folder name keeps tests that run at the same time from sharing
            // data.
            var home = Path.Combine(Path.GetTempPath(), "pelvotix-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        /// <summary>Runs the commands (one a line) and returns what the program printed.</summary>
        public static string Run(string home, string commands, params string[] extraArgs)
        {
            var file = Path.Combine(home, "commands-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, commands);
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach (var a in new[] { "--home", home, "--commands", file }) info.ArgumentList.Add(a);
            foreach (var a in extraArgs) info.ArgumentList.Add(a);
            using var p = Process.Start(info);
            // Standard error is drained in the background while standard output is read to its
            // end, so neither pipe fills up and stalls the child. The error text is used only in
            // the failure message.
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEnd();
            // The host gets two minutes. On a timeout its whole process tree is killed and the
            // output so far becomes the exception message.
            if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException(output); }
            if (p.ExitCode != 0) throw new Exception("exit code " + p.ExitCode + "\n" + output + err.Result);
            return output;
        }

        /// <summary>Starts the local server (stubs/Server, built beside the tests) on a free port; its address is <paramref name="url"/>.</summary>
        public static Process StartServer(out string url)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/', '\\'));
            // From the tests' bin/<configuration>/<framework> folder, four parents up is the
            // folder that holds stubs, and the same configuration and framework folder names are
            // reused under stubs/Server/bin.
            var dll = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "Server.dll");
            // Binding to port 0 lets the OS choose a free port, which is read and then released
            // for the server to take.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = Process.Start(new ProcessStartInfo("dotnet", new[] { dll, "--port", port.ToString() }) { UseShellExecute = false });
            url = "http://127.0.0.1:" + port + "/";
            // Tries a connection up to 100 times, 100 ms apart, so the server has about ten
            // seconds to start listening.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                try { new TcpClient("127.0.0.1", port).Dispose(); return server; } catch (SocketException) { }
            }
            server.Kill(true);
            throw new TimeoutException("server did not start: " + dll);
        }
    }
}
