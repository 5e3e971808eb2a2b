/*
 * Keeps an in-memory map from character id to CharacterData for the active user. The map is backed
 * by one XML file per character in the user's Characters folder, named by the id in "N" format,
 * plus an optional PNG portrait with the same base name. When a user is chosen or changed,
 * ChangeUser makes sure the folder exists and rebuilds the map in a coroutine behind the loading
 * screen; a synchronous rebuild runs after adding a character and when a lookup misses. Saving,
 * adding and copying write straight to those files. Listeners learn of rebuilds through the static
 * OnCharactersAvailableUpdated event and of newly written characters through OnCharacteradded.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.UI;
using SimpleFileBrowser;


namespace PELVOTIX.Navigation
{
    public class CharacterManager : MonoBehaviour
    {
        [SerializeField]
        public String characterPath
        {
            get
            {
                // Recomputed on every read from the active user's path, so it follows user
                // switches with nothing cached; an active path of "<user>" yields
                // "<user>/Characters".
                return Path.Combine(UserManager.Instance.ActiveUserPath, "Characters");
            }
            private set
            {
            }
        }

        static CharacterManager instance;
        bool isInitialised = false;
        public static CharacterManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CharacterManager();
                }

                return instance;
            }
        }

        [SerializeField]
        private Dictionary<Guid, CharacterData> availableCharacters = new Dictionary<Guid, CharacterData>();
        [SerializeField]
        private List<String> DebugCharactersIds = new List<string>();
            // Displaying values in inspector


        #region Delegates

        public delegate void CharacterEvent(CharacterData c);

        public delegate void charactersAvailableEvent();
        /// <summary>
        /// Static, so any object can listen for rebuilds without holding a reference to the
        /// manager.
        /// </summary>
        public static event charactersAvailableEvent OnCharactersAvailableUpdated;

        /// <summary>
        /// Invoked only by AddNewAvailableCharacter, and only when it actually writes a new file.
        /// </summary>
        public CharacterEvent OnCharacteradded;
    
    #endregion
        /// <summary>
        /// The first instance to wake becomes the shared instance; on any later copy, only this
        /// component is removed.
        /// </summary>
        private void Awake()
        {
            if (instance==null)
            {
                instance=this; 
            }
            else
            {
                DestroyImmediate(this);
            }
        }
        /// <summary>
        /// Both user events route to ChangeUser, so the first choice and every later switch reload
        /// the character list the same way.
        /// </summary>
        void Start()
        {
            um = UserManager.Instance;
            UserManager.OnFirstUserChosen += ChangeUser;
            UserManager.OnUserChanged += ChangeUser;
        }


        void Update()
        {
            // For Debug purpose
            DebugCharactersIds = new List<string>();
            foreach (KeyValuePair<Guid, CharacterData> character in availableCharacters)
            {
                DebugCharactersIds.Add(character.Key.ToString());
            }
        }

        /// <summary>
        /// Synchronous rebuild that reads every XML file in characterPath on the calling frame.
        /// DirectoryInfo.GetFiles throws if the folder is missing, which is why ChangeUser creates
        /// the folder first. The update event fires only after the whole folder has loaded.
        /// </summary>
        void UpdateAvailableCharacters()
        {
            availableCharacters = new Dictionary<Guid, CharacterData>();
            // build availables 
            var info = new DirectoryInfo(this.characterPath);
            FileInfo[] files = info.GetFiles();
            if(files.Length != 0)
            {
                //there are files
                foreach (FileInfo file in files)
                {
                    // The comparison is case-sensitive, so a file ending in ".XML" is skipped, as
                    // are the PNG portraits in the same folder.
                    if (file.Extension == ".xml")
                    {
                        CharacterData tmpCharacterData = new CharacterData();
                        SerialisationManager.Load<CharacterData>(file.FullName, out tmpCharacterData);
                        // Dictionary.Add throws if two files hold the same id, which ends the
                        // rebuild before the event is raised.
                        availableCharacters.Add(tmpCharacterData.id, tmpCharacterData);
                    }
                }
            }

            //else there are no files, BZZ

            if (OnCharactersAvailableUpdated != null)
            {
                OnCharactersAvailableUpdated();
            }
        }

        /// <summary>
        /// Same rebuild as UpdateAvailableCharacters, but it yields one frame after each XML file,
        /// so a folder of 5 characters takes at least 5 frames and the loading screen can keep
        /// drawing.
        /// </summary>
        IEnumerator UpdateAvailableCharactersAsync(Action Callback = null)
        {
            availableCharacters = new Dictionary<Guid, CharacterData>();
            // build availables 
            var info = new DirectoryInfo(this.characterPath);
            FileInfo[] files = info.GetFiles();
            if (files.Length != 0)
            {
                //there are files
                foreach (FileInfo file in files)
                {
                    if (file.Extension == ".xml")
                    {
                        CharacterData tmpCharacterData = new CharacterData();
                        SerialisationManager.Load<CharacterData>(file.FullName, out tmpCharacterData);
                        availableCharacters.Add(tmpCharacterData.id, tmpCharacterData);
                        // Only loaded XML files cost a frame; skipped files do not yield.
                        yield return null;
                    }
                }
            }
            //else there are no files, BZZ

            Callback?.Invoke();

            // Callback runs before listeners hear of the update, so in ChangeUser the loading
            // screen is already switched off when they react.
            if (OnCharactersAvailableUpdated != null)
            {
                OnCharactersAvailableUpdated();
            }

                     yield return null;
        }

        // If oldId character is here, saves newValue where oldId character was, with updated data
        public void SaveCharacter(Guid oldId, CharacterData newValue)
        {
            // An unknown oldId makes the call do nothing; no file is written and the map is
            // unchanged.
            if (availableCharacters.ContainsKey(oldId))
            {
                // Same name: the entry is replaced and the file named after newValue.id is
                // rewritten, with no event. In both branches the map entry stays under oldId.
                if (availableCharacters[oldId].name == newValue.name)
                {
                    availableCharacters[oldId] = newValue;
                    SerialisationManager.Save<CharacterData>(Path.Combine(this.characterPath, newValue.id.ToString("N") + ".xml"), newValue);
                }
                else
                {
                    // Name changed: the old XML file named by oldId is deleted, the new one is
                    // written under newValue.id, and listeners are told so lists can show the new
                    // name.
                    availableCharacters[oldId] = newValue;
                    File.Delete(Path.Combine(this.characterPath, oldId.ToString("N") + ".xml"));
                    SerialisationManager.Save<CharacterData>(Path.Combine(this.characterPath, newValue.id.ToString("N") + ".xml"), newValue);
                    if (OnCharactersAvailableUpdated != null)
                    {
                        OnCharactersAvailableUpdated();
                    }
                }

            }
        }

        /// <summary>
        /// Writes the character's XML into pathDirectory and copies its portrait only if a PNG
        /// exists. An unknown id does nothing.
        /// </summary>
        public void CopyCharacterInDirectory(Guid id, string pathDirectory)
        {
            if (availableCharacters.ContainsKey(id))
                {
                    SerialisationManager.Save<CharacterData>(Path.Combine(pathDirectory, availableCharacters[id].id.ToString("N") + ".xml"), availableCharacters[id]);
                    if (File.Exists(Path.Combine(this.characterPath, availableCharacters[id].id.ToString("N") + ".png")))
                    {
                        // File.Copy is called without overwrite, so it throws if the target
                        // directory already holds that PNG.
                        File.Copy(Path.Combine(this.characterPath, availableCharacters[id].id.ToString("N") + ".png"), Path.Combine(pathDirectory, availableCharacters[id].id.ToString("N") + ".png"));
                    }

                }
        }

        /// <summary>
        /// saves a picture and associates it to a known character
        /// </summary>
        /// <param name="CharacterId">the id of the character</param>
        /// <param name="pic">the picture</param>
        public void SaveProfilePic(Guid CharacterId, Texture2D pic)
        {
            // Stores the portrait as "<id N>.png" beside the XML file and replaces any earlier
            // bytes.
            byte[] bytes = pic.EncodeToPNG();
            string filePath = Path.Combine(this.characterPath, CharacterId.ToString("N") + ".png");
            if (!File.Exists(filePath))
            {
                File.Create(filePath).Close();
            }
            File.WriteAllBytes(filePath, bytes);
        }
        /// <summary>
        /// Returns null when no PNG exists for the id; otherwise the bytes are decoded through
        /// FileImportManager with bilinear filtering.
        /// </summary>
        public Texture2D GetProfilePic(Guid CharacterId)
        {
            if (File.Exists(Path.Combine(this.characterPath, CharacterId.ToString("N") + ".png")))
            {
                return FileImportManager.instance.Convert(System.IO.File.ReadAllBytes(Path.Combine(this.characterPath, CharacterId.ToString("N") + ".png")), constraint: false, bilinear: true);              
            }
            return null;
        }

       /// <summary>
       /// A new id is registered with the active project first. A file on disk is then written only
       /// if none exists yet, and OnCharacteradded fires only in that case.
       /// </summary>
       public void AddNewAvailableCharacter(CharacterData newChar)
        {
            if(!availableCharacters.ContainsKey(newChar.id))
            {
                ProjectManager.Instance.AddCharacterToActiveProject(newChar.id);

                string savePath = Path.Combine(this.characterPath, newChar.id.ToString("N") + ".xml");
                if (!File.Exists(savePath))
                {
                    SerialisationManager.Save<CharacterData>(savePath, newChar);
                    if (OnCharacteradded != null)
                    {
                        OnCharacteradded(newChar);
                    }
                }
            }
            // Runs for known and new ids alike, so every call rereads the whole folder and raises
            // OnCharactersAvailableUpdated.
            UpdateAvailableCharacters();
        }

        /// <summary>
        /// Hands out the current dictionary itself; a later rebuild assigns a new one, so a
        /// reference held by a caller keeps the older contents.
        /// </summary>
        public Dictionary<Guid, CharacterData> GetAvailableCharacters()
        {
            return availableCharacters;
        }

        /// <summary>
        /// Looks in the cached map first; on a miss it rereads the folder synchronously and tries
        /// once more. It returns null, and logs the id, if the character is still not found.
        /// </summary>
        public CharacterData FindCharacterFromId(Guid CharacterId)
        {
            CharacterData targetCharacter = null;
            bool targetExists = availableCharacters.TryGetValue(CharacterId, out targetCharacter);
            if (availableCharacters == null || !targetExists)
            {
                UpdateAvailableCharacters();
                if (availableCharacters != null && availableCharacters.Count >0)
                {
                    availableCharacters.TryGetValue(CharacterId, out targetCharacter);
                }
            }
            if (targetCharacter==null)
            {
                Debug.Log("id invalid: " + CharacterId);
            }
            

            return targetCharacter;

        }

        UserManager um;
    /// <summary>
    /// Entry point for user switches, subscribed in Start. It needs a user with a non-empty name;
    /// otherwise it returns before touching the folder or the map.
    /// </summary>
    public void ChangeUser(UserData newUser)
    {
        DateTime currentDateTime = DateTime.Now;
        if (!isInitialised)
        {
            isInitialised = true;
        }
       
        UserData user = newUser;
        if (user == null || user.name == "")
        {
            return;
        }
 

        // Needed before any rebuild, because GetFiles on a missing folder throws.
        if (!Directory.Exists(characterPath))
        {
            Directory.CreateDirectory(characterPath);
        }

        // The rebuild coroutine is started from the loading-screen callback, and its completion
        // callback hides the loading screen once all files are read.
        LoadingManager.Instance.SetLoadingStatus(true, () => {
            StartCoroutine(UpdateAvailableCharactersAsync(()=> {
                LoadingManager.Instance.SetLoadingStatus(false);
            }));                
        });
    }


    }
}
