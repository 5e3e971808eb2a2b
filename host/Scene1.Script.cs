/*
 * Builds the scripting and character screens of scene 1 by creating GameObjects, attaching
 * components, filling their fields through Set and binding their UI events. Build1_Script makes
 * two parallel scripting setups, one for the scripting step and one inside an inactive holder that
 * a PreLoadedModalSpawner shows from the ScriptTools panel during page and project edition. In
 * each setup, a page manager is linked to a case manager, and a factory receives the page, case
 * and bubble prefabs. Build1_ScriptCharacters builds the characters step, the character creation
 * modal, a second preloaded modal holding the character sheets, and a hidden record beside the
 * export manager's page renderer. It finds ScriptTools by name, so it relies on Build1_Script
 * having run first. The helpers below build the prefabs, and ScriptAction binds listeners to
 * methods looked up by name while the scene is built.
 */
using System;
using PELVOTIX.Navigation;
using PELVOTIX.Scripting;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Scene 1, Script area: the scripting step (ScriptingPageManager and its prefabs), the
    /// page editor's script panel (the DisplayScripting family), the characters
    /// step (AvailableCharacterEditor, CharacterEditor, CharacterImagePicker, CharacterCreationPanel)
    /// and the page editor's character sheets (AvailableCharacterDisplay, CharacterRecord).
    /// </summary>
    public static partial class Scenes
    {
        static void Build1_Script(Settings settings)
        {
            // The scripting step: page tabs, the selected page's frames, and the buttons the scene wires.
            var step = Mask(Panel<StepElement>("ScriptPanel", Wiring.Canvas), StateManager.ProjectCreationStep.SCRIPTING).gameObject;
            var pages = Wiring.Add<ScriptingPageManager>("ScriptPages", step.transform);
            var cases = Wiring.Add<ScriptingCaseManager>("ScriptCases", step.transform);
            // ScriptLayout anchors at the top left and negates y, so the cases column at y 60 sits
            // directly under the 60-unit-tall row of page tabs.
            ScriptLayout<HorizontalLayoutGroup>(pages.gameObject, 0, 0, 1920, 60);
            ScriptLayout<VerticalLayoutGroup>(cases.gameObject, 0, 60, 1920, 1000);
            Set(pages, "caseManager", cases);
            ScriptButton("AddPage", step.transform, pages.AddNewPage);
            ScriptButton("AddCase", step.transform, cases.AddNewCase);
            // The ExportScriptingButton sits on the step object itself, and the new ExportScript
            // child button forwards its clicks to it.
            ScriptButton("ExportScript", step.transform, step.AddComponent<ExportScriptingButton>().OnClick);
            var factory = Get<ScriptingFactory>();
            var page = ScriptPage<ScriptingPage>("ScriptingPage");
            // The same page prefab goes to both the page manager and the factory, so both work
            // from one tab design.
            Set(pages, "pagePrefab", page);
            Set(factory, "pagePrefab", page);
            Set(factory, "casePrefab", ScriptCase<ScriptingCase, ScriptingBubbleManager>("ScriptingCase"));
            Set(factory, "bubblePrefab", ScriptBubble<ScriptingBubble>("ScriptingBubble"));

            // The page editor's script panel: a preloaded modal, out of the scene until its button shows it.
            var holder = Wiring.Add("ScriptPanelHolder", null);
            // Deactivating the holder keeps the panel and everything built under it inactive in
            // the hierarchy. The panel's own active flag stays on, and its CanvasGroup is what the
            // factory and the spawner receive.
            holder.SetActive(false);
            var panel = Wiring.Add("DisplayScriptingPanel", holder.transform, typeof(CanvasGroup));
            var dpages = Wiring.Add<DisplayScriptingPageManager>("Pages", panel.transform);
            var dcases = Wiring.Add<DisplayScriptingCaseManager>("Cases", panel.transform);
            ScriptLayout<HorizontalLayoutGroup>(dpages.gameObject, 0, 0, 1400, 60);
            ScriptLayout<VerticalLayoutGroup>(dcases.gameObject, 0, 60, 1400, 600);
            Set(dpages, "caseManager", dcases);
            ScriptButton("AddPage", panel.transform, dpages.AddNewPage);
            ScriptButton("AddCase", panel.transform, dcases.AddNewCase);
            ScriptButton("ExportScript", panel.transform, panel.AddComponent<ExportScriptingButton>().OnClick);
            var dfactory = Get<DisplayScriptingFactory>();
            var dpage = ScriptPage<DisplayScriptingPage>("DisplayScriptingPage");
            Set(dpages, "pagePrefab", dpage);
            Set(dfactory, "pagePrefab", dpage);
            Set(dfactory, "casePrefab", ScriptCase<DisplayScriptingCase, DisplayScriptingBubbleManager>("DisplayScriptingCase"));
            var dbubble = ScriptBubble<DisplayScriptingBubble>("DisplayScriptingBubble");
            // Unlike ScriptingBubble, the display bubble also gets an Image and a BubblePreview
            // prefab of its own.
            dbubble.gameObject.AddComponent<Image>();
            Set(dbubble, "bubblePreviewPrefab", Wiring.Prefab("BubblePreview", typeof(Image)));
            Set(dfactory, "bubblePrefab", dbubble);
            Set(dfactory, "canvas", panel.GetComponent<CanvasGroup>());
            // Build1_ScriptCharacters later finds this panel by its name "ScriptTools", so
            // renaming it breaks that lookup.
            var tools = Mask(Panel<StepElement>("ScriptTools", Wiring.Canvas), StateManager.ProjectCreationStep.EDITION_PAGE, StateManager.ProjectCreationStep.EDITION_PROJECT).transform;
            var spawner = Wiring.Add<PreLoadedModalSpawner>("ScriptPanelButton", tools);
            Set(spawner, "PreloadedModal", panel.GetComponent<CanvasGroup>());
            // Passing the spawner's GameObject puts the Button on that object, and the name and
            // null parent arguments go unused.
            ScriptButton(spawner.name, null, spawner.ShowModal, spawner.gameObject);
        }

        static void Build1_ScriptCharacters(Settings settings)
        {
            // The characters step: the project's characters, the sheet of the selected one, its portrait, and the creation modal.
            var step = Mask(Panel<StepElement>("CharactersPanel", Wiring.Canvas), StateManager.ProjectCreationStep.CHARACTERS_CREATION, StateManager.ProjectCreationStep.NEW_CHARACTER).gameObject;
            // Get returns an existing AvailableCharacterEditor; the list, the sheet and the item
            // prefab are stored on it here.
            var editors = Get<AvailableCharacterEditor>();
            var list = ScriptLayout<HorizontalLayoutGroup>(Wiring.Add("CharacterList", step.transform), 0, 0, 1920, 130);
            Set(editors, "characterPanel", list);
            // editable is true, so every field and slider of this sheet calls its update method
            // when its value changes.
            var editor = CharacterSheet<CharacterEditor>("CharacterEditor", step.transform, true);
            Set(editors, "editor", editor);
            var item = Wiring.Prefab("CharacterItem", typeof(CharacterItem));
            CharacterIcon(item, "Highlight", typeof(CanvasGroup));
            Set(editors, "characterItemPrefab", item.GetComponent<CharacterItem>());
            var picker = Wiring.Add<CharacterImagePicker>("CharacterImagePicker", step.transform);
            // This depends on CharacterSheet naming its portrait child "CharacterProfile". With
            // another name, Find returns null and the GetComponent call throws.
            Set(picker, "imageSlot", editor.transform.Find("CharacterProfile").GetComponent<Image>());
            Set(picker, "editor", editor);
            ScriptButton("ImportPortrait", picker.transform, picker.FindNewImage);
            ScriptButton("DrawPortrait", picker.transform, picker.OpenCharacterEditor);
            ScriptButton("ConfirmEdition", step.transform, Wiring.Add<ConfirmEditionButton>("ConfirmEditionButton", step.transform).ConfirmEdition);

            var modal = Wiring.Prefab("CharacterCreationPanel", typeof(CharacterCreationPanel));
            var creation = modal.GetComponent<CharacterCreationPanel>();
            Set(creation, "newCharacterButton", Wiring.Add<Button>("NewCharacter", modal.transform));
            var existing = Wiring.Add<Toggle>("ExistingCharacters", modal.transform);
            // The toggle passes its bool to CharacterSelectionMode, and availableCharacterButton
            // is built as a child of the toggle.
            existing.onValueChanged.AddListener(creation.CharacterSelectionMode);
            Set(creation, "availableCharacterButton", Wiring.Add<Button>("availableCharacterButton", existing.transform));
            var group = Wiring.Add("CharacterSelection", modal.transform, typeof(CanvasGroup));
            Set(creation, "characterSelectionGroup", group.GetComponent<CanvasGroup>());
            Set(creation, "content", ScriptLayout<HorizontalLayoutGroup>(Wiring.Add("Content", group.transform), 0, 0, 1400, 130));
            var import = Wiring.Prefab("ImportCharacterItem", typeof(ImportCharacterItem));
            // The highlight field name "highLight" must match ImportCharacterItem's field exactly.
            // CharacterIcon gives this type the CanvasGroup rather than the GameObject.
            CharacterIcon(import, "highLight", typeof(CanvasGroup));
            Set(creation, "characterIcon", import.GetComponent<ImportCharacterItem>());
            var spawner = Wiring.Add<ModalSpawner>("AddCharacter", step.transform);
            // This spawner receives the modal prefab itself, while the preloaded spawners receive
            // a CanvasGroup already in the scene.
            Set(spawner, "ProjectModalContent", modal);
            ScriptButton(spawner.name, null, spawner.ShowModal, spawner.gameObject);

            // The page editor's character sheets: a preloaded modal out of the scene until its button shows it.
            var holder = Wiring.Add("CharacterSheetsHolder", null);
            holder.SetActive(false);
            var panel = Wiring.Add("CharacterSheetsPanel", holder.transform, typeof(CanvasGroup));
            var display = Get<AvailableCharacterDisplay>();
            // Reparenting with worldPositionStays false keeps the display's local position,
            // rotation and scale under the panel.
            display.transform.SetParent(panel.transform, false);
            Set(display, "characterPanel", ScriptLayout<HorizontalLayoutGroup>(Wiring.Add("CharacterList", panel.transform), 0, 0, 1920, 130));
            Set(display, "editor", CharacterSheet<CharacterRecord>("CharacterRecord", panel.transform, false));
            var displayItem = Wiring.Prefab("CharacterItemDisplay", typeof(CharacterItemDisplay));
            CharacterIcon(displayItem, "Highlight", typeof(CanvasGroup));
            Set(display, "CharacterItemDisplayPrefab", displayItem.GetComponent<CharacterItemDisplay>());
            // GameObject.Find only returns active objects, so ScriptTools must exist and be active
            // here; otherwise the .transform access throws.
            var sheets = Wiring.Add<PreLoadedModalSpawner>("CharacterSheetsButton", GameObject.Find("ScriptTools").transform);
            Set(sheets, "PreloadedModal", panel.GetComponent<CanvasGroup>());
            ScriptButton(sheets.name, null, sheets.ShowModal, sheets.gameObject);

            // The sheet that ExportManager renders to PDF: its own record, hidden in its viewport beside its page.
            var record = CharacterSheet<CharacterRecord>("CharacterRecord", Get<PELVOTIX.Utilities.Export.ExportManager>().GetComponentInChildren<PELVOTIX.Editor.Disposition.PageRenderer>(true).transform.parent, false);
            record.gameObject.SetActive(false);
        }

        /// <summary>A character sheet (CharacterEditor or CharacterRecord): its fields, sliders, portrait, canvas group and export button.</summary>
        static T CharacterSheet<T>(string name, Transform parent, bool editable) where T : Component
        {
            // Every sheet gets thirteen text fields, four sliders, a portrait, a CanvasGroup and
            // an export button. The two tuple lists decide which fields exist.
            var sheet = Wiring.Add<T>(name, parent);
            // Each pair names a field on T and its update method. The method is bound by name only
            // when editable is true, so a method name with no match throws when an editable sheet
            // is built.
            foreach (var (field, update) in new[] { ("nameField", "UpdateName"), ("sexeField", "UpdateGender"), ("ageField", "UpdateAge"), ("originField", "UpdateOrigin"),
                ("physicField", "UpdatePhysic"), ("likeField", "UpdateLike"), ("dislikeField", "UpdateDislike"), ("passionField", "UpdatePassion"), ("pastField", "Updatepast"),
                ("futureField", "UpdateFuture"), ("strengthField", "UpdateStrength"), ("weaknessField", "UpdateWeakpoint"), ("relationField", "UpdateRelation") })
            {
                var input = Wiring.Add<InputField>(field, sheet.transform);
                // Read-only sheets still get the inputs assigned, but no edit reaches the sheet.
                if (editable) input.onValueChanged.AddListener(ScriptAction<string>(sheet, update));
                Set(sheet, field, input);
            }
            foreach (var (field, update) in new[] { ("meaniness", "UpdateMeaniness"), ("intelligence", "UpdateIntelligence"), ("bravitude", "UpdateBravitude"), ("selfishness", "UpdateSelfishness") })
            {
                var slider = Wiring.Add<Slider>(field, sheet.transform);
                // Together with the default minimum of 0 and whole numbers, the slider takes the
                // eleven values 0 to 10 and passes them as floats.
                Set(slider, "m_MaxValue", 10f);
                Set(slider, "m_WholeNumbers", true);
                if (editable) slider.onValueChanged.AddListener(ScriptAction<float>(sheet, update));
                Set(sheet, field, slider);
            }
            Set(sheet, "CharacterProfile", Wiring.Add<Image>("CharacterProfile", sheet.transform));
            Set(sheet, "canvasGroup", sheet.gameObject.AddComponent<CanvasGroup>());
            ScriptButton("ExportSheet", sheet.transform, ScriptAction(sheet, "Export"));
            // Only read-only sheets add their (sheet, "selectedCharacterItem") pair to
            // Wiring.LeftEmpty; editable sheets never do.
            if (!editable) Wiring.LeftEmpty.Add((sheet, "selectedCharacterItem"));
            return sheet;
        }

        /// <summary>A character icon prefab: its picture, its name, and its highlight.</summary>
        static void CharacterIcon(GameObject item, string highlight, Type highlightType)
        {
            // Index 0 is always the object's Transform, so index 1 is the first component added
            // after it, here the item type the prefab was created with.
            var c = item.GetComponents<Component>()[1];
            Set(c, "icon", Wiring.Add<Image>("icon", item.transform));
            Set(c, "characterName", Wiring.Add<Text>("characterName", item.transform));
            var h = Wiring.Add(highlight, item.transform, highlightType);
            // For example, CharacterItem gets the Highlight GameObject, while ImportCharacterItem
            // with a CanvasGroup highlight gets that CanvasGroup instead.
            Set(c, highlight, highlightType == typeof(CanvasGroup) && c is ImportCharacterItem ? (object)h.GetComponent<CanvasGroup>() : h);
            ScriptSize(item, 130, 130);
        }

        /// <summary>
        /// Anchors and pivot go to the top left and y is negated, so a positive y moves the group
        /// down. For example, (0, 60) becomes anchoredPosition (0, -60).
        /// </summary>
        static T ScriptLayout<T>(GameObject go, float x, float y, float w, float h) where T : LayoutGroup
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, -y);
            var group = go.AddComponent<T>();
            // With force-expand off, children keep the sizes that ScriptSize gave them instead of
            // stretching to fill the group.
            if (group is HorizontalOrVerticalLayoutGroup hv) hv.childForceExpandWidth = hv.childForceExpandHeight = false;
            return group;
        }

        /// <summary>A button whose onClick the scene wired to the given method.</summary>
        static Button ScriptButton(string name, Transform parent, UnityAction onClick, GameObject on = null)
        {
            // When on is given, name and parent are ignored and the Button goes on that existing
            // object.
            var button = (on ?? Wiring.Add(name, parent)).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>A page tab prefab: a button selecting it, and a selected and a deselected look, each with its label.</summary>
        static T ScriptPage<T>(string name) where T : Component
        {
            var go = Wiring.Prefab(name, typeof(T), typeof(Button));
            var page = go.GetComponent<T>();
            Set(page, "selected", Wiring.Add("selected", go.transform, typeof(Text)));
            Set(page, "deselected", Wiring.Add("deselected", go.transform, typeof(Text)));
            // Select is looked up on the page component's type when this prefab is built.
            go.GetComponent<Button>().onClick.AddListener(ScriptAction(page, "Select"));
            ScriptSize(go, 160, 60);
            return page;
        }

        /// <summary>A frame prefab: label, description field, delete button, and its bubble rows before an add button.</summary>
        static T ScriptCase<T, TBubbles>(string name) where T : Component where TBubbles : Component
        {
            var go = Wiring.Prefab(name, typeof(T));
            var frame = go.GetComponent<T>();
            Set(frame, "label", Wiring.Add<Text>("label", go.transform));
            var description = Wiring.Add<InputField>("description", go.transform);
            description.onValueChanged.AddListener(ScriptAction<string>(frame, "OnUpdateText"));
            Set(frame, "description", description);
            var bubbles = Wiring.Add<TBubbles>("bubbles", go.transform);
            // The rows start 40 units down, under the label, and are 200 tall, which fills the
            // 1400 by 240 frame set below.
            ScriptLayout<VerticalLayoutGroup>(bubbles.gameObject, 0, 40, 1400, 200);
            // As a child of the bubbles object, the add button is placed by the vertical layout
            // together with the bubble rows.
            ScriptButton("AddBubble", bubbles.transform, ScriptAction(bubbles, "AddNewBubble"));
            Set(frame, "bubbleManager", bubbles);
            ScriptButton("Delete", go.transform, ScriptAction(frame, "Delete"));
            ScriptSize(go, 1400, 240);
            return frame;
        }

        /// <summary>A bubble row prefab: label, text field, speaking-character dropdown, delete button.</summary>
        static T ScriptBubble<T>(string name) where T : Component
        {
            var go = Wiring.Prefab(name, typeof(T));
            var bubble = go.GetComponent<T>();
            Set(bubble, "label", Wiring.Add<Text>("label", go.transform));
            var text = Wiring.Add<InputField>("text", go.transform);
            text.onValueChanged.AddListener(ScriptAction<string>(bubble, "OnUpdateText"));
            Set(bubble, "text", text);
            var dropdown = Wiring.Add<Dropdown>("dropdown", go.transform);
            // The dropdown reports the index of the chosen option as an int, which
            // OnUpdateCharacter receives.
            dropdown.onValueChanged.AddListener(ScriptAction<int>(bubble, "OnUpdateCharacter"));
            // Setting captionText lets the dropdown show the chosen option's text on this child.
            dropdown.captionText = Wiring.Add<Text>("caption", dropdown.transform);
            Set(bubble, "dropdown", dropdown);
            ScriptButton("Delete", go.transform, ScriptAction(bubble, "Delete"));
            ScriptSize(go, 1400, 40);
            return bubble;
        }

        /// <summary>
        /// Delegate.CreateDelegate binds an instance method of that name on the target's runtime
        /// type. It throws ArgumentException when no method matches the signature: no parameters
        /// here, or one parameter of type A below.
        /// </summary>
        static UnityAction ScriptAction(object target, string method) => (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method);
        static UnityAction<A> ScriptAction<A>(object target, string method) => (UnityAction<A>)Delegate.CreateDelegate(typeof(UnityAction<A>), target, method);

        /// <summary>
        /// Unlike ScriptLayout, this sets only the anchors and size, leaving the pivot and position
        /// for the parent layout group to handle.
        /// </summary>
        static void ScriptSize(GameObject go, float w, float h)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(w, h);
        }
    }
}
