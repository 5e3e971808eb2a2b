// Stand-in for LightBuzz Archiver, written from what src/ calls: zip and unzip through System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace LightBuzz.Archiver
{
    public static class Archiver
    {
        // A folder is zipped with its content at the archive's root (no root folder entry);
        // a file is zipped as a single entry.
        public static void Compress(string source, string destination, bool overrideExisting)
        {
            if (File.Exists(destination) && overrideExisting)
                File.Delete(destination);
            if (Directory.Exists(source))
            {
                ZipFile.CreateFromDirectory(source, destination, CompressionLevel.Optimal, false);
                return;
            }
            using ZipArchive zip = ZipFile.Open(destination, ZipArchiveMode.Create);
            zip.CreateEntryFromFile(source, Path.GetFileName(source));
        }

        public static void Decompress(FileInfo source, DirectoryInfo destination, bool overrideExisting)
        {
            Decompress(source.FullName, destination.FullName, overrideExisting);
        }

        // Files already there are kept unless overrideExisting.
        public static void Decompress(string source, string destination, bool overrideExisting)
        {
            string root = Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using ZipArchive zip = ZipFile.OpenRead(source);
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                if (!target.StartsWith(root))
                    continue;
                if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                if (File.Exists(target) && !overrideExisting)
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        }
    }
}
