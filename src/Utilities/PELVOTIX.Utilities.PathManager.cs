/*
 * ScriptableObject that picks the root folder for project data and makes sure the PELVOTIXProjects
 * and Users folders exist under it. Root stays empty until SelectDefaultProjectRoot runs, and
 * until then VersionPath is a path relative to the working directory.
 */
using System.IO;
using UnityEngine;

namespace PELVOTIX.Utilities
{
    [CreateAssetMenu(fileName = "PathManager", menuName = "PELVOTIX/PathManager", order = 1)]
    public class PathManager : ScriptableObject
    {
        /// <summary>
        /// Private with no SerializeField, so Unity does not save it in the asset; it has to be set
        /// again by SelectDefaultProjectRoot each session.
        /// </summary>
        private string root = "";

        public string Root { get { return root; } }

        /// <summary>
        /// Path.Combine joins the parts with the platform's separator.
        /// </summary>
        public string VersionPath { get { return Path.Combine(root, "PELVOTIXProjects", "Version.xml"); } }

        public void SelectDefaultProjectRoot()
        {
            // PELVOTIX_HOME overrides the location; if it is unset, Unity's persistent data folder
            // is used.
            root = System.Environment.GetEnvironmentVariable("PELVOTIX_HOME");
            if (root == null)
            {
                root = Application.persistentDataPath;
            }
            // Ensures PELVOTIXProjects/Users exists whether or not the projects folder was already
            // present.
            if (Directory.Exists(Path.Combine(root, "PELVOTIXProjects")))
            {
                if (!Directory.Exists(Path.Combine(root, "PELVOTIXProjects", "Users")))
                {
                    Directory.CreateDirectory(Path.Combine(root, "PELVOTIXProjects", "Users"));
                }
            }
            else
            {
                Directory.CreateDirectory(Path.Combine(root, "PELVOTIXProjects"));
                Directory.CreateDirectory(Path.Combine(root, "PELVOTIXProjects", "Users"));
            }
        } 
    }
}
