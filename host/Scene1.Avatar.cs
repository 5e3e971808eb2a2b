using PELVOTIX.Avatar;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace Host
{
    /// <summary>
    /// Scene 1's avatar objects: AvatarManager's colour palette, the avatar editor modal prefab
    /// shared by every ShowAvatarModal, the "create an avatar" card, the avatar characters panel (poses
    /// as project images), the project list's avatar items and the profile picture's avatar editor.
    /// </summary>
    public static partial class Scenes
    {
        static readonly string[] PaletteColors = { "Red #C03030", "Blue #3050C0", "Green #30A050", "Yellow #E0B040", "Brown #6B3E26", "Purple #8040A0" };
        static readonly string[] SkinColors = { "Tan #D08B5B", "Light #F2C8A0", "Brown #8D5524", "Dark #5C3A21" };

        static GameObject avatarModal;

        static void Build1_Avatar(Settings settings)
        {
            var palette = Palette<AvatarColorPallet>("ColorPalette", null, PaletteColors);
            palette.transform.SetParent(null, false);
            StandIn.Player.MakePrefab(palette.gameObject);
            Set(Get<AvatarManager>(), "colorPallets", new System.Collections.Generic.List<AvatarColorPallet> { palette });
            var modal = avatarModal = AvatarModal();

            // New avatar: a name and a create button (CreateAvatarCharacterButton with its ShowAvatarModal).
            var create = Wiring.Add("CreateAvatar", null, typeof(CreateAvatarCharacterButton));
            Set(create.GetComponent<CreateAvatarCharacterButton>(), "field", Wiring.Add<InputField>("AvatarNameField", create.transform));
            Set(create.GetComponent<CreateAvatarCharacterButton>(), "createButton", Wiring.Add<Button>("CreateAvatarButton", create.transform));
            AvatarModalOn(create, modal);

            // The avatar characters panel: each avatar with its poses, sent to the project images or deleted.
            var panel = Wiring.Add("AvatarCharacters", null, typeof(CanvasGroup), typeof(AvatarCharactersDisplay));
            panel.GetComponent<CanvasGroup>().alpha = 0;
            panel.GetComponent<CanvasGroup>().interactable = panel.GetComponent<CanvasGroup>().blocksRaycasts = false;
            var display = panel.GetComponent<AvatarCharactersDisplay>();
            var spawner = Wiring.Add("ShowAvatarCharacters", null, typeof(Button), typeof(PreLoadedModalSpawner)).GetComponent<PreLoadedModalSpawner>();
            Set(spawner, "PreloadedModal", panel.GetComponent<CanvasGroup>());
            spawner.GetComponent<Button>().onClick.AddListener(spawner.ShowModal);
            var fill = Wiring.Add("AvatarList", panel.transform);
            Set(display, "PanelToFill", fill);
            Set(display, "ContentToFill", fill.transform);
            var select = Wiring.Add<Button>("UseAvatarPoses", panel.transform);
            var delete = Wiring.Add<Button>("DeleteAvatarPoses", panel.transform);
            select.onClick.AddListener(display.SendSelectedAsset);
            delete.onClick.AddListener(display.DeleteSelectedAsset);
            Set(display, "selectButton", select);
            Set(display, "deleteButton", delete);

            var character = Wiring.Prefab("AvatarCharacter", typeof(AvatarCharacterItem));
            var characterItem = character.GetComponent<AvatarCharacterItem>();
            AvatarModalOn(character, modal);
            Set(characterItem, "AvatarName", Wiring.Add<Text>("AvatarName", character.transform));
            Set(characterItem, "Content", (RectTransform)Wiring.Add("Poses", character.transform).transform);
            Wiring.Add<Button>("AddPose", character.transform).onClick.AddListener(characterItem.AddNewPose);
            var pose = Wiring.Prefab("AvatarPose", typeof(Image), typeof(AvatarCharacterIconButton));
            Set(pose.GetComponent<AvatarCharacterIconButton>(), "AvatarIcon", pose.GetComponent<Image>());
            Set(pose.GetComponent<AvatarCharacterIconButton>(), "highlight", Wiring.Add<CanvasGroup>("Highlight", pose.transform));
            pose.GetComponentInChildren<CanvasGroup>().alpha = 0;
            Set(characterItem, "PosePrefab", pose.GetComponent<AvatarCharacterIconButton>());
            Set(display, "AvatarItemPrefab", character);
        }

        /// <summary>
        /// After Build1_Users (name order), on its panels: the avatar creation card goes to the project
        /// list's avatar tab, its avatar items get the avatar editor and their buttons (edit, delete,
        /// export); the user creation and edition panels get the avatar editor for the profile picture.
        /// </summary>
        static void Build1_UsersAvatar(Settings settings)
        {
            var display = Get<ProjectsDisplay>();
            Commands.Find("CreateAvatar").transform.SetParent(Commands.Find("AvatarsPanel").transform, false);
            foreach (var field in new[] { "AvatarItemPrefab", "AvatarShortItemPrefab" })
            {
                var item = (GameObject)typeof(ProjectsDisplay).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(display);
                var projectItem = item.GetComponent<AvatarProjectItem>();
                AvatarModalOn(item, avatarModal);
                Set(projectItem, "AvatarIcon", Wiring.Add<Image>("AvatarIcon", item.transform));
                Wiring.Add<Button>("EditAvatar", item.transform).onClick.AddListener(projectItem.EditAvatarProject);
                Wiring.Add<Button>("DeleteAvatar", item.transform).onClick.AddListener(projectItem.Delete);
                Wiring.Add<Button>("ExportAvatar", item.transform).onClick.AddListener(projectItem.Export);
            }
            foreach (var panel in new Component[] { Get<UserCreator>(), Get<UserEditor>() })
            {
                AvatarModalOn(panel.gameObject, avatarModal);
                var show = panel.GetComponent<ShowAvatarModal>();
                Set(show, "userImagePicker", panel.GetComponentInChildren<UserImagePicker>());
                Set(show, panel is UserCreator ? "userCreator" : "userEditor", panel);
                Wiring.Add<Button>("AvatarButton", panel.transform).onClick.AddListener(panel is UserCreator ? show.CreattHeadAvatarProfil : show.EditHeadAvatarProfil);
            }
        }

        /// <summary>
        /// The avatar editor modal: the editor (head canvas with the head parts, the body parts, one
        /// scale per mode) and its menu (skin and pose palettes, one part menu per body part, save).
        /// </summary>
        static GameObject AvatarModal()
        {
            var modal = Wiring.Prefab("AvatarModal");
            var editorGo = Rect(Wiring.Add("AvatarEditor", modal.transform, typeof(AvatarEditor)), 200, 300, 0, 0, 0.5f);
            var editor = editorGo.GetComponent<AvatarEditor>();
            var headCanvas = Rect(Wiring.Add("HeadCanvas", editorGo.transform), 100, 100, 0, 0);
            Set(editor, "headCanvas", headCanvas.transform);
            foreach (var part in new[] { "head", "face", "facialHair", "accessory" })
                Set(editor, part, Rect(Wiring.Add(char.ToUpper(part[0]) + part.Substring(1), headCanvas.transform, typeof(AvatarAnatomyItem)), 100, 100, 0, 0).GetComponent<AvatarAnatomyItem>());
            foreach (var (part, height) in new[] { ("chest", 180), ("sittingPose", 200), ("standingPose", 230) })
                Set(editor, part, Rect(Wiring.Add(char.ToUpper(part[0]) + part.Substring(1), editorGo.transform, typeof(AvatarAnatomyItem)), 200, height, 0, 0).GetComponent<AvatarAnatomyItem>());
            // Where the head canvas sits, and at which scale, in each mode.
            var scales = Wiring.Add("ModeScales", editorGo.transform);
            scales.SetActive(false);
            foreach (var (mode, scale, x, y) in new[] { ("head", 2f, 0, 50), ("chest", 1f, 50, 170), ("sittingPose", 0.8f, 60, 175), ("standingPose", 0.6f, 70, 205) })
            {
                var rt = Rect(Wiring.Add(mode + "ModeScale", scales.transform), 100, 100, x, y).transform;
                rt.localScale = new Vector3(scale, scale, 1);
                Set(editor, mode + "ModeScale", rt);
            }

            var menuGo = Wiring.Add("AvatarMenu", modal.transform, typeof(AvatarEditorMenuUI));
            var menu = menuGo.GetComponent<AvatarEditorMenuUI>();
            Set(editor, "avatarEditorUI", menu);
            Set(menu, "skinColorPallet", Palette<AvatarSkinColorPallet>("SkinPalette", menuGo.transform, SkinColors));
            var poses = Wiring.Add("PosePalette", menuGo.transform, typeof(AvatarPalletOpButton));
            Set(menu, "posePallet", poses.GetComponent<AvatarPalletOpButton>());
            foreach (var mode in new[] { "HeadMode", "ChestMode", "SittingMode", "StandingMode" })
                OptionButton<AvatarOptionBouton>(mode, poses.transform, Color.white);
            poses.transform.Find("HeadMode").GetComponent<Button>().onClick.AddListener(editor.SwitchHeadEditor);
            poses.transform.Find("SittingMode").GetComponent<Button>().onClick.AddListener(editor.SwitchPoseEditor);
            // ChestMode and StandingMode call AvatarEditor.SwitchBodyActif with the part's name (a string
            // argument, which prefab listeners here cannot hold): `call AvatarEditor AvatarEditor.SwitchBodyActif Chest`.
            // The part menus already in the modal, taken in body part order (head parts, then body parts).
            foreach (var (content, parts) in new[] { ("HeadElementContent", new[] { "Head", "Face", "Accessory", "FacialHair" }), ("BodyElementContent", new[] { "Chest", "SittingPose", "StandingPose" }) })
            {
                var contentGo = Wiring.Add(content, menuGo.transform);
                Set(menu, content, contentGo);
                foreach (var part in parts)
                {
                    var partMenu = Wiring.Add(part + "Menu", contentGo.transform, typeof(AvatarAnatomyItemMenu));
                    var buttons = Wiring.Add("Assets", partMenu.transform);
                    for (int i = 1; i <= 3; i++) OptionButton<AvatarAssetButton>("Asset" + i, buttons.transform, Color.white);
                    var colors = Wiring.Add("Colors", partMenu.transform);
                    for (int i = 1; i <= 2; i++) Palette<AvatarColorPallet>("Colors" + i, colors.transform, PaletteColors);
                    Set(partMenu.GetComponent<AvatarAnatomyItemMenu>(), "buttonParent", buttons);
                    Set(partMenu.GetComponent<AvatarAnatomyItemMenu>(), "colorPalletParent", colors);
                }
            }
            Wiring.Add<Button>("SaveAvatar", modal.transform).onClick.AddListener(editor.EndAvatarEditor);
            Wiring.Add<Button>("CloseAvatar", modal.transform).onClick.AddListener(editor.DismissAvatarModal);
            return modal;
        }

        /// <summary>A ShowAvatarModal with the avatar modal prefab, its optional user panels left empty.</summary>
        static void AvatarModalOn(GameObject go, GameObject modal)
        {
            var show = go.GetComponent<ShowAvatarModal>() ?? go.AddComponent<ShowAvatarModal>();
            Set(show, "AvatarModalPrefab", modal);
            foreach (var field in new[] { "userEditor", "userCreator", "userImagePicker" }) Wiring.LeftEmpty.Add((show, field));
        }

        /// <summary>A palette of colour buttons ("Name #hex": a ProceduralImage of that colour with an outline).</summary>
        static T Palette<T>(string name, Transform parent, string[] colors) where T : AvatarColorPallet
        {
            var go = Rect(Wiring.Add(name, parent, typeof(T)), 300, 40, 0, 0);
            foreach (var c in colors)
            {
                ColorUtility.TryParseHtmlString(c.Split(' ')[1], out var color);
                OptionButton<AvatarColorButton>(c.Split(' ')[0], go.transform, color);
            }
            return go.GetComponent<T>();
        }

        static void OptionButton<T>(string name, Transform parent, Color color) where T : AvatarOptionBouton
        {
            var go = Wiring.Add(name, parent, typeof(ProceduralImage), typeof(Button), typeof(T));
            go.GetComponent<ProceduralImage>().color = color;
            go.GetComponent<T>().SetOutlineBouton(Wiring.Add<ProceduralImage>("Outline", go.transform));
        }

        /// <summary>A rect of the given size whose anchors and pivot sit at (anchor, anchor), placed at (x, y).</summary>
        static GameObject Rect(GameObject go, float width, float height, float x, float y, float anchor = 0)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(anchor, anchor);
            rt.sizeDelta = new Vector2(width, height);
            rt.anchoredPosition = new Vector2(x, y);
            return go;
        }
    }
}
