// Stand-in for the Simple File Browser package, written from what src/ calls: dialogs answered by
// StandIn.Dialogs, file operations really done.
using System.IO;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public enum PickMode
        {
            Files,
            Folders,
            FilesAndFolders
        }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = extensions;
            }
        }

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
        }

        public static void SetDefaultFilter(string defaultFilter)
        {
        }

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection,
            string initialPath, string initialFilename, string title, string loadButtonText)
        {
            string[] paths = StandIn.Dialogs.Show(title);
            if (paths == null)
                onCancel?.Invoke();
            else
                onSuccess?.Invoke(allowMultiSelection ? paths : new[] { paths[0] });
            return true;
        }
    }

    public static class FileBrowserHelpers
    {
        public static string CreateFolderInDirectory(string directoryPath, string folderName)
        {
            return Directory.CreateDirectory(Path.Combine(directoryPath, folderName)).FullName;
        }

        public static void CopyDirectory(string sourcePath, string destinationPath)
        {
            Directory.CreateDirectory(destinationPath);
            foreach (string file in Directory.GetFiles(sourcePath))
                File.Copy(file, Path.Combine(destinationPath, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(sourcePath))
                CopyDirectory(dir, Path.Combine(destinationPath, Path.GetFileName(dir)));
        }
    }
}
