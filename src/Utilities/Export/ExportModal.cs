/*
 * Drives the export dialog. Format buttons call UpdateFormat, which sets the isPdf, isAnimated and
 * isPelvotixFiles flags. Effect buttons call UpdateEffect, which binds the preview image to the
 * current material of the PostProcessEffect on ExportManager, so the sliders edit that material
 * directly. A SetPages overload must run first: it stores the pages and, for a single case, its
 * id, resets the effect values and builds the preview from the first page. ManageExport then reads
 * the flags and caseId to pick a route, and the Abort and Confirm handlers subscribed in Awake are
 * removed in OnDestroy.
 */
using PELVOTIX;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Effect;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PELVOTIX.Utilities.Export
{
    public class ExportModal : MonoBehaviour
    {
        [SerializeField] private CanvasGroup mainPanel;
        [SerializeField] private CanvasGroup effectPanel;
        [SerializeField] private Slider saturation;
        [SerializeField] private Slider contrast;
        [SerializeField] private Slider brightness;
        [SerializeField] private Slider lineWidth;
        [SerializeField] private Image preview;
        [SerializeField] private GameObject toggle;
        [SerializeField] private Button share;
        [SerializeField] private AnimationCurve curve;

        private Sprite currentImage;
        private bool isAnimated;
        private bool isPelvotixFiles;
        private bool isPdf;
        private bool importAfterward;

        /// <summary>
        /// An empty Guid means a page export; any other value selects a single case on
        /// pagesToExport[0].
        /// </summary>
        private Guid caseId;

        private bool isRunning;
        private bool isToggle;
        /// <summary>
        /// Index into buttons for NextEffect and PreviousEffect, clamped to the list range.
        /// </summary>
        private int currentEffectId;

        private ExportFormat currentFormat;

        private List<PageData> pagesToExport;
        Effect.PostProcessEffect.Effect currentEffect;

        private List<ExportModalEffectButton> buttons;
        private List<ExportModalFormatButton> formats;

        private bool shareAfterExport;
        private void Awake()
        {
            pagesToExport = new List<PageData>();
            DisplayMainPanel();
            // The buttons are found among this object's children, so the hierarchy order sets the
            // order of the effect carousel.
            buttons = new List<ExportModalEffectButton>(GetComponentsInChildren<ExportModalEffectButton>());
            formats = new List<ExportModalFormatButton>(GetComponentsInChildren<ExportModalFormatButton>());

            InputManager.Subscribe(() =>
            {
                ModalManager.DissMissModal();
            }, InputManager.InputAction.Abort);

            // Confirm exports only when the main panel is not fully visible, that is, while the
            // effect panel is shown.
            InputManager.Subscribe(() =>
             {
                 if (mainPanel.alpha != 1)
                 {
                     ManageExport();
                     ModalManager.DissMissModal();
                 }

             }, InputManager.InputAction.Confirm);
        }

        private void Start()
        {
            // The mobile version starts on COLORIZED instead of the enum's default value.
            if (GameManager.IsMobileVersion)
                UpdateEffect(Effect.PostProcessEffect.Effect.COLORIZED);

            // Sharing stays off until the PELVOTIX format is chosen while internet is available.
            share.interactable = false;
        }

        public void UpdateFormat(ExportFormat format)
        {
            // Each case sets all three flags, so switching formats never leaves a stale one. Any
            // other value keeps the previous flags but still becomes currentFormat.
            switch (format)
            {
                case ExportFormat.PNG:
                    isAnimated = false;
                    isPdf = false;
                    isPelvotixFiles = false;
                    share.interactable = false;
                    break;
                case ExportFormat.PDF:
                    isAnimated = false;
                    isPdf = true;
                    isPelvotixFiles = false;
                    share.interactable = false;
                    break;
                case ExportFormat.MP4:
                    isAnimated = true;
                    isPdf = false;
                    isPelvotixFiles = false;
                    share.interactable = false;
                    break;
                case ExportFormat.PELVOTIX:
                    isAnimated = false;
                    isPdf = false;
                    isPelvotixFiles = true;
                    // Sharing is offered only for the project-file format, and only when
                    // ApiServices reports a connection at that moment.
                    share.interactable = ApiServices.Instance.internetIsAvailable;
                    break;
            }
            currentFormat = format;

            RefreshFormat();
        }

        public void RefreshFormat()
        {
            foreach (ExportModalFormatButton button in formats)
            {
                button.Refresh(currentFormat);
            }
        }

        /// <summary>
        /// These are toggle callbacks; each one selects its format whatever value is passed.
        /// </summary>
        public void SetAsAnimated(bool b)
        {
            UpdateFormat(ExportFormat.MP4);
        }

        public void SetAsPDF(bool b)
        {
            UpdateFormat(ExportFormat.PDF);
        }

        public void SetAsIMG(bool b)
        {
            UpdateFormat(ExportFormat.PNG);
        }

        public void ImportAfterward(bool b)
        {
            importAfterward = b;
        }

        public void DisplayMainPanel()
        {

            mainPanel.alpha = 1;
            mainPanel.blocksRaycasts = true;
            mainPanel.interactable = true;
            if (effectPanel != null)
            {
                effectPanel.alpha = 0;
                effectPanel.blocksRaycasts = false;
                effectPanel.interactable = false;
            }

        }

        public void DisplayEffectPanel()
        {
            if (effectPanel != null)
            {
                mainPanel.alpha = 0;
                mainPanel.blocksRaycasts = false;
                mainPanel.interactable = false;

                effectPanel.alpha = 1;
                effectPanel.blocksRaycasts = true;
                effectPanel.interactable = true;
            }
        }

        public void UpdateEffect(Effect.PostProcessEffect.Effect effect)
        {
            // The row holding the line width is shown for every effect except NONE, and the line
            // width slider itself only for CARTOONIZE.
            lineWidth.transform.parent.gameObject.SetActive(effect != Effect.PostProcessEffect.Effect.NONE);
            lineWidth.gameObject.SetActive(effect == Effect.PostProcessEffect.Effect.CARTOONIZE);

            currentEffect = effect;
            PostProcessEffect m = ExportManager.Instance.GetComponent<PostProcessEffect>();
            m.Current = effect;
            // The preview uses the effect's own material, so the slider setters below write into
            // that material. RefreshSliders must run after this assignment because it reads
            // preview.material.
            preview.material = m.GetCurrentMat();

            RefreshSliders();
            ExportManager.Instance.GetComponent<PostProcessEffect>().Current = effect;

            foreach (ExportModalEffectButton button in buttons)
            {
                // Each effect button gets the same preview sprite and marks itself if it matches.
                button.Refresh(effect, preview.sprite);
            }
        }

        public void RefreshSliders()
        {
            // Material values are shown times 100, so a _Saturation of 1 reads as 100 on the
            // slider. _Level uses times 200, so 0.25 reads as 50.
            saturation.value = preview.material.GetFloat("_Saturation") * 100;
            contrast.value = preview.material.GetFloat("_Contrast") * 100;
            brightness.value = preview.material.GetFloat("_Brightness") * 100;
            if (currentEffect == Effect.PostProcessEffect.Effect.CARTOONIZE)
                lineWidth.value = preview.material.GetFloat("_Level") * 200;
        }

        public void UpdateSaturation(float f)
        {
            // The inverse of RefreshSliders: a slider value of 150 stores 1.5.
            preview.material.SetFloat("_Saturation", f / 100f);
        }

        public void UpdateContrast(float f)
        {
            preview.material.SetFloat("_Contrast", f / 100f);
        }

        public void UpdateBrightness(float f)
        {
            preview.material.SetFloat("_Brightness", f / 100f);
        }

        public void UpdateLineWitdh(float f)
        {
            // Ignored unless CARTOONIZE is active; a slider value of 50 stores _Level 0.25.
            if (currentEffect == Effect.PostProcessEffect.Effect.CARTOONIZE)
                preview.material.SetFloat("_Level", f / 200f);
        }

        public void ShareProject()
        {
            ComicData comic = ProjectManager.Instance.activeComicProject;
            // Zips the project folder under the active user's Projects directory into a temporary
            // file, which is deleted right after ShareComicProject returns.
            string filename = ProjectItem.BuildZipProject(System.IO.Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", comic.id), comic);
            ApiServices.Instance.ShareComicProject(comic, filename);
            System.IO.File.Delete(filename);
        }

        public void ManageExport()
        {
            // PELVOTIX is reported as PNG because the PELVOTIX flag is not part of this chain.
            string format = isPdf ? "PDF" : isAnimated ? "MP4" : "PNG";
            // Analytics type example: an empty caseId with three pages gives BD and with one page
            // gives Planche; any case id gives Case.
            string type = caseId != default ? "Case" : pagesToExport.Count > 1 ? "BD" : "Planche";

            Analytics.CustomEvent("Export",
                                    new Dictionary<string, object> {
                    { "Type", type },
                    { "Format", format },
                                    });

            // Project files skip the image pipeline and the effect settings entirely.
            if (isPelvotixFiles)
            {
                ProjectItem.ExportLocalFile(ProjectManager.Instance.activeComicProject);
                ModalManager.DissMissModal();
                return;
            }

            // PDF export uses HIGH quality, and a case id exports only that case from the first
            // page. This branch returns without dismissing the modal.
            if (isPdf)
            {
                if (caseId != default)
                {
                    ExportManager.Instance.ExportCaseToPDF(pagesToExport[0], caseId, ExportManager.Quality.HIGH);
                }
                else
                {
                    ExportManager.Instance.ExportPagesToPDF(pagesToExport, ExportManager.Quality.HIGH);
                }
                return;
            }

            string title;
            string fileName;

            if (caseId != default)
            {
                // The file name joins the project name, the page number and the 1-based position
                // of the case among the ordered cases of the page open in PageEditor. For example,
                // project Demo, page 2, first case gives Demo_2_1.png.
                string name = ProjectManager.Instance.activeComicProject.name + "_" +
                    pagesToExport[0].pageNumber + "_" +
                    (PageEditor.instance.PageRenderer.GetPageData().graph.GetOrderedCase().IndexOf(caseId) + 1) + ".png";
                Texture2D Output = ExportManager.Instance.ExportCaseByID(pagesToExport[0], caseId);
                // When importAfterward is set, the exported image is also registered as a local
                // asset, named after the file, credited to the active user and given a new id.
                if (importAfterward)
                {
                    var Asset = new AssetSourceData();
                    Asset.title = name;
                    Asset.author = UserManager.Instance.ActiveUser.name;
                    Asset.id = Guid.NewGuid();
                    Asset.sourceAdress = name;
                    AssetManager.instance.AddNewLocalAsset(Asset, Output);
                }

                ExportManager.Instance.SaveTextureToPNG(Output, name);
                ModalManager.DissMissModal();
                return;
            }
            else
            {
                title = isAnimated ? "Exporter la BD au format .mp4" : "Exporter la BD au format .png";
                fileName = ProjectManager.Instance.activeComicProject.name + "_" +
                        pagesToExport[0].pageNumber + (isAnimated ? ".mp4" : ".png");
            }
            // The single-page export is used only for one page in a format other than
            // INFINITE_SCROLLER; an infinite scroller goes through ExportBDManyPages even with one
            // page.
            if (pagesToExport.Count == 1 && ProjectManager.Instance.activeComicProject.format != ComicData.Format.INFINITE_SCROLLER)
                ExportManager.Instance.ExportBDSinglePage(pagesToExport, title, fileName, isAnimated, () =>
                {
                    ModalManager.DissMissModal();
                });
            else
                ExportManager.Instance.ExportBDManyPages(pagesToExport, title, fileName, isAnimated, () =>
                {
                    ModalManager.DissMissModal();
                });

        }

        public void SetPages(List<PageData> pageList, Guid caseId, bool share = false)
        {
            pagesToExport = pageList;
            this.caseId = caseId;
            shareAfterExport = share;
            // The manager's effect is reset to NONE with neutral 1.0 values before the preview is
            // captured. UpdateEffect below then re-applies the effect the modal remembers.
            PostProcessEffect p = ExportManager.Instance.GetComponent<PostProcessEffect>();
            // The toggle is shown for case exports and hidden in the page overload.
            toggle.SetActive(true);
            p.Current = Effect.PostProcessEffect.Effect.NONE;
            p.GetCurrentMat().SetFloat("_Saturation", 1);
            p.GetCurrentMat().SetFloat("_Contrast", 1);
            p.GetCurrentMat().SetFloat("_Brightness", 1);

            Texture2D texture = ExportManager.Instance.ExportCaseByID(pagesToExport[0], caseId);
            // Apply uploads the texture's pixel data before it is wrapped in the preview sprite.
            texture.Apply();
            currentImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            preview.sprite = currentImage;
            UpdateEffect(currentEffect);
            RefreshFormat();
        }

        public void SetPages(List<PageData> pageList, bool share = false)
        {
            pagesToExport = pageList;
            shareAfterExport = share;
            PostProcessEffect p = ExportManager.Instance.GetComponent<PostProcessEffect>();
            p.Current = Effect.PostProcessEffect.Effect.NONE;
            p.GetCurrentMat().SetFloat("_Saturation", 1);
            p.GetCurrentMat().SetFloat("_Contrast", 1);
            p.GetCurrentMat().SetFloat("_Brightness", 1);
            toggle.SetActive(false);

            // Pages are previewed from the first page at MEDIUM quality.
            Texture2D texture = ExportManager.Instance.GetPageTexture(pagesToExport[0], ExportManager.Quality.MEDIUM);
            texture.Apply();
            currentImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            preview.sprite = currentImage;
            UpdateEffect(currentEffect);
            RefreshFormat();
        }

        public void OnDestroy()
        {
            InputManager.UnSubscribe(InputManager.InputAction.Abort);
            InputManager.UnSubscribe(InputManager.InputAction.Confirm);
        }

        public void NextEffect()
        {
            // Stops at the last button: with 4 buttons, id 3 stays 3.
            currentEffectId = Mathf.Min(currentEffectId + 1, buttons.Count - 1);

            StartCoroutine(TransitionToEffect(buttons[currentEffectId]));
            // The carousel slide and the effect change start together; the button's OnClick calls
            // UpdateEffect.
            buttons[currentEffectId].OnClick();
        }

        public void PreviousEffect()
        {
            currentEffectId = Mathf.Max(0, currentEffectId - 1);
            StartCoroutine(TransitionToEffect(buttons[currentEffectId]));

            buttons[currentEffectId].OnClick();
        }

        IEnumerator TransitionToEffect(ExportModalEffectButton f)
        {
            // Flipping isToggle lets a newer transition stop an older one that is still running,
            // so only the latest call moves the container.
            isToggle = !isToggle;
            bool tog = isToggle;
            isRunning = true;
            float animationDuration = 0.5f;
            float t = 0f;
            Vector3 initialPosition = f.transform.parent.localPosition;
            // The target is the button's offset within its container, negated, so the container
            // slides until the button sits at the container's origin point in its parent.
            Vector3 finalPosition = -f.transform.parent.InverseTransformPoint(f.transform.position);
            while (t < animationDuration)
            {
                if (tog != isToggle)
                    yield break;


                // curve eases the 0.5 s slide. The line after the loop snaps to the exact target,
                // since the last frame can stop short of t = 1.
                f.transform.parent.localPosition = Vector3.Lerp(initialPosition, finalPosition, curve.Evaluate(t / animationDuration));
                t += Time.deltaTime;
                yield return null;
            }
            f.transform.parent.localPosition = finalPosition;
            isRunning = false;
        }
    }
}
