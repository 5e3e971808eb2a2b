/*
 * Keeps the user profiles stored as folders under RootPath/PELVOTIXProjects/Users and tracks which
 * one is active. Each folder holds name/name.xml and Projects, Import and Export subfolders. The
 * first instance registers in Awake. On mobile it loads or creates a Default user and selects it;
 * elsewhere it scans the folders into availableUsers and leaves no user active. Create, modify and
 * delete change both folders and list and raise OnAvailableUsersUpdated. SelectUser and
 * CloseActiveUser raise the user events and notify ProjectManager.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using PELVOTIX.Serialization;
using System;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
public class UserManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and read through Instance.
    /// </summary>
    private static UserManager instance;
    /// <summary>
    /// Available users
    /// </summary>
    #region Serialization
    [SerializeField] public List<UserData> availableUsers;
    /// <summary>
    /// Null means no user is active. Assign it through ActiveUser so that activeUserPath follows.
    /// </summary>
    [SerializeField] UserData activeUser = null;
    [SerializeField] string usersPath;
    /// <summary>
    /// Updated only when ActiveUser is set to a non-null user, so after CloseActiveUser it still
    /// names the last user's folder.
    /// </summary>
    private string activeUserPath;

//* Events

    /// <summary>
    /// Event for when the user is changed, called after onUserClosed
    /// </summary>
    /// <param name="user">The new avtive user's., After onUserClosed</param>
    public delegate void UserDelegate(UserData user);
    /// <summary>
    /// Event for when another user is chosen while one is open, called after onUserClosed
    /// </summary>
    public static UserDelegate OnUserChanged;
    
    /// <summary>
    /// Event for when the user is changed for the very 1st time 
    /// </summary>
    /// <param name="user">The new avtive user's.</param>
    public static UserDelegate OnFirstUserChosen;

    /// <summary>
    ///  Event for when the user is closed
    /// </summary>
    /// <param name="user">The new avtive user's.</param>
    public static UserDelegate OnUserClosed;

    ///<summary>
    ///Event for when the UserManager got it's avaiblesUser list updated
    ///</summary>
    public static AvaibleUsersDelegate OnAvailableUsersUpdated;
    
    public delegate void AvaibleUsersDelegate();
    
    #endregion

    #region Accessors

    /// <summary>
    /// Null until an Awake has registered an instance.
    /// </summary>
    public static UserManager Instance
    {
        get
        {
            if(instance != null)
                return instance;
            return null;
        }
    }

    private UserManager() { }

    public UserData ActiveUser
    {
        get => activeUser;
        // A non-null user also sets activeUserPath to UsersPath/name, for example Users/Ana; null
        // leaves the old path.
        private set
        {
            activeUser = value;
            if(value != null)
            {
                activeUserPath = Path.Combine(UsersPath, ActiveUser.name);
            }

        }
    }

    public string UsersPath
    {
        get
        {
            return usersPath;
        }
        private set
        {
            usersPath = value;
        }
    }

    public string Root
    {
        get 
        {
            return GameManager.RootPath;
        }
    }

    #endregion
    
    public string ActiveUserPath
    {
        get => activeUserPath;
        private set => activeUserPath = value;
    }
    
//* Unity Lifecycle    

    void Awake()
    {
        // A second copy removes only this component and stops there.
        if(instance == null)
            instance = this;
        else
        {
            DestroyImmediate(this);
            return;
        }

        // Every path built below starts from UsersPath, so it must be set before anything else
        // runs.
        UsersPath = Path.Combine(Root, "PELVOTIXProjects", "Users");

        // Mobile uses a single Default profile, loaded when its folder exists and otherwise
        // created on disk, and selects it in both cases.
        if (GameManager.IsMobileVersion)
        {
            if (Directory.Exists(Path.Combine(UsersPath, "Default")))
            {
                UserData default_user = new UserData();
                SerialisationManager.Load(Path.Combine(UsersPath, "Default", "Default.xml"),
                                          out default_user);
                SelectUser(default_user);
            }
            else
            {
                UserData default_user = new UserData();
                default_user.name = "Default";
                // SelectUser accepts the user only once Default.xml exists, which CreateUserFiles
                // writes only if the Users folder exists.
                CreateUserFiles(default_user);
                SelectUser(default_user);
            }
        }
        else
        {
            // With ActiveUser null, SelectUser later treats the first pick as the first user and
            // raises OnFirstUserChosen.
            UpdateAvailableUsers();
            ActiveUser = null;
        }
    }

//* Serialisation Methods

    public bool NewUser(UserData newUser)
    {
        // Proceeds only when no folder with a matching name.xml exists yet. The user joins the
        // list before its files are written, and false is returned both for an existing profile
        // and for a failed file creation.
        if(!VerifyUser(newUser))
        {
            availableUsers.Add(newUser);
            if(CreateUserFiles(newUser))
            {
                if(OnAvailableUsersUpdated != null) 
                {
                    OnAvailableUsersUpdated();
                }
                return true;
            }
            else
            {
                Debug.Log("User creation failed"); 
            }
            
        }
        return false;
    }

    /// <summary>
    /// Creates each missing part in order: the user folder, name.xml, then the Projects, Import and
    /// Export folders. Existing parts are kept, and an existing xml is not rewritten, so a repeat
    /// call changes nothing. Returns false only when the Users folder itself is missing.
    /// </summary>
    public bool CreateUserFiles(UserData user)
    {
        if (Directory.Exists(UsersPath))// Si le dossier d'upload existe
        {
            if(!Directory.Exists(Path.Combine(UsersPath, user.name))) // Si le dossier utilisateur n'existe pas
            {
                
                Directory.CreateDirectory(Path.Combine(UsersPath, user.name)); //On le crée
            }

            if(!File.Exists(Path.Combine(UsersPath, user.name, user.name + ".xml"))) // Si le fichier utilisateur n'existe pas
            {
                SerialisationManager.Save<UserData>(Path.Combine(UsersPath, user.name, user.name + ".xml"), user); // On le crée
            }
 
            if (!File.Exists(Path.Combine(UsersPath, user.name, "Projects")))// Si le dossier des projets n'existe pas
            {
                Directory.CreateDirectory(Path.Combine(UsersPath, user.name, "Projects")); //On le crée
            }
            

            if (!File.Exists(Path.Combine(UsersPath, user.name, "Import")))// Si le dossier d'import n'existe pas
            {
                Directory.CreateDirectory(Path.Combine(UsersPath, user.name, "Import")); //On le crée
            }
            if (!File.Exists(Path.Combine(UsersPath, user.name, "Export")))// Si le dossier d'export n'existe pas
            {
                Directory.CreateDirectory(Path.Combine(UsersPath, user.name, "Export")); //On le crée
            }
            
            return true;

        }

        return false;
    }

    /// <summary>
    /// Deletes the user from the disk, and removes it from the available users
    /// </summary>
    /// <param name="user"> The user to be removed </param>
    public bool DeleteUser(UserData user)
    {
        // Requires both the folder on disk and membership in the list. Listeners hear of the list
        // change before the whole folder, projects included, is deleted recursively.
        if(Directory.Exists(Path.Combine(UsersPath, user.name)) && availableUsers.Contains(user))
        {
            if(availableUsers.Contains(user))
            {
                availableUsers.Remove(user);
                OnAvailableUsersUpdated?.Invoke();
            }
            Directory.Delete(Path.Combine(UsersPath, user.name), true);
            return true;
        }
        ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_deletion_failed"), ToastManager.ToastStyle.Classic);
        return false;
    }

    /// <summary>
    /// Returns false when oldValue is not listed, when a folder already exists for a new name, or
    /// when the old folder is missing. On success the list slot is replaced and listeners are
    /// notified. The old PNG is always deleted; UserEditor writes a new one after a successful
    /// call.
    /// </summary>
    public bool ModifyUser(UserData oldValue, UserData newValue)
    {
        if(availableUsers.Contains(oldValue))
        {
            int index = availableUsers.FindIndex((UserData user) =>{ return user == oldValue;});

            // With the same name, name.xml is overwritten in place and ActiveUser keeps pointing
            // at the old object.
            if(oldValue.name == newValue.name)//Le nom est le même
            {
                SerialisationManager.Save<UserData>(Path.Combine(UsersPath, oldValue.name, oldValue.name + ".xml"), newValue);
                if(File.Exists(Path.Combine(UsersPath, oldValue.name, oldValue.name + ".png")))
                {
                    File.Delete(Path.Combine(UsersPath, oldValue.name, oldValue.name + ".png"));
                }

                availableUsers[index] = newValue;
                if(!(OnAvailableUsersUpdated is null))
                    OnAvailableUsersUpdated();
                return true;
            }
            else // Le nom a changé
            {
                

                // A rename never merges into an existing folder; it fails instead.
                if(Directory.Exists(Path.Combine(UsersPath, newValue.name)))//Si le dossier de la nouvelle valeur existe déjà
                {
                    Debug.Log("New value file exist");
                    return false;
                }
                else
                {
                    
                    if (Directory.Exists(Path.Combine(UsersPath, oldValue.name)))
                    {
                        if(File.Exists(Path.Combine(UsersPath, oldValue.name, oldValue.name + ".xml")))
                        {
                            File.Delete(Path.Combine(UsersPath, oldValue.name, oldValue.name + ".xml"));

                        }
                        if(File.Exists(Path.Combine(UsersPath, oldValue.name, oldValue.name + ".png")))
                        {
                            File.Delete(Path.Combine(UsersPath, oldValue.name, oldValue.name + ".png"));
                        }
                        // The new xml is written into the old folder before the move. For example,
                        // renaming Ana to Bea turns Users/Ana/Ana.xml into Users/Bea/Bea.xml, and
                        // the projects move with the folder.
                        SerialisationManager.Save<UserData>(Path.Combine(UsersPath, oldValue.name, newValue.name + ".xml"), newValue);
                        if(!Directory.Exists(Path.Combine(UsersPath, newValue.name)))
                        {
                            Directory.Move(Path.Combine(UsersPath, oldValue.name),
                                        Path.Combine(UsersPath, newValue.name));
                        }

                        // Going through the ActiveUser setter recomputes activeUserPath for the
                        // renamed folder.
                        if(activeUser == oldValue)
                            ActiveUser = newValue;
                        availableUsers[index] = newValue;
                        if(!(OnAvailableUsersUpdated is null))
                            OnAvailableUsersUpdated();
                        return true;
                    }
                }
            }
            
            
        }
        return false;
    }


    /// <summary>
    /// Updates availaibleUsers with the current Users' files
    /// Timestamp - 23/05/2019/14:52
    /// </summary>
    private void UpdateAvailableUsers()
    {
        // Rebuilds the list from scratch, creating the Users folder first if it is absent. Every
        // subfolder holding a file named after the folder plus ".xml" is loaded. For example,
        // Users/Ana/Ana.xml is loaded, while Users/Tmp without Tmp.xml is logged and skipped.
        availableUsers = new List<UserData>();
        if(!Directory.Exists(UsersPath))
            Directory.CreateDirectory(UsersPath);
        DirectoryInfo directoryInfo = new DirectoryInfo(UsersPath);
        var directories = directoryInfo.GetDirectories();
        if(directories.Length > 0)
        {
            foreach(DirectoryInfo directory in directories)
            {
                UserData currentUser = null;
                try
                {
                    if (directory.GetFiles(directory.Name + ".xml").Length > 0)
                    {
                        SerialisationManager.Load<UserData>(directory.GetFiles(directory.Name + ".xml")[0].FullName,
                            out currentUser);
                    }
                    else
                    {
                        Debug.Log("Missing user's " + directory.Name + " file in this folder, skipping...");
                    }
                }
                catch(FileNotFoundException)
                {
                    // A file that disappears between listing and loading skips only that folder.
                    continue;
                }
                // A load that leaves currentUser null adds nothing.
                if(currentUser != null)
                {
                    availableUsers.Add(currentUser);
                }
                
            }
        }

        if(OnAvailableUsersUpdated != null)
        {
            OnAvailableUsersUpdated();
        }
    }

//* Utility Methods
    
    /// <summary>
    /// Selects an user as the ActiveUser
    /// Timestamp - 16/05/2019/08:21
    /// </summary>
    /// <param name="user"> The new user to put in selection </param>
    public void SelectUser(UserData user)
    {
        
        // Ignores any user without a folder and name.xml on disk. With no active user, only
        // OnFirstUserChosen fires. Switching from A to B raises OnUserClosed(A), then calls
        // ProjectManager.ChangeUser(B), then raises OnUserChanged(B).
        if(VerifyUser(user))
        {


            bool isFirstValue = ActiveUser == null;
            if(!isFirstValue)
            {
                OnUserClosed?.Invoke(ActiveUser);
            }

            ActiveUser = user;
            if(ProjectManager.Instance != null)
            {
                ProjectManager.Instance.ChangeUser(ActiveUser);
            }
            
            if(!isFirstValue)
            {
                if(OnUserChanged != null)
                {
                    OnUserChanged(ActiveUser);
                }
            }
            else
            {
                if(OnFirstUserChosen != null)
                {
                    OnFirstUserChosen(ActiveUser);
                }
            }
        }
    }
    public void SwitchUserByName(string name)
    {
        // Takes the first listed user with exactly that name.
        UserData user = availableUsers.Find((x) => {return x.name == name;});
        SelectUser(user);

    }
    private bool VerifyUser(UserData user)
    {
        // Checks only existence on disk; membership in availableUsers is not checked.
        if(Directory.Exists(Path.Combine(UsersPath, user.name)) 
        && File.Exists(Path.Combine(UsersPath, user.name, user.name + ".xml")))
        {
            
            return true; 
        }

        return false;
    }

    public bool IsUserSelected
    {
        get => activeUser != null;
    }

    /// <summary>
    /// Resets the Active User to null, triggers OnUserClosed event
    /// </summary>
    ///
    ///Timestamp - 19/11/20
    public void CloseActiveUser()
    {
        // Closes any open comic project first and then raises OnUserClosed with the outgoing user.
        // It clears the field directly, so the ActiveUser setter and its path update are bypassed.
        if(IsUserSelected)
        {
            if(ProjectManager.Instance.isComicProjectSelected)
            {
                ProjectManager.Instance.CloseActiveProject();
            }
            OnUserClosed?.Invoke(activeUser);
            activeUser = null;
        }
    }

    public string GetUserExportDirectory()
    {
        return GetOrCreateDirectory("Export");
    }

    /// <summary>
    /// Builds from ActiveUserPath, so a user must have been selected. For example, "Export" yields
    /// Users/Ana/Export, created if missing.
    /// </summary>
    public string GetOrCreateDirectory(string name)
    {
        if(!Directory.Exists(Path.Combine(ActiveUserPath,name)))
            Directory.CreateDirectory(Path.Combine(ActiveUserPath,name));
        return Path.Combine(ActiveUserPath,name);
    }
    
    
}
}
