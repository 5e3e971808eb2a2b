/*
 * Imports a shared project, either from bytes downloaded from the API or from a .pelvotix file
 * picked in a native dialog. Both paths place the archive at Import/temp_import.zip under the
 * active user folder, then importProject unpacks it into Import/temp_project. A comic is
 * recognised by project.xml and an avatar by avatarProject.xml; the project id is replaced if it
 * is unusable or already taken. The unpacked folder is then moved to Projects/<id>. Because the
 * temporary names are fixed, each import reuses and cleans up the same locations.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using PELVOTIX.Serialization;
using SFB;
using SimpleFileBrowser;
using System.IO;
using UnityEngine;
using PELVOTIX.Avatar;
using System;
using PELVOTIX;

public class ImportProject : MonoBehaviour
{

	public void ImportModal()
	{
		// The online button opens the code entry modal and the offline button opens the local file
		// picker; the online option depends on the last connectivity result.
		ModalManager.Question
		(
			 GameManager.Instance.GetTextForKey("PR_import_title"),
			 GameManager.Instance.GetTextForKey("PR_import_desc"),
			 GameManager.Instance.GetTextForKey("PR_import_online").ToUpper(),
			 GameManager.Instance.GetTextForKey("PR_import_offline").ToUpper(),
			 () =>
			 {
				 ModalManager.ImportProject("");
			 },
			 () =>
			 {
				 importLocalProject();
			 },
			  ApiServices.Instance.internetIsAvailable,
			  true
		 );
	}

	/// <summary>
	/// Turns loading on; importProject turns it off when it finishes.
	/// </summary>
	public static void importProjectFromAPI(byte[] project)
	{
		LoadingManager.Instance.SetLoadingStatus(true);
		if (!Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Import")))
		{
			Directory.CreateDirectory(Path.Combine(UserManager.Instance.ActiveUserPath, "Import"));
		}

		// File.Create overwrites any earlier temporary archive.
		using (var fs = File.Create(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_import.zip")))
		{
			fs.Write(project, 0, project.Length);
		}
		importProject();
	}
	void importLocalProject()
	{
		string[] paths = StandaloneFileBrowser.OpenFilePanel("Projet à récupérer", GameManager.RootPath, new[] { new ExtensionFilter("PELVOTIX Files", "pelvotix") }, false);
		if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
		{
			LoadingManager.Instance.SetLoadingStatus(true);
			if (!Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Import")))
			{
				Directory.CreateDirectory(Path.Combine(UserManager.Instance.ActiveUserPath, "Import"));
			}
			// File.Copy without overwrite throws if the destination exists, so a leftover archive
			// is deleted first.
			if (File.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_import.zip")))
			{
				File.Delete(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_import.zip"));
			}
			File.Copy(paths[0], Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_import.zip"));
			importProject();
			LoadingManager.Instance.SetLoadingStatus(false);
		}
	}


	/// <summary>
	/// Shows the SimpleFileBrowser load dialog, limited to .pelvotix files, with loading turned on
	/// while it is open; the callback receives the chosen paths, or null on cancel.
	/// </summary>
	void importDialog(Action<string[]> callback)
	{
		LoadingManager.Instance.SetLoadingStatus(true);
		string path = null;
		FileBrowser.SetFilters(false, new FileBrowser.Filter("Pelvotix project", ".pelvotix"));
		FileBrowser.SetDefaultFilter("Pelvotix project");
		Action<string[]> positiveCallback = new Action<string[]>((paths) =>
		{
			LoadingManager.Instance.SetLoadingStatus(false);
			callback(paths);
		});
		Action negativeCallback = new Action(() =>
		{
			LoadingManager.Instance.SetLoadingStatus(false);
			callback(null);
		});
		FileBrowser.ShowLoadDialog(new FileBrowser.OnSuccess((paths) => { positiveCallback(paths); }),
								   new FileBrowser.OnCancel(() => { negativeCallback(); }),
						FileBrowser.PickMode.Files, false, path, null, "Load", "Select");
	}

	private static void importProject()
	{
		// A leftover temp_project is removed recursively so that files from an earlier import do
		// not mix with this one.
		if (Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project")))
		{
			Directory.Delete(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project"), true);
		}
		Directory.CreateDirectory(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project"));

		LightBuzz.Archiver.Archiver.Decompress(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_import.zip"), Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project"), false);

		// No project.xml means the archive is treated as an avatar project.
		if (File.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project", "project.xml")))
		{
			SerialisationManager.LoadProject(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project", "project.xml"), out ComicData comicData);
			// A new id is generated when the stored id is not a safe single folder name or when
			// Projects already has a folder with that id, so Directory.Move below gets a free
			// target.
			if (!isValidProjectId(comicData.id) || Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", comicData.id)))
			{
				comicData.id = getNewIdProject();
			}
			// Marks the project as downloaded and stamps the local save time before writing the
			// XML back.
			comicData.downloadProject = true;
			comicData.lastSaved = System.DateTime.Now.ToString();
			SerialisationManager.Save<ComicData>(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project", "project.xml"), comicData);
			if (Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project", "Characters")))
			{
				string[] sourceCharaFiles = Directory.GetFiles(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project", "Characters"));
				string[] destCharaFiles = Directory.GetFiles(CharacterManager.Instance.characterPath);
				foreach (string file in sourceCharaFiles)
				{
					string path = Path.Combine(CharacterManager.Instance.characterPath, Path.GetFileName(file));
					// For example, an incoming hero.xml is moved in directly when none exists;
					// otherwise the existing file becomes "hero.xml odlVersion", replacing any
					// earlier backup, and the incoming file takes its name.
					if (!File.Exists(path))
					{
						File.Move(file, path);
					}
					else
					{
						if (File.Exists(path + " odlVersion"))
						{
							File.Delete(path + " odlVersion");
						}
						File.Move(path, path + " odlVersion");
						File.Move(file, path);
					}
				}
			}
			Directory.Move(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project"), Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", comicData.id));
		}
		else
		{
			SerialisationManager.LoadAvatarData(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project", "avatarProject.xml"), out AvatarData avatarData);
			if (!isValidProjectId(avatarData.id) || Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", avatarData.id)))
			{
				avatarData.id = getNewIdProject();
			}
			avatarData.downloadProject = true;
			avatarData.lastSaved = System.DateTime.Now.ToString();
			SerialisationManager.Save<AvatarData>(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project", "avatarProject.xml"), avatarData);
			Directory.Move(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_project"), Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", avatarData.id));
		}
		// The archive is removed only after a successful move; an exception earlier leaves it and
		// temp_project in place.
		File.Delete(Path.Combine(UserManager.Instance.ActiveUserPath, "Import", "temp_import.zip"));
		ProjectManager.Instance.UpdateAvailableProjects();
		LoadingManager.Instance.SetLoadingStatus(false);
	}

	private static bool isValidProjectId(string id)
	{
		// Rejects empty ids and the names "." and ".." so that the id always names a real child
		// folder of Projects.
		if (string.IsNullOrEmpty(id) || id == "." || id == "..")
		{
			return false;
		}
		if (id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
		{
			return false;
		}
		// Also rejects both separator characters, so an id such as "../x" cannot point outside
		// Projects.
		return id.IndexOf(Path.DirectorySeparatorChar) < 0 && id.IndexOf(Path.AltDirectorySeparatorChar) < 0;
	}

	static string getNewIdProject()
	{
		// Uses the first six characters of a new GUID string, for example "3f2a9c" from
		// "3f2a9c1e-…", and draws again while a Projects folder with that name exists.
		string newId = System.Guid.NewGuid().ToString().Substring(0, 6);
		if (Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", newId)))
		{
			return getNewIdProject();
		}
		else
		{
			return newId;
		}
	}

	void DeleteDirectory(string target_dir)
	{
		string[] files = Directory.GetFiles(target_dir);
		string[] dirs = Directory.GetDirectories(target_dir);

		foreach (string file in files)
		{
			// Attributes are reset first because File.Delete fails on read-only files.
			File.SetAttributes(file, FileAttributes.Normal);
			File.Delete(file);
		}

		foreach (string dir in dirs)
		{
			DeleteDirectory(dir);
		}

		// Subfolders and files have already been removed, so the non-recursive delete only removes
		// the now empty folder.
		Directory.Delete(target_dir, false);
	}
}
