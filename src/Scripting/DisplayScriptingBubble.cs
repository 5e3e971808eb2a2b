/*
 * One editable row of a frame's script: a numbered label, a text field and a character dropdown,
 * all bound to a BubbleScript. The dropdown is rebuilt from the active project's characters and
 * refreshed whenever the character lists change; index 0 is a placeholder for no character, and
 * index i maps to characters[i - 1]. The row can also be dragged onto a page frame, where it
 * becomes a text item carrying the field's text. The owning manager hydrates the row and registers
 * its delete callback.
 */
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Utilities;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;


namespace PELVOTIX.Scripting {
    public class DisplayScriptingBubble : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {

        [SerializeField]
        private Text label;
        [SerializeField]
        private InputField text;
        [SerializeField]
        private Dropdown dropdown;
        private BubbleScript bubbleData;
        [SerializeField]
        private GameObject bubblePreviewPrefab;
        /// <summary>
        /// Shared by every bubble row and created on the first drag, so only one preview exists at
        /// a time.
        /// </summary>
        private static GameObject bubblepreview;

        private Action<DisplayScriptingBubble> OnDelete;

        private List<CharacterData> characters;

        private void Awake() {
            // These handlers are removed in OnDestroy so the static events do not call destroyed
            // rows.
            AvailableCharacterDisplay.OnCharacterListChanged += InitDropDown;
            CharacterManager.OnCharactersAvailableUpdated += InitDropDown;
            InitDropDown();
        }

        private void OnDestroy() {
            AvailableCharacterDisplay.OnCharacterListChanged -= InitDropDown;
            CharacterManager.OnCharactersAvailableUpdated -= InitDropDown;
        }

        public void InitDropDown() {
            // If the project or the character manager is not available yet, the previous options
            // stay and the dropdown is only hidden.
            if (ProjectManager.Instance != null && ProjectManager.Instance.activeComicProject != null && CharacterManager.Instance != null) {
                characters = new List<CharacterData>();
                List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
                options.Add(new Dropdown.OptionData("Personnage"));
                for (int i = 0; i < ProjectManager.Instance.activeComicProject.charactersId.Count; ++i) {
                    // A character id that cannot be found is skipped, keeping characters and
                    // options aligned.
                    CharacterData character = CharacterManager.Instance.FindCharacterFromId(ProjectManager.Instance.activeComicProject.charactersId[i]);
                    if (character == null)
                        continue;
                    characters.Add(character);
                    options.Add(new Dropdown.OptionData((character.name == null) ? "Inconnu" : character.name));
                }

                dropdown.ClearOptions();
                dropdown.AddOptions(options);
            }
            dropdown.Hide();
        }

        public void OnUpdateText(string text) {
            bubbleData.text = text;
        }

        public void OnUpdateCharacter(int charId) {
            bubbleData.idCharacter = RetrieveGuidFromId(charId);
        }

        /// <summary>
        /// Converts a dropdown index back to a character id: 0 gives Guid.Empty, and 2 gives the id
        /// of characters[1].
        /// </summary>
        private Guid RetrieveGuidFromId(int charId) {
            if (charId == 0)
                return Guid.Empty;
            return characters[charId - 1].id;
        }

        public void OnUpdateId(int id) {
            label.text = GameManager.Instance.GetTextForKey("CP_bubble") + " " + id.ToString() + " :";
            bubbleData.number = id;
        }

        public void Delete() {
            OnDelete(this);
        }

        public void Hydrate(int id, string text, int charId) {
            InitDropDown();
            // Keeps an existing data object and only overwrites its fields.
            if (bubbleData == null) {
                bubbleData = new BubbleScript();
            }
            OnUpdateId(id);
            bubbleData.idCharacter = RetrieveGuidFromId(charId);
            bubbleData.text = text;
        }

        public void SetDeleteCallback(Action<DisplayScriptingBubble> callback) {
            OnDelete = callback;
        }

        /// <summary>
        /// Binds the given object itself, so later edits through OnUpdateText and OnUpdateCharacter
        /// change the caller's BubbleScript directly.
        /// </summary>
        public void Hydrate(BubbleScript b) {
            InitDropDown();
            bubbleData = b;
            OnUpdateId(b.number);
            text.text = b.text;
            dropdown.value = RetrieveCharacterIndexFromGuid(b.idCharacter);
        }

        /// <summary>
        /// Returns the dropdown index for an id: with characters [A, B] and id B it returns 2. An
        /// empty id, an id not in the project, or an id whose character was skipped returns 0.
        /// </summary>
        private int RetrieveCharacterIndexFromGuid(Guid idCharacter) {
            if (ProjectManager.Instance.activeComicProject.charactersId.Contains(idCharacter)) {
                for (int i = 0; i < characters.Count; ++i) {
                    if (characters[i].id == idCharacter) {
                        return i + 1;
                    }
                }
            }
            return 0;
        }

        public BubbleScript Retrieve() {
            return bubbleData;
        }
        #region Drag & Drop
        /// <summary>
        /// Only left-button drags start the preview; the scripting display is hidden for the drag
        /// and shown again if the drop misses.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (bubblepreview == null) {
                bubblepreview = Instantiate(bubblePreviewPrefab);
            }
            bubblepreview.SetActive(true);
            bubblepreview.transform.SetParent(ModalManager.instance.transform);
            bubblepreview.transform.position = eventData.position;
            DisplayScriptingFactory.Display(false);
        }

        public void OnDrag(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            bubblepreview.transform.position = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData) {
            // The drop target is the first CaseContent under the pointer, in the topmost-first
            // order returned by the event system.
            CaseContent zone = GetAssetReceiver(eventData);
            bubblepreview.transform.position = eventData.position;
            if (zone != null) {
                TextItem bubble = ItemWrapperFactory.GetTextItem();
                TextData newText = new TextData();
                newText.text = text.text;
                bubble.SetContent(newText);
                zone.receiveText(bubble);
                

                bubble.transform.position = eventData.position;

                bubble.transform.SetParent(zone.GetContentParent());
                bubble.transform.localScale = Vector3.one;
                // Dividing by the editor zoom keeps the on-screen size fixed: at zoom 2 the local
                // size is 100x35.
                bubble.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 70)/PageEditor.Zoom;
                bubble.gameObject.SetActive(true);
                bubblepreview.transform.position = eventData.position;
                bubblepreview.SetActive(false);
                // A successful drop closes the modal instead of showing the scripting display
                // again, then calls ActionStack.Push.
                ModalManager.DissMissModal();
                ActionStack.Push();
                return;
            }
            bubblepreview.transform.position = eventData.position;
            bubblepreview.SetActive(false);
            DisplayScriptingFactory.Display(true);
        }
        
        private CaseContent GetAssetReceiver(PointerEventData eventData){
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            foreach (var result in results) {
                CaseContent zone = result.gameObject.GetComponent<CaseContent>();
                if (zone != null) {
                    return zone;
                }
            }
            return null;
        }
        #endregion

    }
}
