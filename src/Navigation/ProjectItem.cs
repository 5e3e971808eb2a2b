/*
 * Shows one saved comic project as a list entry and runs the actions on it. Assigning the project
 * property fills the labels, the format text, the page count and the icons, and it loads the
 * profile image from the project's folder under the active user's path. Select, Edit and QuitEdit
 * toggle two canvas groups. The profile image goes from EditProjectProfile through
 * ChangeProjectProfile to SaveProfileIcon, which writes the PNG and the project XML. The static
 * export path runs BuildZipProject, which may stage a copy with character folders, then
 * ZipProject, which produces <id>.pelvotix in the user export directory.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleFileBrowser;
using TMPro;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System.IO;
using LightBuzz.Archiver;
using PELVOTIX.Utilities.Export;

namespace PELVOTIX.Navigation
{
    public class ProjectItem : MonoBehaviour
    {
        /// <summary>
        /// projectTitle, projectTitleMobile, personnages, pages and projectFormat may be left
        /// unassigned because the setter checks them. date, projectProfile and isImported are used
        /// unchecked and must be set, as must selected and editPanel. shortIcon and freeIcon must
        /// be set on desktop.
        /// </summary>
        [SerializeField] private TextMeshProUGUI projectTitle;
        [SerializeField] private Text projectTitleMobile;
        [SerializeField] private GameObject shortIcon;
        [SerializeField] private GameObject freeIcon;
        [SerializeField] private CanvasGroup selected;
        [SerializeField] private CanvasGroup editPanel;
        [SerializeField] private Text date;
        [SerializeField] private Text personnages;
        [SerializeField] private Text pages;
        [SerializeField] private Text projectFormat;
        [SerializeField] private Image projectProfile;
        [SerializeField] private Image isImported;

        private ComicData _project;
        public ComicData project
        {
            get { return _project; }
            set
            {
                // The field is stored first because later steps read it back through project and
                // _project, for the image path and the page counts.
                _project = value;

                // lastSaved goes through Convert.ToDateTime, which uses the current culture, and
                // is shown in short date form.
                date.text = Convert.ToDateTime(value.lastSaved).ToShortDateString();

                // Desktop and mobile layouts use different title components, and only the one
                // matching the build is filled.
                if (!GameManager.IsMobileVersion && projectTitle != null)
                {
                    projectTitle.text = value.name;
                }
                
                if (GameManager.IsMobileVersion && projectTitleMobile != null)
                {
                    projectTitleMobile.text = value.name; 
                }

                // A null character list is shown as 0.
                if (personnages != null) personnages.text = (value.charactersId != null ? value.charactersId.Count.ToString() : 0.ToString());
                // Pages start at 0 here, and the format switch below overwrites this when
                // projectFormat is also assigned.
                if (pages != null) pages.text = 0.ToString();
                // On desktop an empty image path hides the picture by making it transparent. On
                // mobile the empty path falls through: combining it yields the project folder
                // itself, File.Exists is false for a directory, and the else branch below clears
                // the picture.
                if (value.profileImagePath == "" && !GameManager.IsMobileVersion)
                {
                    projectProfile.color = Color.clear;
                }
                else
                {
                    string imagePath = System.IO.Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", project.id,
                        value.profileImagePath);
                    if (File.Exists(imagePath))
                    {
                        projectProfile.color = Color.white;
                        Texture2D buffer;
                        {
                            var fileData = File.ReadAllBytes(imagePath);
                            // The 0x0 texture is only a starting size, because LoadImage resizes
                            // it to the dimensions of the encoded image.
                            buffer = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                            buffer.LoadImage(fileData);
                        }
                        projectProfile.color = Color.white;
                        // The sprite uses a centred pivot and 100 pixels per unit, while the
                        // editing paths below create sprites with a bottom-left pivot.
                        projectProfile.sprite = Sprite.Create(buffer, new Rect(0, 0, buffer.width, buffer.height), new Vector2(0.5f, 0.5f), 100);
                    }
                    else
                    {
                        projectProfile.color = Color.clear;
                    }
                }
                // Format text and page count are set together, so both labels must exist. Fixed
                // layouts report a constant count, for example 3 for PORTRAIT_STRIP and
                // COMIC_STRIP. BD_STRIP, FREE and WAFFLE count the project's Pages and treat a
                // null list as 0.
                if (projectFormat != null && pages != null)
                {
                    switch (value.format)
                    {
                        case ComicData.Format.BD_STRIP:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_BD_strip");
                            if(_project.Pages != null) pages.text = _project.Pages.Count.ToString(); else pages.text = "0";
                            break;
                        case ComicData.Format.PORTRAIT:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_portrait");
                            pages.text = "1";
                            break;
                        case ComicData.Format.PORTRAIT_STRIP:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_portrait_strip") + " (3 " + GameManager.Instance.GetTextForKey("SB_cases").ToLower() + ")";
                            pages.text = "3";
                            break;
                        case ComicData.Format.COMIC_STRIP:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_comic_strip") + " (3 " + GameManager.Instance.GetTextForKey("SB_cases").ToLower() + ")";
                            pages.text = "3";
                            break;
                        case ComicData.Format.INFINITE_SCROLLER:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_webtoon");
                            pages.text = "1";
                            break;
                        case ComicData.Format.MEME:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_meme");
                            pages.text = "1";
                            break;
                        case ComicData.Format.NONE:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_choose_format_long");
                            pages.text = "0";
                            break;
                        case ComicData.Format.FREE:
                            // The localized text gets an upper-case first character, so the lookup
                            // must return at least one character because index 0 is read.
                            projectFormat.text = Char.ToUpper(GameManager.Instance.GetTextForKey("CP_select_custom")[0]) + GameManager.Instance.GetTextForKey("CP_select_custom").Substring(1);
                            if (_project.Pages != null) pages.text = _project.Pages.Count.ToString(); else pages.text = "0";
                            break;
                        case ComicData.Format.WAFFLE:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_gaufrier");
                            if (_project.Pages != null) pages.text = _project.Pages.Count.ToString();
                            else pages.text = "0";
                            break;
                        case ComicData.Format.YON_KOMA:
                            projectFormat.text = GameManager.Instance.GetTextForKey("CP_yonkoma");
                            pages.text = "4";
                            break;
                    }
                }
                // Icons are set only on desktop: LONG shows freeIcon, SHORT shows shortIcon, and
                // NONE and FREE hide both.
                if (!GameManager.IsMobileVersion)
                {
                    switch (value.projectType)
                    {
                        case ComicData.ProjectType.LONG:
                            shortIcon.SetActive(false);
                            freeIcon.SetActive(true);
                            break;
                        case ComicData.ProjectType.SHORT:
                            shortIcon.SetActive(true);
                            freeIcon.SetActive(false);
                            break;
                        case ComicData.ProjectType.NONE:
                        case ComicData.ProjectType.FREE:
                            shortIcon.SetActive(false);
                            freeIcon.SetActive(false);
                            break;
                    }
                }
                
                // The imported marker is visible exactly when downloadProject is true.
                isImported.gameObject.SetActive(value.downloadProject ? true : false);
            }
        }

        private void Start()
        {

        }

        public void SendProject()
        {
            ProjectManager.Instance.OpenExistingProject(project);
        }

        /// <summary>
        /// Opens the project first, then clears the list's focus.
        /// </summary>
        public void OnClick()
        {
            SendProject();
            ProjectManager.Instance.UnFocusProject();
        }

        public void Select()
        {
            isSelected = true;

            selected.alpha = 1;
            selected.interactable = true;
        }

        bool isSelected = false;

        public void DeSelect()
        {
            isSelected = false;

            selected.alpha = 0;
            selected.interactable = false;
        }

        /// <summary>
        /// Leaving selection first keeps the selection overlay hidden while the edit panel shows.
        /// The edit panel also blocks raycasts so it takes the clicks.
        /// </summary>
        public void Edit()
        {
            DeSelect();

            editPanel.alpha = 1;
            editPanel.blocksRaycasts = true;
            editPanel.interactable = true;
        }

        public void QuitEdit()
        {
            editPanel.alpha = 0;
            editPanel.blocksRaycasts = false;
            editPanel.interactable = false;
        }

        /// <summary>
        /// The imported texture comes back through ChangeProjectProfile, passed as the callback.
        /// </summary>
        public void EditProjectProfile()
        {
            bool useRatio = false;

            FileImportManager.instance.ImportImage(ChangeProjectProfile, useRatio);
        }

        /// <summary>
        /// A null texture is ignored, which leaves the current image and the edit panel unchanged.
        /// </summary>
        public void ChangeProjectProfile(Texture2D newIcon)
        {
            if (newIcon != null)
            {
                projectProfile.color = Color.white;
                float textureRatio = (float)newIcon.width / (float)newIcon.height;
                float rectRatio = projectProfile.rectTransform.sizeDelta.x / projectProfile.rectTransform.sizeDelta.y;
                // Sizes the image to cover its box by keeping one side and growing the other. A
                // 400x200 texture (ratio 2) in a 100x100 box (ratio 1) takes this branch and
                // becomes 200x100. A 200x400 texture (ratio 0.5) takes the else branch and becomes
                // 100x200.
                if(textureRatio > rectRatio)
                {
                    projectProfile.rectTransform.sizeDelta = new Vector2(projectProfile.rectTransform.rect.height * textureRatio, projectProfile.rectTransform.rect.height);
                }
                else
                {
                    projectProfile.rectTransform.sizeDelta = new Vector2(projectProfile.rectTransform.rect.width, projectProfile.rectTransform.rect.width / textureRatio);
                }

                // The pivot is bottom-left with default pixels per unit. Saving right away writes
                // the change to disk and closes the edit panel.
                projectProfile.sprite = Sprite.Create(newIcon, new Rect(0, 0, newIcon.width, newIcon.height), new Vector2(0f, 0f));
                SaveProfileIcon();
            }
        }

        public void SaveProfileIcon()
        {
            // The icon file is always <id>.png inside the project folder, so a new icon replaces
            // the previous one, and profileImagePath is pointed at that name.
            string path = System.IO.Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", project.id,
                project.id + ".png");
            project.profileImagePath = project.id + ".png";
            if (!File.Exists(path))
            {
                using(FileStream fs = File.Create(path))
                {

                }
            }

            // The PNG is encoded from the sprite currently shown, so ChangeProjectProfile must
            // have set it. Unity needs the texture to be readable for EncodeToPNG.
            byte[] bytes = projectProfile.sprite.texture.EncodeToPNG();
            File.WriteAllBytes(path, bytes);
            // project.xml is written after profileImagePath changes so that the setter's loader
            // finds the new file next time.
            SerialisationManager.Save(System.IO.Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", project.id, "project.xml"), project);
            QuitEdit();
        }

        public void AbortEdit()
        {
        // Reloads the image stored on disk, or hides it, then closes the edit panel.
        if (project.profileImagePath == "")
            {
                projectProfile.color = Color.clear;
            }
            else
            {
                // This path is built from the project id, like the loader and SaveProfileIcon.
                string path = System.IO.Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", project.id,
                    project.profileImagePath);

                if (File.Exists(path))
                {
                    Texture2D buffer;
                    {
                        var fileData = File.ReadAllBytes(path);
                        buffer = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                        buffer.LoadImage(fileData);
                    }
                    projectProfile.color = Color.white;
                    float ratio = (float)buffer.width / (float)buffer.height;
                    // Unlike ChangeProjectProfile, the height always follows the width here: a
                    // 300x150 file in a 100-wide box becomes 100x50.
                    projectProfile.rectTransform.sizeDelta = new Vector2(projectProfile.rectTransform.rect.width, projectProfile.rectTransform.rect.width / ratio);
                    projectProfile.sprite = Sprite.Create(buffer, new Rect(0, 0, buffer.width, buffer.height), new Vector2(0, 0));
                }
                else
                {
                    projectProfile.color = Color.clear;
                }
            }
            QuitEdit();
        }

        public void Delete()
        {
            // The first callback runs on confirmation and the second, empty one on cancel.
            ModalManager.Alert(() => //YesAction
            {
                // Deletion runs inside the loading callback, so the loading screen shows first. It
                // is hidden again only from DeleteProject's completion callback.
                LoadingManager.Instance.SetLoadingStatus(true, () =>
                {
                    DeSelect();
                    ProjectManager.Instance.DeleteProject(project.id, () =>
                    {
                        LoadingManager.Instance.SetLoadingStatus(false);
                    });
                });
            },
            () => //NoAction
            {
            },
            GameManager.Instance.GetTextForKey("AL_project_deletion_title"),
            GameManager.Instance.GetTextForKey("AL_project_deletion_desc"),
            GameManager.Instance.GetTextForKey("ED_delete").ToUpper(),
            GameManager.Instance.GetTextForKey("GE_cancel").ToUpper());
        }

        public void Export()
        {
            // The first action shares online: it builds the archive, passes its path to the
            // sharing service, then deletes the local archive. The second exports to a user-chosen
            // file and shows a success toast. internetIsAvailable is handed to the dialog as-is.
            ModalManager.Question(
                GameManager.Instance.GetTextForKey("PR_export_title"),
                GameManager.Instance.GetTextForKey("PR_export_desc"),
                GameManager.Instance.GetTextForKey("PR_export_online").ToUpper(),
                GameManager.Instance.GetTextForKey("PR_export_offline").ToUpper(),
                () =>
                {
                    string path = BuildZipProject(System.IO.Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", project.id), project);
                    ApiServices.Instance.ShareComicProject(project, path);
                    File.Delete(path);
                },
                () =>
                {
                    Action callback = () =>
                    {
                        ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_project_export_success"), ToastManager.ToastStyle.Classic);
                    };
                    ExportLocalFile(project, callback);
                }, ApiServices.Instance.internetIsAvailable, true);
        }

        public static void ExportLocalFile(ComicData project, Action callback = null)
        {
            // All the work runs inside the loading-status callback, after the loading screen is
            // requested.
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                // The suggested file name comes from the project name, made valid for the file
                // system, plus the .pelvotix extension.
                string path = ExportManager.MakeValidFileName(project.name) + ".pelvotix";
                string projetPath = ProjectItem.BuildZipProject(System.IO.Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", project.id), project);
                // A null path means the project folder was missing, so only the loading screen is
                // hidden.
                if(projetPath != null)
                {
                    // The save panel is asynchronous, so the loading screen is hidden right after
                    // it opens, before the user chooses. A null path or one without the .pelvotix
                    // extension skips the callback and leaves the archive in the export directory.
                    SFB.StandaloneFileBrowser.SaveFilePanelAsync("Sauvegarder le projet", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), path, new[] { new SFB.ExtensionFilter("PELVOTIX Files", new string[] { "pelvotix" }) }, (pathToSave) =>
                    {
                        if (pathToSave != null && System.IO.Path.GetExtension(pathToSave) == ".pelvotix")
                        {
                            // File.Move throws when the target exists, so a file already at the
                            // chosen path is removed first.
                            if (File.Exists(pathToSave)) File.Delete(pathToSave);
                            File.Move(projetPath, pathToSave);
                            callback?.Invoke();
                        }
                    });
                    LoadingManager.Instance.SetLoadingStatus(false);
                }
                else LoadingManager.Instance.SetLoadingStatus(false);
            });
        }

        /// <summary>
        /// filePath is the project folder. With characters, a copy is staged in
        /// &lt;export&gt;/&lt;id&gt;, replacing any older copy there, and each character known to
        /// CharacterManager is copied into its Characters subfolder. Unknown ids are only logged,
        /// so two ids with one known leave one entry in Characters. Without characters the live
        /// project folder is zipped directly.
        /// </summary>
        public static string BuildZipProject(string filePath, ComicData project)
        {
            string dir = "";
            if (project.charactersId != null && project.charactersId.Count != 0)
            {
                dir = System.IO.Path.Combine(UserManager.Instance.GetUserExportDirectory(), project.id);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);

                dir = FileBrowserHelpers.CreateFolderInDirectory(UserManager.Instance.GetUserExportDirectory(), project.id);
                FileBrowserHelpers.CopyDirectory(filePath, dir);
                string charas = FileBrowserHelpers.CreateFolderInDirectory(dir, "Characters");
                foreach (Guid id in project.charactersId)
                {
                    if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(id))
                    {
                        CharacterManager.Instance.CopyCharacterInDirectory(id, charas);
                    }
                    else Debug.Log("char id invalid: " + id);
                }
                // The staging folder replaces the source so that ZipProject archives it instead of
                // the live folder.
                filePath = dir;
            }

            string filepath = ZipProject(filePath, project);

            // The staging copy is removed once the archive exists. The archive sits beside it as
            // <id>.pelvotix, so it survives.
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                Directory.Delete(dir, true);

            return filepath;
        }

        /// <summary>
        /// Returns null without writing anything if the source folder is missing, otherwise the
        /// path &lt;export&gt;/&lt;id&gt;.pelvotix.
        /// </summary>
        public static string ZipProject(string filePath, ComicData project)
        {
            if (!Directory.Exists(filePath))
                return null;

            //Adding empty files because ZipFile do not see empty directories
            foreach (var directory in Directory.GetDirectories(filePath, "*", SearchOption.AllDirectories).Where(path => IsEmptyRecursive(path)).ToArray())
            {
                // The empty directories are collected with ToArray before any file is created, so
                // the new files don't change the selection. A directory holding only an empty
                // subdirectory is not itself empty; the inner one gets the file, which keeps the
                // whole chain. When the live project folder is zipped, these files remain in it.
                File.Create(System.IO.Path.Combine(directory, "emptyfile.txt")).Dispose();
            }
            
            // The archive name depends only on the project id, so exporting the same project again
            // replaces the earlier archive.
            string zipPath = System.IO.Path.Combine(UserManager.Instance.GetUserExportDirectory(), project.id);
            if (File.Exists(System.IO.Path.Combine(zipPath + ".pelvotix")))
            {
                File.Delete(System.IO.Path.Combine(zipPath + ".pelvotix"));
            }
            // The archive is written as .zip first and then renamed, so the caller receives a path
            // ending in ".pelvotix". Any earlier .pelvotix for this project id is removed
            // beforehand, because File.Move throws if the target exists.
            Archiver.Compress(filePath, System.IO.Path.Combine(zipPath + ".zip"), true);
            File.Move(System.IO.Path.Combine(zipPath + ".zip"), System.IO.Path.Combine(zipPath + ".pelvotix"));
            File.Delete(System.IO.Path.Combine(zipPath + ".zip"));
            
            return System.IO.Path.Combine(zipPath + ".pelvotix");
        }

        /// <summary>
        /// True when the directory has no files or subdirectories directly inside it; nested
        /// contents are not looked at.
        /// </summary>
        static bool IsEmptyRecursive(string path)
        {
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }
    }
}
