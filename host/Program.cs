using System;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The program's start: plays the Unity player. Sets the Application paths, registers the
    /// scene builders, builds scene 0, then runs the player loop between typed commands.
    /// Usage: Host [--home DIR] [--mobile] [--api URL] [--catalogue URL] [--commands FILE]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = Settings.Parse(args);
            Application.dataPath = settings.DataPath;
            Application.streamingAssetsPath = Path.Combine(settings.DataPath, "StreamingAssets");
            Application.persistentDataPath = settings.Home;
            Application.temporaryCachePath = Path.Combine(settings.Home, "Temp");
            Directory.CreateDirectory(settings.Home);
            // PathManager reads PELVOTIX_HOME; the host points it at the chosen data folder.
            Environment.SetEnvironmentVariable("PELVOTIX_HOME", settings.Home);

            StandIn.Player.SceneBuilders[0] = () => Scenes.BuildScene0(settings);
            StandIn.Player.SceneBuilders[1] = () => Scenes.BuildScene1(settings);
            StandIn.Player.LoadScene(0);

            var input = settings.CommandFile != null ? new StreamReader(settings.CommandFile) : Console.In;
            var commands = new Commands();
            StandIn.Player.Run(0.5f);
            // The first start installs the built-in corpora behind the loading screen.
            Commands.AwaitLoading();
            string line;
            while (!StandIn.Player.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try { commands.Execute(line); }
                catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
            }
            if (!StandIn.Player.QuitRequested) Application.Quit();
            StandIn.Player.Step(1f / 60f);
            Console.WriteLine("quit");
            return 0;
        }
    }

    /// <summary>The host's settings: arguments first, then environment variables.</summary>
    public class Settings
    {
        public string Home, DataPath, ApiUrl, CommandFile, CatalogueUrl;
        public bool Mobile;

        public static Settings Parse(string[] args)
        {
            var s = new Settings
            {
                Home = Environment.GetEnvironmentVariable("PELVOTIX_HOME"),
                ApiUrl = Environment.GetEnvironmentVariable("PELVOTIX_API") ?? "http://127.0.0.1:5080/",
                Mobile = Environment.GetEnvironmentVariable("PELVOTIX_MOBILE") == "1",
                CatalogueUrl = Environment.GetEnvironmentVariable("PELVOTIX_CATALOGUE"),
            };
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--home": s.Home = args[++i]; break;
                    case "--api": s.ApiUrl = args[++i]; break;
                    case "--catalogue": s.CatalogueUrl = args[++i]; break;
                    case "--commands": s.CommandFile = args[++i]; break;
                    case "--mobile": s.Mobile = true; break;
                    default: throw new ArgumentException("unknown argument " + args[i]);
                }
            }
            s.CatalogueUrl ??= s.ApiUrl; // the local server serves the catalogue too
            s.Home = Path.GetFullPath(s.Home ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pelvotix"));
            s.DataPath = FindAssets();
            return s;
        }

        /// <summary>Assets/ of the checkout: searched upwards from the program and from the working folder.</summary>
        static string FindAssets()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    var a = Path.Combine(d.FullName, "Assets");
                    if (Directory.Exists(Path.Combine(a, "StreamingAssets"))) return a;
                }
            }
            throw new DirectoryNotFoundException("Assets/StreamingAssets not found above " + AppContext.BaseDirectory);
        }
    }
}
