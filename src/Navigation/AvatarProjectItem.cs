/*
 * A row for one avatar project in the project list. Assigning Data fills the date, name, thumbnail
 * and imported marker. The row also handles selection highlighting, editing, confirmed deletion
 * and export. Export either uploads a zipped copy or saves it locally through a file dialog. Both
 * routes go through the static ZipProject, which packs the project folder into
 * Export/<id>.pelvotix under the active user's path.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;
using TMPro;
using PELVOTIX.Utilities.Export;
using PELVOTIX.Utilities;
using SFB;
using PELVOTIX.Avatar;

namespace PELVOTIX.Navigation
{
    public class AvatarProjectItem : MonoBehaviour
    {
        public AvatarData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // lastSaved is parsed with Convert.ToDateTime and shown as a short date in the
                // current culture.
                date.text = Convert.ToDateTime(value.lastSaved).ToShortDateString();

                if (!GameManager.IsMobileVersion && AvatarName != null)
                {
                    AvatarName.text = value.name;
                }

                // The first PNG found in the project's Exports folder becomes the thumbnail; with
                // none, the icon is left unchanged.
                var projectPngPath = Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", Data.id, "Exports");
                DirectoryInfo comicDataDirectory = new DirectoryInfo(projectPngPath);
                FileInfo[] listOfPngFiles = comicDataDirectory.GetFiles("*.png");

                if (listOfPngFiles.Length > 0)
                {

                    byte[] fileData = File.ReadAllBytes(listOfPngFiles[0].ToString());
                    Texture2D texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                    texture.LoadImage(fileData);
                    AvatarIcon.color = Color.white;
                    AvatarIcon.sprite = Sprite.Create(
                                        texture,
                                        new Rect(0, 0, texture.width, texture.height),
                                        new Vector2(0.5f, 0.5f),
                                    100.0f);

                    AvatarIcon.transform.localScale = Vector3.one;
                }
                // The imported marker shows only for projects whose downloadProject flag is set.
                isImported.gameObject.SetActive(value.downloadProject);
            }
        }

        [SerializeField]
        private TextMeshProUGUI AvatarName;

        [SerializeField]
        private Image AvatarIcon;

        [SerializeField]
        private CanvasGroup selected;

        [SerializeField]
        private Image isImported;

        [SerializeField]
        private Text date;

        private AvatarData _data;
        private bool isSelected = false;

        public void OnClick()
        {
            // A click on the row only asks ProjectManager to drop its project focus.
            ProjectManager.Instance.UnFocusProject();
        }

        public void EditAvatarProject()
        {
            // The edit modal opens after the loading screen appears, and its callback hides the
            // loading screen.
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                GetComponent<ShowAvatarModal>().EditHeadAvatarProject(Data, () =>
                {
                    LoadingManager.Instance.SetLoadingStatus(false, null);
                });
            });
        }

        /// <summary>
        /// Select and DeSelect switch the overlay's visibility and its input together.
        /// </summary>
        public void Select()
        {
            isSelected = true;
            selected.alpha = 1;
            selected.interactable = true;
        }

        public void DeSelect()
        {
            isSelected = false;
            selected.alpha = 0;
            selected.interactable = false;
        }

        public void Delete()
        {
            // The first action runs on confirmation, the second is empty, and the four texts are
            // localised by key.
            ModalManager.Alert(() =>
            {
                LoadingManager.Instance.SetLoadingStatus(true, () =>
                {
                    // The row is deselected before ProjectManager deletes the project; loading is
                    // hidden in its callback.
                    DeSelect();

                    ProjectManager.Instance.DeleteProject(Data.id, () =>
                    {
                        LoadingManager.Instance.SetLoadingStatus(false, null);
                    });
                });
            }
            , () =>
            {
            },
                  GameManager.Instance.GetTextForKey("AL_project_deletion_title")
                , GameManager.Instance.GetTextForKey("AL_project_deletion_desc")
                , GameManager.Instance.GetTextForKey("ED_delete").ToUpper()
                , GameManager.Instance.GetTextForKey("GE_cancel").ToUpper());
        }

        public void Export()
        {
            // The two labels are followed by the online and offline actions, then the internet
            // availability flag.
            ModalManager.Question(
                  GameManager.Instance.GetTextForKey("PR_export_title")
                , GameManager.Instance.GetTextForKey("PR_export_desc")
                , GameManager.Instance.GetTextForKey("PR_export_online").ToUpper()
                ,
                  GameManager.Instance.GetTextForKey("PR_export_offline").ToUpper()
                , () =>
                {
                    // Online share: the project is zipped, uploaded, and then the temporary .pelvotix
                    // file is deleted. This code does not check ZipProject for a null result
                    // before using the path.
                    var filepath = ZipProject(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", Data.id), Data);

                    ApiServices.Instance.ShareAvatarProject(Data, filepath);

                    File.Delete(filepath);
                }, () =>
                {
                    // The success toast runs only when the local save completes the move.
                    Action callback = () =>
                    {
                        ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_project_export_success"), ToastManager.ToastStyle.Classic);
                    };

                    ExportLocalFile(Data, callback);
                }, ApiServices.Instance.internetIsAvailable, true);
        }

        /// <summary>
        /// The project is zipped first, and then the user picks where to save it. The file is moved
        /// rather than copied, so it leaves the Export folder. If the dialog is cancelled, or the
        /// name does not end in .pelvotix, the file is left in Export.
        /// </summary>
        public static void ExportLocalFile(AvatarData project, Action callback = null)
        {
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                // The project name is turned into a valid file name and given the .pelvotix
                // extension.
                var proposedName = ExportManager.MakeValidFileName(project.name) + ".pelvotix";
                var projectPath = ZipProject(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", project.id), project);

                if (projectPath != null)
                {
                    // The dialog opens in the user's Documents folder with a .pelvotix filter; its
                    // callback runs later.
                    StandaloneFileBrowser.SaveFilePanelAsync("Sauvegarder le projet", System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), proposedName, new[] { new ExtensionFilter("PELVOTIX Files", "pelvotix") }, (string pathToSave) =>
                    {
                        // A null path means the dialog was cancelled.
                        if (pathToSave != null && Path.GetExtension(pathToSave) == ".pelvotix")
                        {
                            // An existing file at the chosen path is deleted first, since
                            // File.Move throws when the target exists.
                            if (File.Exists(pathToSave))
                                File.Delete(pathToSave);
                            File.Move(projectPath, pathToSave);
                            callback?.Invoke();
                        }
                    });

                    // Loading is hidden as soon as the dialog is opened, not when it is closed.
                    LoadingManager.Instance.SetLoadingStatus(false, null);
                }
                else LoadingManager.Instance.SetLoadingStatus(false, null);
            });
        }

        /// <summary>
        /// Zips the project folder to Export/&lt;id&gt;.pelvotix and returns that path, or null if the
        /// folder is missing.
        /// </summary>
        public static string ZipProject(string filePath, AvatarData project)
        {
            if (!Directory.Exists(filePath))
                return null;

            // Empty directories are collected before any placeholder is written. For example, with
            // a/b where only b is empty, only b gets the file.
            var emptyDirectories =
                Directory
                    .GetDirectories(filePath, "*", SearchOption.AllDirectories)
                    .Where(path => IsEmptyRecursive(path))
                    .ToArray();

            // Each empty directory gets an empty placeholder file, so no directory of the project
            // is empty when compressed.
            foreach (var directory in emptyDirectories)
                File.Create(Path.Combine(directory, "emptyfile.txt")).Dispose();


            // The Export folder is created on first use.
            if(!Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Export")))
            {
                Directory.CreateDirectory(Path.Combine(UserManager.Instance.ActiveUserPath, "Export"));
            }

            // A .pelvotix left from an earlier export is removed first, because File.Move throws if
            // the target already exists.
            if (File.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Export", project.id + ".pelvotix")))
            {
                File.Delete(Path.Combine(UserManager.Instance.ActiveUserPath, "Export", project.id + ".pelvotix"));
            }

            // The whole project folder is compressed into Export/<id>.zip.
            LightBuzz.Archiver.Archiver.Compress(
            filePath
            , Path.Combine(UserManager.Instance.ActiveUserPath, "Export", project.id + ".zip"), true);

            // The file is renamed to .pelvotix. After the Move, the .zip no longer exists, so the
            // Delete that follows finds nothing to remove.
            File.Move(Path.Combine(UserManager.Instance.ActiveUserPath, "Export", project.id + ".zip"), Path.Combine(UserManager.Instance.ActiveUserPath, "Export", project.id + ".pelvotix"));
            File.Delete(Path.Combine(UserManager.Instance.ActiveUserPath, "Export", project.id + ".zip"));

            return Path.Combine(UserManager.Instance.ActiveUserPath, "Export", project.id + ".pelvotix");
        }

        /// <summary>
        /// True when the directory has no files or subdirectories directly inside it.
        /// </summary>
        private static bool IsEmptyRecursive(string path)
        {
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }
    }
}
