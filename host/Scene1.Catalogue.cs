/*
 * Points the catalogue request and asset managers at the settings' catalogue address, then builds
 * the catalogue search panel and the credits modal in scene 1. The search panel starts hidden and
 * is opened by a button through PreLoadedModalSpawner. Its query field, search and import buttons,
 * result item prefab, pager and results grid are all handed to GallicaDisplay through Set. The
 * credits modal is a prefab with a notice item prefab, shown by a second button through
 * ModalSpawner.
 */
using PELVOTIX.Gallica;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace Host
{
    /// <summary>
    /// The catalogue: its addresses pointed at the host's catalogue server, the search panel
    /// (GallicaDisplay: query, results grid, pager, import, link to the catalogue's site) and the
    /// credits modal (GallicaNoticeDisplay) listing the imported catalogue images.
    /// </summary>
    public static partial class Scenes
    {
        static void Build1_Catalogue(Settings settings)
        {
            var url = settings.CatalogueUrl.TrimEnd('/') + "/";
            Set(Get<GallicaRequestManager>(), "catalogueUrl", url + "api/SRU");
            Set(Get<GallicaRequestManager>(), "iiifUrl", url + "iiif/");
            // The asset manager shares the request manager's iiif base, so both fetch images from
            // the same place.
            Set(Get<PELVOTIX.Navigation.AssetManager>(), "iiifUrl", url + "iiif/");

            // The search panel, shown as a preloaded modal.
            var panel = Panel<GallicaDisplay>("GallicaImport", Wiring.Canvas);
            var group = panel.GetComponent<CanvasGroup>();
            // Invisible and ignoring clicks until the spawner shows it.
            group.alpha = 0; group.interactable = group.blocksRaycasts = false;
            var opener = UI("CatalogueButton", Wiring.Canvas, typeof(Image), typeof(Button), typeof(PreLoadedModalSpawner)).GetComponent<PreLoadedModalSpawner>();
            Set(opener, "PreloadedModal", group);
            opener.GetComponent<Button>().onClick.AddListener(opener.ShowModal);
            var input = Input("GallicaSearch", panel.transform);
            Set(panel, "requestInput", input);
            // The search button starts NewSRURequest with the query field's text.
            Btn("SearchButton", panel.transform, panel.NewSRURequest);
            Set(panel, "importButton", Btn("ImportButton", panel.transform, panel.ImportSelectedItems));
            var link = UI("GallicaLink", panel.transform, typeof(GallicaLink)).GetComponent<GallicaLink>();
            Btn("Button", link.transform, link.GoToGallica);
            Set(panel, "loadingIcon", UI("Loading", panel.transform, typeof(ProceduralImage)).GetComponent<ProceduralImage>());
            var none = Panel<Text>("Placeholder", panel.transform);
            none.text = "No result";
            // Its CanvasGroup goes to the panel as the no-result placeholder.
            Set(panel, "placeholder", none.GetComponent<CanvasGroup>());
            var display = Panel<RectTransform>("Display", panel.transform);
            Set(panel, "displayGroup", display.GetComponent<CanvasGroup>());

            // A result: its thumbnail and the highlight of a selected one; a click selects it.
            var item = Wiring.Prefab("GallicaItem", typeof(Image), typeof(GallicaItem));
            // The thumbnail image and, below, the highlight group shown for a selected result.
            Set(item.GetComponent<GallicaItem>(), "content", UI("Content", item.transform, typeof(Image)).GetComponent<Image>());
            Set(item.GetComponent<GallicaItem>(), "highlightOverlay", Panel<Image>("Highlight", item.transform).GetComponent<CanvasGroup>());
            Set(panel, "gallicaItemPrefab", item);

            // The pager: five numbered slots, the dots, previous and next.
            var pager = Panel<GallicaPagination>("Pagination", display);
            Set(pager, "paginationWrapper", pager.GetComponent<CanvasGroup>());
            Set(pager, "display", panel);
            Set(panel, "pagination", pager);
            // Each entry gives the object name, the pager field that receives the button, and its
            // callback.
            foreach (var (name, field, call) in new (string, string, UnityEngine.Events.UnityAction)[] { ("PreviousButton", "PreviousButton", pager.PreviousPage),
                ("Page1", "firstPage", pager.FirstPage), ("Page2", "secondPage", pager.SecondPage), ("Page3", "middlePage", pager.MiddlePage),
                ("Page4", "beforeLastPage", pager.BeforeLastPage), ("Page5", "lastPage", pager.LastPage), ("NextButton", "NextButton", pager.NextPage) })
            {
                var b = Btn(name, pager.transform, call);
                // Only PreviousButton and NextButton end in "Button", so only they get a
                // CanvasGroup; Page1 to Page5 do not.
                if (name.EndsWith("Button")) b.gameObject.AddComponent<CanvasGroup>();
                Set(pager, field, b);
            }
            foreach (var field in new[] { "firstThreeDots", "lastThreeDots" })
                Set(pager, field, UI(field, pager.transform, typeof(Text)).GetComponent<Text>());
            // The results grid, drawn above the pager.
            Set(panel, "displayPanel", UI("Results", display, typeof(GridLayoutGroup)).GetComponent<GridLayoutGroup>());

            // The credits: a modal listing each catalogue image with its title, author and link.
            var credits = Wiring.Prefab("CreditsModal", typeof(GallicaNoticeDisplay));
            var notices = credits.GetComponent<GallicaNoticeDisplay>();
            // Notice items are laid out vertically under Credits.
            Set(notices, "anchor", UI("Credits", credits.transform, typeof(VerticalLayoutGroup)).transform);
            var warning = Panel<Text>("NoCredits", credits.transform);
            warning.text = "No catalogue image in this project";
            // The warning's group goes to the display, with the text for a project without
            // catalogue images.
            Set(notices, "warningCanvas", warning.GetComponent<CanvasGroup>());
            var notice = Wiring.Prefab("GallicaNoticeItem", typeof(GallicaNoticeItem)).GetComponent<GallicaNoticeItem>();
            Set(notice, "AssetDisplay", UI("Picture", notice.transform, typeof(Image)).GetComponent<Image>());
            Set(notice, "AuthorDisplay", UI("Author", notice.transform, typeof(Text)).GetComponent<Text>());
            Set(notice, "TitleDisplay", UI("Title", notice.transform, typeof(Text)).GetComponent<Text>());
            Btn("Link", notice.transform, notice.GoToLink);
            // The notice prefab has a picture, author, title and a link button.
            Set(notices, "gallicaItemPrefab", notice);
            var spawner = UI("CreditsButton", Wiring.Canvas, typeof(Image), typeof(Button), typeof(ModalSpawner)).GetComponent<ModalSpawner>();
            // Unlike the search panel, the credits modal is handed over as a prefab for
            // ModalSpawner to show.
            Set(spawner, "ProjectModalContent", credits);
            spawner.GetComponent<Button>().onClick.AddListener(spawner.ShowModal);
        }
    }
}
