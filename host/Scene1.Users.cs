using System;
using System.Collections.Generic;
using PELVOTIX;
using PELVOTIX.Navigation;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Step = PELVOTIX.Navigation.StateManager.ProjectCreationStep;
using Tab = PELVOTIX.Navigation.StateManager.NavBarTabState;
using UserStep = PELVOTIX.Navigation.UserSelector.UserSelectionStep;
using Format = PELVOTIX.Serialization.ComicData.Format;

namespace Host
{
    /// <summary>
    /// Users and comic projects: the profile screens, the navigation bar and
    /// its tabs, the project list, the creation modal and the steps of each project workflow.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The workflows (UserFlow assets), from ProjectManager.OpenProject and the step users.</summary>
        public static readonly Dictionary<string, Step[]> Flows = new Dictionary<string, Step[]>
        {
            ["creation"] = new[] { Step.NEW_PROJECT, Step.TYPE_OF_PROJECT },
            ["shortFlow"] = new[] { Step.SHORT_FORMAT, Step.CHARACTERS_CREATION, Step.EDITION_PAGE },
            ["longFlow"] = new[] { Step.ANY_FORMAT, Step.CHARACTERS_CREATION, Step.SCRIPTING, Step.COMPOSING, Step.EDITION_PROJECT },
            ["freeFlow"] = new[] { Step.FREE_MODE_SETTINGS, Step.EDITION_PROJECT },
            ["exploreFlow"] = new[] { Step.LONG_FORMAT, Step.COMPOSING, Step.EDITION_PROJECT },
            ["discoveryFlow"] = new[] { Step.SHORT_FORMAT, Step.EDITION_PAGE },
        };

        static GameObject UI(string name, Transform parent, params Type[] types) => Wiring.Add(name, parent, types);

