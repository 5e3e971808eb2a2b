// Stand-in for the Standalone File Browser package (SFB) and the host-answered dialogs, written from what src/ calls.
using System;
using System.Collections.Generic;

namespace StandIn
{
    // File dialogs are answered by the host: each answer is a path, several paths separated by '|',
    // or "cancel". An unanswered dialog counts as cancel.
    public static class Dialogs
    {
        public static readonly Queue<string> Answers = new Queue<string>();

        // The chosen paths, or null for cancel.
        internal static string[] Show(string title)
        {
            string answer;
            if (Answers.Count == 0)
            {
                UnityEngine.Debug.Log("dialog: no answer queued");
                answer = "cancel";
            }
            else
                answer = Answers.Dequeue();
            UnityEngine.Debug.Log("dialog " + title + ": " + answer);
            return answer == "cancel" || answer == "" ? null : answer.Split('|');
        }
    }
}

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    // Cancel gives an empty array (open) or "" (save); callbacks run at once, as after a modal dialog.
    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] paths = StandIn.Dialogs.Show(title);
            if (paths == null)
                return new string[0];
            return multiselect ? paths : new[] { paths[0] };
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb(OpenFilePanel(title, directory, extensions, multiselect));
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb(OpenFilePanel(title, directory, null, multiselect));
        }

        public static string SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            string[] paths = StandIn.Dialogs.Show(title);
            string path = paths == null ? "" : paths[0];
            cb(path);
            return path;
        }
    }
}
