/*
 * Builds scene 1's image library in code. AssetManager gets its core corpus names, and a
 * right-hand column shown in both edition steps holds three tabs and the asset panel that lists
 * the project's images. A new-image modal starts hidden and is shown by the panel's AddImage
 * button; its menu leads to import, the library, the catalogue or the drawing editor. Library
 * fills the modal's corpus panel with the corpus list, the filter and the item prefabs, each
 * configured once and handed to the display that spawns its copies.
 */
using System.Collections.Generic;
using PELVOTIX.Editor;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Step = PELVOTIX.Navigation.StateManager.ProjectCreationStep;

namespace Host
{
    /// <summary>
    /// Scene 1's image library and project images: the built-in corpora, the project's
    /// image list (AssetSideBar/AssetDisplay) and the new-image modal (NewAssetOptions) whose
    /// corpus panel holds the library (ClusterDisplay, ClusterFilter).
    /// </summary>
    public static partial class Scenes
    {
        static void Build1_Library(Settings settings)
        {
            Set(Get<AssetManager>(), "coreClusters", new List<string> { "Decors", "Personnages", "Bulles" });

            // The editor's side bar (right column, in the edition steps): tabs Pages, Properties, Library;
            // the Library tab shows the project's images, one item per local asset, selected, deleted or edited.
            var column = (RectTransform)Wiring.Add("EditionSide", null, typeof(CanvasGroup), typeof(StepElement)).transform;
            column.offsetMin = new Vector2(1620, 0);
            column.offsetMax = new Vector2(0, -70);
            Set(column.GetComponent<StepElement>(), "mask", new List<Step> { Step.EDITION_PROJECT, Step.EDITION_PAGE });
            var bar = Wiring.Add<EditionSideBar>("EditionSideBar", column);
            // Each tab is 100 by 40 and pinned top-left at x = 100 × the state's integer value, so
            // with values 0, 1 and 2 the tabs sit side by side at 0, 100 and 200.
            foreach (var state in new[] { EditionSideBar.SideBarState.Pages, EditionSideBar.SideBarState.Properties, EditionSideBar.SideBarState.Library })
            {
                var tab = (RectTransform)Wiring.Add(state + "Tab", bar.transform, typeof(Image), typeof(Button), typeof(EditionSideTab)).transform;
                tab.anchorMin = tab.anchorMax = tab.pivot = new Vector2(0, 1);
                tab.anchoredPosition = new Vector2(100 * (int)state, 0);
                tab.sizeDelta = new Vector2(100, 40);
                Set(tab.GetComponent<EditionSideTab>(), "SideBar", bar);
                Set(tab.GetComponent<EditionSideTab>(), "tab", state);
                Set(tab.GetComponent<EditionSideTab>(), "label", Wiring.Add<Text>("Label", tab));
                tab.GetComponent<Button>().onClick.AddListener(tab.GetComponent<EditionSideTab>().OnClick);
            }
            // offsetMax.y of -50 starts the panel 50 below the column top, under the 40-high tabs;
            // its mask limits it to the Library tab, and it is tied to the bar as SideBar.
            var side = Wiring.Add("AssetSideBar", column, typeof(CanvasGroup), typeof(EditionSidePanel), typeof(AssetSideBar));
            ((RectTransform)side.transform).offsetMax = new Vector2(0, -50);
            Set(side.GetComponent<EditionSidePanel>(), "SideBar", bar);
            Set(side.GetComponent<EditionSidePanel>(), "mask", new List<EditionSideBar.SideBarState> { EditionSideBar.SideBarState.Library });
            Set(side.GetComponent<AssetSideBar>(), "infoNewCorpusOnline", Wiring.Add("NewCorpusBadge", side.transform));
            var display = Wiring.Add<AssetDisplay>("AssetDisplay", side.transform);
            // The asset item prefab centres its image with Centered and has a Selection group plus
            // Delete and Edit buttons; one preview prefab serves both the desktop and the mobile
            // field.
            var item = Wiring.Prefab("AssetSourceItem", typeof(Image), typeof(AssetSourceItem));
            var source = item.GetComponent<AssetSourceItem>();
            Set(source, "assetImage", Centered(Wiring.Add<Image>("Image", item.transform)));
            Set(source, "selectionDisplay", Wiring.Add<CanvasGroup>("Selection", item.transform));
            var preview = Wiring.Prefab("AssetPreview", typeof(Image), typeof(AssetPreview));
            Set(source, "assetPreviewPrefab", preview);
            Set(source, "assetPreviewPrefabMobile", preview);
            Wiring.Add<Button>("Delete", item.transform).onClick.AddListener(source.Delete);
            Wiring.Add<Button>("Edit", item.transform).onClick.AddListener(source.Edit);
            Set(display, "assetPrefab", source);
            Wiring.LeftEmpty.Add((display, "selectedAsset")); // the selected item, set at run time
            // The Assets object is handed over twice, as assetDisplay and as assetContent, and
            // holds two grids: LocalAssets and GallicaAssets.
            var list = Wiring.Add("Assets", display.transform);
            Set(display, "assetDisplay", list);
            Set(display, "assetContent", list.transform);
            Set(display, "assetPanel", Wiring.Add<GridLayoutGroup>("LocalAssets", list.transform));
            Set(display, "gallicaPanel", Wiring.Add<GridLayoutGroup>("GallicaAssets", list.transform));
            Set(display, "selectedDisplay", Wiring.Add("SelectedAsset", display.transform, typeof(CanvasGroup), typeof(LayoutElement)).GetComponent<CanvasGroup>());
            Set(display, "titleDisplay", Wiring.Add<Text>("SelectedTitle", display.transform));

            // The new-image modal: a menu (import from disk, library, catalogue, drawing) and its panels.
            var modal = Wiring.Add("NewAssetModal", null, typeof(CanvasGroup), typeof(NewAssetOptions));
            modal.GetComponent<CanvasGroup>().alpha = 0;
            modal.GetComponent<CanvasGroup>().interactable = modal.GetComponent<CanvasGroup>().blocksRaycasts = false;
            // The spawner gets the existing hidden CanvasGroup as PreloadedModal rather than a
            // prefab to copy.
            var spawner = Wiring.Add("AddImage", side.transform, typeof(Button), typeof(PreLoadedModalSpawner)).GetComponent<PreLoadedModalSpawner>();
            Set(spawner, "PreloadedModal", modal.GetComponent<CanvasGroup>());
            spawner.GetComponent<Button>().onClick.AddListener(spawner.ShowModal);
            var options = modal.GetComponent<NewAssetOptions>();
            var menu = Wiring.Add<CanvasGroup>("Menu", modal.transform);
            Set(options, "menu", menu);
            Wiring.Add<Button>("ImportImages", menu.transform).onClick.AddListener(options.SelectImport);
            Wiring.Add<Button>("Library", menu.transform).onClick.AddListener(options.SelectCorpus);
            Wiring.Add<Button>("Catalogue", menu.transform).onClick.AddListener(options.SelectGallica);
            Set(options, "gallicaImport", Get<PELVOTIX.Gallica.GallicaDisplay>().GetComponent<CanvasGroup>()); // the catalogue's search panel
            // Draw has two listeners, run in the order added: options.SelectEditor first, then the
            // spawner's ShowModal.
            var draw = Wiring.Add("Draw", menu.transform, typeof(Button), typeof(ModalSpawner));
            draw.GetComponent<Button>().onClick.AddListener(options.SelectEditor);
            draw.GetComponent<Button>().onClick.AddListener(draw.GetComponent<ModalSpawner>().ShowModal);
            Set(draw.GetComponent<ModalSpawner>(), "ProjectModalContent", Commands.Find("DimensionSelector")); // the drawing editor's size modal
            // The corpus panel's Back button returns to the menu through SelectMenu, and the
            // library is built inside this panel.
            var corpus = Wiring.Add<CanvasGroup>("Corpus", modal.transform);
            Set(options, "corpus", corpus);
            Wiring.Add<Button>("Back", corpus.transform).onClick.AddListener(options.SelectMenu);
            Library(corpus.transform);
        }