        /// <summary>A button (with its label) whose onClick the scene wired to the given calls.</summary>
        static Button Btn(string name, Transform parent, params UnityAction[] calls)
        {
            // The "Text" child is what callers later find with GetComponentInChildren<Text>().
            // Listeners run in the order given.
            var b = UI(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            UI("Text", b.transform, typeof(Text));
            foreach (var c in calls) b.onClick.AddListener(c);
            return b;
        }

        static T Panel<T>(string name, Transform parent) where T : Component => UI(name, parent, typeof(CanvasGroup), typeof(T)).GetComponent<T>();

        /// <summary>
        /// The list is built from the steps given. With none, the mask is an empty list.
        /// </summary>
        static T Mask<T, TS>(T element, params TS[] mask) where T : Component { Set(element, "mask", new List<TS>(mask)); return element; }

        static Text Label(Transform parent, string key)
        {
            var go = UI("Label", parent, typeof(Text), typeof(LocalizedText));
            Set(go.GetComponent<LocalizedText>(), "key", key);
            return go.GetComponent<Text>();
        }

        static InputField Input(string name, Transform parent)
        {
            var f = UI(name, parent, typeof(Image), typeof(InputField)).GetComponent<InputField>();
            f.placeholder = UI("Placeholder", f.transform, typeof(Text)).GetComponent<Text>();
            // InputField shows typed text only through textComponent, so the Text child is
            // required.
            f.textComponent = UI("Text", f.transform, typeof(Text)).GetComponent<Text>();
            return f;
        }

        /// <summary>A switch (ToggleButton or a subclass) with its slider.</summary>
        static T Switch<T>(string name, Transform parent, UnityAction<bool> onValueChanged) where T : ToggleButton
        {
            var t = UI(name, parent, typeof(T)).GetComponent<T>();
            var slider = UI("Slider", t.transform, typeof(Slider)).GetComponent<Slider>();
            UI("Background", slider.transform, typeof(Image));
            Set(t, "slider", slider);
            // BoolEvent is a non-public nested type reached by reflection. If it is renamed,
            // GetNestedType returns null and CreateInstance throws. If it is not a
            // UnityEvent<bool>, the cast throws.
            var ev = Activator.CreateInstance(typeof(ToggleButton).GetNestedType("BoolEvent", System.Reflection.BindingFlags.NonPublic));
            ((UnityEvent<bool>)ev).AddListener(onValueChanged);
            Set(t, "OnValueChanged", ev);
            return t;
        }

        /// <summary>
        /// BuildModals runs before anything that might open a modal. The overlays are moved last so
        /// that they end up above every panel built here.
        /// </summary>
        static void Build1_Users(Settings settings)
        {
            var canvas = Wiring.Canvas;
            var state = Get<StateManager>();
            var projects = Get<ProjectManager>();
            var selector = Get<UserSelector>();
            foreach (var f in Flows)
            {
                var flow = ScriptableObject.CreateInstance<UserFlow>();
                flow.name = f.Key;
                flow.flow = new List<Step>(f.Value);
                // Each key names its UserFlow and, except "creation", the ProjectManager field it
                // fills. A new key needs a field of the same name.
                if (f.Key == "creation") Set(state, "creation", flow); else Set(projects, f.Key, flow);
            }
            // No project flow until a project opens (the home page).
            Wiring.LeftEmpty.Add((state, "currentProjectFlow"));
            // Resources.Load returns null if the texture is missing, and the user editor then gets
            // no default picture.
            var defaultCharacter = Resources.Load<Texture2D>("Images/DefaultCharacter");

            // The loading overlay: hidden, with its localized message.
            var loading = Get<LoadingManager>().gameObject.AddComponent<CanvasGroup>();
            // Hidden, and clicks pass through it while hidden.
            loading.alpha = 0; loading.interactable = false; loading.blocksRaycasts = false;
            UI("Message", loading.transform, typeof(Text), typeof(LocalizedText));

            BuildModals();
            // Closing a project unfocuses the editor, which locks the properties panel's groups:
            // each needs its header button and content group (unless the editor's area built them).
            var properties = Get<PELVOTIX.Editor.PropertiesPanel>();
            foreach (var field in new[] { "CaseItemList", "CaseBorderProperties", "CaseColor", "CaseMargin" })
            {
                // A destroyed Unity object still passes the "is" test but equals null. Both checks
                // are needed to keep only a live dropdown. GetField returns null if the field is
                // renamed, and GetValue then throws.
                if (typeof(PELVOTIX.Editor.PropertiesPanel).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(properties) is SideBarDropdown d && d != null) continue;
                var dropdown = UI(field, properties.transform, typeof(SideBarDropdown)).GetComponent<SideBarDropdown>();
                Set(dropdown, "header", Btn("Header", dropdown.transform, dropdown.OnClick).transform);
                Set(dropdown, "content", Panel<RectTransform>("Content", dropdown.transform));
                Set(properties, field, dropdown);
            }
            BuildNavBar(state);
            BuildProjectList(state);
            BuildProjectSteps(state, projects);

            // The profile screens, above the application while a user is picked, created or edited.
            var screen = Mask(Panel<UserElement>("UserScreen", canvas), UserStep.FirstCreation, UserStep.Creation, UserStep.Edition,
                UserStep.EditionSingle, UserStep.EditionInApp, UserStep.Selection).transform;
            UI("UserToolTips", screen, typeof(ToolTipStackUser));

            // Shown while picking users and while editing the list.
            var selection = Mask(Panel<UserElement>("UserSelection", screen), UserStep.Selection, UserStep.Edition).transform;
            var display = UI("UserDisplay", selection, typeof(UserDisplay)).GetComponent<UserDisplay>();
            Set(display, "userPanel", UI("Users", display.transform, typeof(HorizontalLayoutGroup)).GetComponent<LayoutGroup>());
            // Pool items are filled while inactive, so their label sits on the item itself.
            var item = Wiring.Prefab("UserItem", typeof(Text), typeof(Button), typeof(UserItem));
            Set(item.GetComponent<UserItem>(), "userDisplay", UI("Icon", item.transform, typeof(Image)).GetComponent<Image>());
            item.GetComponent<Button>().onClick.AddListener(item.GetComponent<UserItem>().SendUser);
            Set(display, "userItemPrefab", item);

            var creator = Mask(Panel<UserElement>("UserCreator", screen), UserStep.FirstCreation, UserStep.Creation).gameObject.AddComponent<UserCreator>();
            // EnterCreationMode runs first, then the creator is reset.
            Btn("NewUserButton", selection, selector.EnterCreationMode, creator.Reset);
            Btn("EditUsersButton", selection, selector.EnterEditionMode);
            Btn("DoneButton", selection, selector.EnterSelectionMode);
            // The variable is reused for the editor's field further down.
            var name = Input("InputName", creator.transform);
            name.onValueChanged.AddListener(creator.UpdateUserName);
            Set(creator, "InputName", name);
            Set(creator, "cgu", Switch<ToggleButton>("CGU", creator.transform, creator.UpdateCGU));
            Set(creator, "iconSlot", IconPicker(creator.transform));
            Set(creator, "userCreationButton", Btn("CreateButton", creator.transform, creator.CreateUser));
            Btn("BackButton", creator.transform, selector.EnterSelectionMode);

            var editor = Mask(Panel<UserElement>("UserEditor", screen), UserStep.EditionSingle, UserStep.EditionInApp).gameObject.AddComponent<UserEditor>();
            name = Input("InputName", editor.transform);
            name.onValueChanged.AddListener(editor.UpdateUserName);
            Set(editor, "InputName", name);
            Set(editor, "iconSlot", IconPicker(editor.transform));
            Set(editor, "defaultTexture", defaultCharacter);
            Set(editor, "userSaveButton", Btn("SaveButton", editor.transform, editor.SaveUser));
            // Only visible at EditionInApp, when the profile is edited from inside the
            // application.
            Btn("SaveCurrentButton", Mask(Panel<UserElement>("InApp", editor.transform), UserStep.EditionInApp).transform, editor.SaveCurrentUser);
            Btn("DeleteButton", editor.transform, editor.AskDelete);
            Btn("BackButton", editor.transform, selector.EnterSelectionMode);

            // The overlays are drawn above everything else.
            foreach (var overlay in new Component[] { Get<ToastManager>(), Get<ModalManager>(), Get<LoadingManager>() }) overlay.transform.SetAsLastSibling();
        }

        /// <summary>The user's picture: an image that a click replaces with an image file from the dialog.</summary>
        static Image IconPicker(Transform parent)
        {
            var go = UI("Icon", parent, typeof(Image), typeof(Button), typeof(UserImagePicker));
            var picker = go.GetComponent<UserImagePicker>();
            Set(picker, "imageSlot", go.GetComponent<Image>());
            Set(picker, "ImageDimmension", 270);
            go.GetComponent<Button>().onClick.AddListener(picker.OnClick);
            return go.GetComponent<Image>();
        }

        /// <summary>The modal containers and the alert and question modals, with their buttons.</summary>
        static void BuildModals()
        {
            var modals = Get<ModalManager>();
            GameObject Container(string name, Type type)
            {
                var go = Wiring.Prefab(name, type);
                // Every container gets a "Wrapper" child as its wrapper field. The full-screen
                // container reuses the SideModal type.
                Set(go.GetComponent(type), "wrapper", UI("Wrapper", go.transform));
                return go;
            }
            Set(modals, "modalPrefab", Container("Modal", typeof(Modal)).GetComponent<Modal>());
            Set(modals, "sideModalPrefab", Container("SideModal", typeof(SideModal)).GetComponent<SideModal>());
            Set(modals, "fullScreenPrefab", Container("FullScreenModal", typeof(SideModal)).GetComponent<SideModal>());
            foreach (var field in new[] { "alertPrefab", "informPrefab" })
            {
                // The alert and inform modals are built the same way; only the prefab name
                // differs.
                var alert = Wiring.Prefab(field == "alertPrefab" ? "AlertModal" : "InformModal", typeof(AlertModal)).GetComponent<AlertModal>();
                var info = Panel<Image>("InfoAlert", alert.transform).transform;
                var check = Panel<Image>("CheckAlert", alert.transform).transform;
                Set(alert, "infoAlert", info.GetComponent<CanvasGroup>());
                Set(alert, "checkAlert", check.GetComponent<CanvasGroup>());
                Set(alert, "title", UI("Title", alert.transform, typeof(Text)).GetComponent<Text>());
                Set(alert, "description", UI("Description", alert.transform, typeof(Text)).GetComponent<Text>());
                // The modal's button fields take the buttons' labels, not the Button components.
                Set(alert, "okButton", Btn("OkButton", info, alert.OnClick).GetComponentInChildren<Text>());
                Set(alert, "continueButton", Btn("ContinueButton", check, alert.OnClick).GetComponentInChildren<Text>());
                Set(alert, "cancelButton", Btn("CancelButton", check, alert.Cancel).GetComponentInChildren<Text>());
                Set(modals, field, alert);
            }
            var question = Wiring.Prefab("QuestionModal", typeof(QuestionModal)).GetComponent<QuestionModal>();
            Set(question, "title", UI("Title", question.transform, typeof(Text)).GetComponent<Text>());
            Set(question, "description", UI("Description", question.transform, typeof(Text)).GetComponent<Text>());
            var b1 = Btn("Button1", question.transform, question.callBack1);
            var b2 = Btn("Button2", question.transform, question.callBack2);
            Set(question, "Button1", b1);
            Set(question, "Button2", b2);
            Set(question, "textBtn1", b1.GetComponentInChildren<Text>());
            Set(question, "textBtn2", b2.GetComponentInChildren<Text>());
            Set(modals, "questionModal", question);
        }

        /// <summary>The top bar: home, tabs, project title, profile menu, language, full screen, tooltips, links, quit.</summary>
        static void BuildNavBar(StateManager state)
        {
            var bar = UI("NavBar", Wiring.Canvas).transform;
            var home = UI("HomeButton", bar, typeof(HomeButton)).GetComponent<HomeButton>();
            Btn("Button", home.transform, home.OnClick);
            // Each tab pairs a name, the NavBarTabState it selects, and the localization key of
            // its label.
            foreach (var (name, tab, key) in new[] { ("ProjectsTab", Tab.OPEN_PROJECT, "EP_my_projects"), ("CreationTab", Tab.CREATE_PROJECT, "EP_new_project"), ("ActiveProjectTab", Tab.ACTIVE_PROJECT, "CP_editor") })
            {
                var nav = UI(name, bar, typeof(Image), typeof(Button), typeof(NavBarButton)).GetComponent<NavBarButton>();
                Set(nav, "tab", tab);
                Set(nav, "icon", UI("Icon", nav.transform, typeof(Image)).GetComponent<Image>());
                Set(nav, "label", Label(nav.transform, key));
                Set(nav, "bar", UI("Bar", nav.transform, typeof(Image)).GetComponent<Image>());
                nav.GetComponent<Button>().onClick.AddListener(nav.OnClick);
            }

            var pb = UI("ProjectBar", bar, typeof(ProjectBar)).GetComponent<ProjectBar>();
            var section = Panel<Image>("TitleSection", pb.transform).transform;
            Set(pb, "titleSection", section.GetComponent<CanvasGroup>());
            Set(pb, "projectTitle", UI("SectionTitle", section, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
            var titled = Panel<Image>("TitleProject", pb.transform).transform;
            Set(pb, "titleProject", titled.GetComponent<CanvasGroup>());
            var input = UI("TitleInput", titled, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            input.textComponent = UI("Text", input.transform, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            input.onSelect.AddListener(_ => pb.OnStartEdit());
            // On end edit, the title is saved before OnEndEdit runs, since listeners run in the
            // order added.
            input.onEndEdit.AddListener(pb.EditProjectTitle);
            input.onEndEdit.AddListener(_ => pb.OnEndEdit());
            Set(pb, "projectTitleInputField", input);
            Set(pb, "placeholder", UI("Title", titled, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
            Set(pb, "projectInfos", UI("Infos", titled, typeof(Text)).GetComponent<Text>());
            var goTo = new List<GameObject>();
            foreach (var (name, step) in new[] { ("CharacterButton", Step.CHARACTERS_CREATION), ("ScriptButton", Step.SCRIPTING) })
            {
                var nav = UI(name, pb.transform, typeof(NavigationButton)).GetComponent<NavigationButton>();
                // ButtonAction is a non-public nested enum. Enum.Parse throws ArgumentException if
                // "GO_TO" is not one of its names.
                Set(nav, "action", Enum.Parse(nav.GetType().GetNestedType("ButtonAction", System.Reflection.BindingFlags.NonPublic), "GO_TO"));
                Set(nav, "targetStep", step);
                Btn("Button", nav.transform, nav.OnClick);
                // The object names double as ProjectBar field names.
                Set(pb, name, nav.gameObject);
            }

            // The profile menu: its panel (at the top right, under the bar) is tagged so that a
            // press inside it keeps it open, and a press elsewhere closes it.
            var dropdown = UI("UserDropdown", bar, typeof(UserDropdown)).GetComponent<UserDropdown>();
            Btn("Button", dropdown.transform, dropdown.Switch);
            var icon = UI("UserIcon", dropdown.transform, typeof(Image)).GetComponent<Image>();
            UI("Image", icon.transform, typeof(Image));
            Set(dropdown, "userIcons", new[] { icon });
            Set(dropdown, "userNameAlt", UI("UserName", dropdown.transform, typeof(Text)).GetComponent<Text>());
            var menu = Rect(UI("ProfileMenu", dropdown.transform, typeof(Image), typeof(CanvasGroup)), 300, 400, 0, -80, 1);
            // Assigning a tag throws unless "UserDropDown" is defined in the project's tags.
            menu.tag = "UserDropDown";
            var group = menu.GetComponent<CanvasGroup>();
            // The menu starts hidden and lets clicks through.
            group.alpha = 0; group.interactable = false; group.blocksRaycasts = false;
            Set(dropdown, "userDisplay", group);
            Btn("ChangeProfileButton", menu.transform, dropdown.ProfileChange);
            Btn("EditProfileButton", menu.transform, dropdown.ProfileEdit);
            Switch<FullScreenButton>("FullScreenButton", menu.transform, _ => { });
            var tips = menu.AddComponent<ToolTipToggle>();
            var tipsButton = Switch<ToolTipToggleButton>("ToolTipButton", menu.transform, tips.ToggleToolTip);
            Set(tipsButton, "label", UI("Label", tipsButton.transform, typeof(Text)).GetComponent<Text>());
            var pedago = UI("PedagoLink", menu.transform, typeof(PedagoLink)).GetComponent<PedagoLink>();
            Btn("Button", pedago.transform, pedago.CallLink);
            var mail = UI("MailTo", menu.transform, typeof(MailTo)).GetComponent<MailTo>();
            Set(mail, "mail", "contact@pelvotix.example");
            Btn("Button", mail.transform, mail.OnClick);
            var quit = UI("QuitButton", menu.transform, typeof(QuitButton)).GetComponent<QuitButton>();
            Btn("Button", quit.transform, quit.OnClick);
            Label(quit.transform, "GE_exit");
            foreach (var (name, language) in new[] { ("LanguageFR", GameManager.Language.FRENCH), ("LanguageEN", GameManager.Language.ENGLISH) })
            {
                var lb = UI(name, menu.transform, typeof(CanvasGroup), typeof(LocalizationButton)).GetComponent<LocalizationButton>();
                Set(lb, "language", language);
                Btn("Button", lb.transform, lb.OnClick);
            }
        }

        /// <summary>The project list (grid or list, comics or avatars, imported only, search) and the new project modal.</summary>
        static void BuildProjectList(StateManager state)
        {
            var panel = Mask(Panel<TabElement>("ProjectsPanel", Wiring.Canvas), Tab.OPEN_PROJECT).transform;
            var display = UI("ProjectsDisplay", panel, typeof(ProjectsDisplay)).GetComponent<ProjectsDisplay>();
            var filter = UI("ProjectFilter", panel, typeof(ProjectFilter)).GetComponent<ProjectFilter>();
            var search = UI("SearchInput", filter.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            // Filters when editing ends, not on each keystroke.
            search.onEndEdit.AddListener(_ => filter.Filter());
            Set(filter, "filterInput", search);
            Set(filter, "display", display);
            // The filter and the display refer to each other.
            Set(display, "searchbar", filter);

            GameObject Item(string name, Type type)
            {
                // The TextMeshProUGUI sits on the item's root. GetComponentInChildren checks the
                // root first, so it returns this one.
                return Wiring.Prefab(name, typeof(TextMeshProUGUI), type);
            }
            var grid = Item("ProjectItem", typeof(ProjectItem));
            var list = Item("ProjectShortItem", typeof(ProjectItem));
            foreach (var p in new[] { grid, list })
            {
                var pi = p.GetComponent<ProjectItem>();
                Set(pi, "projectTitle", p.GetComponentInChildren<TextMeshProUGUI>());
                Set(pi, "editPanel", UI("EditPanel", p.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>());
                var selected = UI("Selected", p.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
                selected.alpha = 0;
                Set(pi, "selected", selected);
                Btn("OpenButton", p.transform, pi.OnClick);
                Btn("EditButton", p.transform, pi.Edit);
                Btn("DeleteButton", p.transform, pi.Delete);
                Btn("ExportButton", p.transform, pi.Export);
                // Found by the name given just above.
                var editPanel = p.transform.Find("EditPanel");
                editPanel.GetComponent<CanvasGroup>().alpha = 0;
                Btn("ThumbnailButton", editPanel, pi.EditProjectProfile);
                Btn("CancelButton", editPanel, pi.AbortEdit);
            }
            Set(display, "projectItemPrefab", grid);
            Set(display, "projectShortItemPrefab", list);
            Set(display, "AvatarItemPrefab", Item("AvatarItem", typeof(AvatarProjectItem)));
            Set(display, "AvatarShortItemPrefab", Item("AvatarShortItem", typeof(AvatarProjectItem)));
            foreach (var p in new[] { "AvatarItem", "AvatarShortItem" })
            {
                // Reads back the prefab just set, through the field named after it, for example
                // "AvatarItemPrefab".
                var a = (GameObject)typeof(ProjectsDisplay).GetField(p + "Prefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(display);
                Set(a.GetComponent<AvatarProjectItem>(), "AvatarName", a.GetComponentInChildren<TextMeshProUGUI>());
            }

            var scroll = UI("ScrollView", panel, typeof(ScrollRect)).GetComponent<ScrollRect>();
            Set(display, "scrollView", scroll);
            foreach (var name in new[] { "ComicsPanel", "AvatarsPanel" })
            {
                var g = Panel<RectTransform>(name, scroll.transform);
                UI("Grid", g, typeof(GridLayoutGroup));
                // Grid is the starting arrangement; List starts inactive.
                UI("List", g, typeof(VerticalLayoutGroup)).SetActive(false);
                Set(display, name, g.GetComponent<CanvasGroup>());
            }
            GameObject Choices(string name, string[] values, UnityAction<string> call, bool withText)
            {
                var go = UI(name, panel);
                foreach (var v in values)
                {
                    var b = UI(v, go.transform, typeof(ProceduralImage), typeof(Button));
                    if (withText) UI("Text", b.transform, typeof(Text));
                    // Each loop pass has its own v, so every button passes its own value, for
                    // example "Grid" or "List".
                    b.GetComponent<Button>().onClick.AddListener(() => call(v));
                }
                return go;
            }
            // The choices reach the display as these exact strings.
            Set(display, "projectTypeFilter", Choices("ProjectTypeFilter", new[] { "History", "Avatar" }, display.displayProjectType, true));
            display.projectTypeDisplay = Choices("ProjectTypeDisplay", new[] { "Grid", "List" }, display.changeDisplayType, false);
            Set(display, "toogleFilterImportedProject", Btn("ImportedFilter", panel, display.toogleDisplayImportedProject).gameObject);
            var info = UI("InfoNewCorpus", panel, typeof(HorizontalLayoutGroup));
            Set(display, "infoNewCorpus", info);
            Set(display, "infoNewCorpusText", UI("Text", info.transform, typeof(Text)).GetComponent<Text>());

            // New project: the creation flow restarts and the name modal opens.
            var content = Wiring.Prefab("NewProjectModal", typeof(CreateProjectButton));
            var create = content.GetComponent<CreateProjectButton>();
            Set(create, "field", Input("ProjectNameInput", content.transform));
            Set(create, "createButton", Btn("CreateProjectButton", content.transform));
            var spawner = UI("NewProjectButton", panel, typeof(Image), typeof(Button), typeof(ModalSpawner)).GetComponent<ModalSpawner>();
            Set(spawner, "ProjectModalContent", content);
            Label(spawner.transform, "EP_new_project");
            // The creation flow is reset before the modal shows, in the order added.
            spawner.GetComponent<Button>().onClick.AddListener(state.ResetCreationFlow);
            spawner.GetComponent<Button>().onClick.AddListener(spawner.ShowModal);
        }

        /// <summary>The creation tab (project type) and the active project tab (one panel per step, the footer).</summary>
        static void BuildProjectSteps(StateManager state, ProjectManager projects)
        {
            var creation = Mask(Panel<TabElement>("CreationPanel", Wiring.Canvas), Tab.CREATE_PROJECT).transform;
            var types = Mask(Panel<StepElement>("ProjectTypeStep", creation), Step.TYPE_OF_PROJECT);
            // Marks this step element as part of the creation tab.
            Set(types, "isInCreation", true);
            Btn("ShortButton", types.transform, projects.NewShortProject);
            Btn("LongButton", types.transform, projects.NewLongProject);
            Btn("FreeButton", types.transform, projects.NewFreeProject);
            Btn("DiscoverButton", types.transform, projects.NewDiscoverProject);
            Btn("ExploreButton", types.transform, projects.NewExploreProject);

            var active = Mask(Panel<TabElement>("ActiveProjectPanel", Wiring.Canvas), Tab.ACTIVE_PROJECT).transform;
            UI("ActiveProjectDisplay", active, typeof(ActiveProjectDisplay));
            // Both lists include ANY_FORMAT, so the long flow shows short and long formats
            // together. SHORT_FORMAT and LONG_FORMAT show only one list.
            var formats = new[]
            {
                ("ShortFormats", new[] { Format.MEME, Format.COMIC_STRIP, Format.YON_KOMA, Format.PORTRAIT_STRIP, Format.PORTRAIT }, new[] { Step.SHORT_FORMAT, Step.ANY_FORMAT }),
                ("LongFormats", new[] { Format.BD_STRIP, Format.WAFFLE, Format.INFINITE_SCROLLER }, new[] { Step.LONG_FORMAT, Step.ANY_FORMAT }),
            };
            foreach (var (name, list, steps) in formats)
            {
                var panel = Mask(Panel<StepElement>(name, active), steps).transform;
                foreach (var format in list)
                {
                    var item = UI(format.ToString(), panel, typeof(Image), typeof(Button), typeof(PELVOTIX.Format.FormatItem)).GetComponent<PELVOTIX.Format.FormatItem>();
                    item.GetComponent<Button>().onClick.AddListener(item.OnClick);
                    // Each format gets its own modal, named after the enum value.
                    Set(item, "ModalToDisplay", FormatModal(format));
                }
            }
            // These step panels get only their masks here.
            foreach (var (name, steps) in new[] { ("CharactersStep", new[] { Step.CHARACTERS_CREATION, Step.NEW_CHARACTER }), ("ScriptingStep", new[] { Step.SCRIPTING }),
                         ("CompositionStep", new[] { Step.COMPOSING, Step.FREE_MODE_SETTINGS }), ("EditionStep", new[] { Step.EDITION_PROJECT, Step.EDITION_PAGE }) })
                Mask(Panel<StepElement>(name, active), steps);

            // The footer: the workflow's steps, previous and next.
            var footer = Mask(Panel<StepElement>("Footer", active), Step.SHORT_FORMAT, Step.LONG_FORMAT, Step.ANY_FORMAT, Step.CHARACTERS_CREATION,
                Step.NEW_CHARACTER, Step.SCRIPTING, Step.COMPOSING, Step.FREE_MODE_SETTINGS).transform;
            var flow = UI("Flow", footer, typeof(HorizontalLayoutGroup), typeof(FooterFlowHandler)).GetComponent<FooterFlowHandler>();
            foreach (var (name, action) in new[] { ("Previous", "PREVIOUS"), ("Next", "NEXT") })
            {
                var nav = UI(name, footer, typeof(NavigationButton)).GetComponent<NavigationButton>();
                Set(nav, "action", Enum.Parse(nav.GetType().GetNestedType("ButtonAction", System.Reflection.BindingFlags.NonPublic), action));
                Btn("Button", nav.transform, nav.OnClick);
                // "Previous" and "Next" are also the FooterFlowHandler field names.
                Set(flow, name, nav.gameObject);
            }
        }

        /// <summary>A format's modal: orientation and reading sense (or frame size for the webtoon), then the choice.</summary>
        static GameObject FormatModal(Format format)
        {
            var go = Wiring.Prefab("FormatModal_" + format, typeof(FormatSelector));
            var selector = go.GetComponent<FormatSelector>();
            Set(selector, "format", format);
            var choose = Btn("ChooseButton", go.transform);
            // The infinite scroller picks a frame size. Every other format picks orientation and
            // reading direction.
            if (format == Format.INFINITE_SCROLLER)
            {
                var size = go.AddComponent<CasesSizeModal>();
                Set(size, "sizeDisplay", UI("SizeDisplay", go.transform, typeof(Text)).GetComponent<Text>());
                var slider = UI("SizeSlider", go.transform, typeof(Slider)).GetComponent<Slider>();
                UI("Background", slider.transform, typeof(Image));
                // The value is set last, so it is clamped against the final range. 800 lies within
                // 400 to 1200.
                slider.minValue = 400; slider.maxValue = 1200; slider.wholeNumbers = true; slider.value = 800;
                Set(size, "sizeSelector", slider);
                choose.onClick.AddListener(size.SendSize);
            }
            else
            {
                var orientation = go.AddComponent<OrientationModal>();
                Set(orientation, "targetFormat", format);
                // Each toggle's name is also its OrientationModal field.
                foreach (var (name, call) in new (string, Func<OrientationModal, UnityAction<bool>>)[] { ("Portrait", o => o.SetVertical), ("Paysage", o => o.SetHorizontal), ("LeftRight", o => o.SetOrientationLR), ("RightLeft", o => o.SetOrientationRL) })
                {
                    var toggle = UI(name, go.transform, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
                    toggle.onValueChanged.AddListener(call(orientation));
                    Set(orientation, name, toggle);
                }
                choose.onClick.AddListener(orientation.Select);
            }
            // Added after SendSize or Select, so the choice is passed on before Next runs.
            choose.onClick.AddListener(selector.Next);
            return go;
        }
    }
}