        /// <summary>An image at its parent's centre, sized by its sizeDelta (a thumbnail in its cell).</summary>
        static Image Centered(Image image)
        {
            // Only the anchors move to the centre; position, size and pivot stay as they are.
            image.rectTransform.anchorMin = image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            return image;
        }

        /// <summary>The library: corpus names, corpora with their images, the filter, the selection button, the import and the offline sign.</summary>
        static void Library(Transform parent)
        {
            var clusters = Wiring.Add<ClusterDisplay>("ClusterDisplay", parent);
            var names = Wiring.Add<VerticalLayoutGroup>("Names", clusters.transform);
            Set(clusters, "nameContent", names.transform);
            Set(clusters, "headerOnlineContent", Wiring.Add<Text>("OnlineHeader", names.transform).gameObject);
            Set(clusters, "clusterNamesScrollbar", Wiring.Add<Scrollbar>("NamesScrollbar", clusters.transform));
            // The ScrollRect's content is the Clusters layout, which is also handed to
            // ClusterDisplay as content, so the corpora added to it scroll.
            var scroll = Wiring.Add<ScrollRect>("Scroll", clusters.transform);
            var content = Wiring.Add<VerticalLayoutGroup>("Clusters", scroll.transform);
            scroll.content = (RectTransform)content.transform;
            Set(clusters, "content", content.transform);
            Set(clusters, "clusterItemsScrollbar", Wiring.Add<Scrollbar>("ClustersScrollbar", clusters.transform));
            // The offline text is set in code, and its object is given to the display as
            // bodyNoInternet.
            var offline = Wiring.Add<Text>("NoInternet", clusters.transform);
            offline.text = "No internet connection: online image collections cannot be listed.";
            Set(clusters, "bodyNoInternet", offline.gameObject);
            var select = Wiring.Add<Button>("UseSelection", clusters.transform);
            select.onClick.AddListener(clusters.SendSelectedAsset);
            Set(clusters, "selectButton", select);
            // ImportCorpus and RefreshInternet are wired to ClusterDisplay methods and stored in
            // no field.
            Wiring.Add<Button>("ImportCorpus", clusters.transform).onClick.AddListener(clusters.ImportNewCorpus);
            Wiring.Add<Button>("RefreshInternet", clusters.transform).onClick.AddListener(clusters.RefreshInternetStatus);

            var filter = Wiring.Add<ClusterFilter>("ClusterFilter", parent);
            var input = Wiring.Add<TMP_InputField>("FilterInput", filter.transform);
            // The lambda drops the typed text and calls Filter with no argument on each change;
            // the filter also receives the input field and the display it works on.
            input.onValueChanged.AddListener(_ => filter.Filter());
            Set(filter, "filterInput", input);
            Set(filter, "display", clusters);

            // A corpus: its name, its images, and the download/update buttons of an online corpus.
            var cluster = Wiring.Prefab("ClusterItem", typeof(Image), typeof(CanvasGroup), typeof(LayoutElement), typeof(ClusterItem));
            var clusterItem = cluster.GetComponent<ClusterItem>();
            Set(clusterItem, "ClusterName", Wiring.Add<Text>("Name", cluster.transform));
            Set(clusterItem, "content", Wiring.Add<GridLayoutGroup>("Images", cluster.transform).transform);
            // Download and Update both call downloadOnlineCluster and start inactive, so neither
            // shows until something activates it.
            foreach (var (name, field) in new[] { ("Download", "downloadBtn"), ("Update", "updateBtn") })
            {
                var button = Wiring.Add<Button>(name, cluster.transform);
                button.onClick.AddListener(clusterItem.downloadOnlineCluster);
                button.gameObject.SetActive(false);
                Set(clusterItem, field, button);
            }
            var asset = Wiring.Prefab("ClusterAssetItem", typeof(Image), typeof(ClusterAssetItem));
            Set(asset.GetComponent<ClusterAssetItem>(), "assetImage", Centered(Wiring.Add<Image>("Image", asset.transform)));
            // Highlight starts at alpha 0, so no corpus image looks highlighted when spawned.
            var highlight = Wiring.Add<CanvasGroup>("Highlight", asset.transform);
            highlight.alpha = 0;
            Set(asset.GetComponent<ClusterAssetItem>(), "highlight", highlight);
            Set(clusterItem, "clusterAssetItemPrefab", asset.GetComponent<ClusterAssetItem>());
            Set(clusters, "corpusPrefab", clusterItem);

            // A corpus name: a click scrolls to its corpus; a badge marks a new online corpus.
            var title = Wiring.Prefab("ClusterName", typeof(Image), typeof(Button), typeof(ClusterName));
            var clusterName = title.GetComponent<ClusterName>();
            // The label carries both Text and LocalizedText, and each is handed to ClusterName;
            // the item's own Image becomes its background, and a click calls Click.
            var label = Wiring.Add("Label", title.transform, typeof(Text), typeof(LocalizedText));
            Set(clusterName, "localizedText", label.GetComponent<LocalizedText>());
            Set(clusterName, "text", label.GetComponent<Text>());
            Set(clusterName, "background", title.GetComponent<Image>());
            Set(clusterName, "infoNewCorpusOnline", Wiring.Add("NewBadge", title.transform));
            title.GetComponent<Button>().onClick.AddListener(clusterName.Click);
            Set(clusters, "namePrefab", clusterName);
        }
    }
}
