/*
 * Renders comic pages, single panels and character sheets through an off-screen camera into
 * textures, and turns them into PNG files, PDFs, MP4 recordings or a plain-text script of the
 * storyboard. Each capture sizes the rect r and the rendered panel, then calls FitCurrentPage so
 * the camera frames r. It then renders into a temporary RenderTexture and reads its pixels back
 * into a Texture2D. PNG writes are queued as unstarted threads in works; Update starts them one at
 * a time and then runs a stored completion callback. PDF, text and chosen-path exports wait on
 * asynchronous save dialogs and continue in their callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PELVOTIX.Avatar;
using PELVOTIX.Drawings;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using PELVOTIX.Utilities.Effect;
using FFmpegOut;
using UnityEngine;
using SFB;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;

using NatSuite.Recorders.Clocks;
using NatSuite.Recorders.Inputs;

namespace PELVOTIX.Utilities.Export
{
    /// <summary>
    /// Expects to sit on a GameObject that carries the Camera and the FrameRateController,
    /// CameraCapture and PostProcessEffect components fetched with GetComponent, with a
    /// PageRenderer and a CharacterRecord among its children. The render methods touch Unity
    /// objects and must run on the main thread; only the queued file writes run elsewhere.
    /// </summary>
    public class ExportManager : MonoBehaviour
    {
        /// <summary>
        /// Replaced in Awake by the Camera on this GameObject. Every capture enables it through
        /// FitCurrentPage and disables it again after reading pixels.
        /// </summary>
        [SerializeField] Camera c;
        [SerializeField] float width = 1f;
        [SerializeField] float height = 1f;

        /// <summary>
        /// Chosen when the current language is French; watermark_EN is used for every other
        /// language. Both must be assigned, since the width and height of watermark are read
        /// whichever one is drawn.
        /// </summary>
        [SerializeField] Texture2D watermark;
        [SerializeField] Texture2D watermark_EN;

        /// <summary>
        /// Pending file writes. Each thread is created unstarted; Update starts only the head and
        /// removes it once stopped, so writes run one at a time in enqueue order.
        /// </summary>
        Queue<Thread> works;
        /// <summary>
        /// Set by ExportPages. Update invokes it once, on the first frame the queue is empty, then
        /// clears it; a second ExportPages call before that replaces it.
        /// </summary>
        Action callback;

        /// <summary>
        /// Mapped to pixel scale factors by GetQualityFactor: 0.25, 2 and 4.
        /// </summary>
        public enum Quality
        {
            THUMBNAIL,
            MEDIUM, 
            HIGH
        }

        /// <summary>
        /// Recreated for each capture and destroyed right after its pixels are read, so it holds no
        /// image between calls.
        /// </summary>
        private RenderTexture renderTexture;
        PageRenderer pageRenderer;
        CharacterRecord characterRecord;
        AvatarEditor avatarEditorRenderer;
        /// <summary>
        /// Set in Awake to the RectTransform of the page renderer's parent. Its sizeDelta is the
        /// captured area, and FitCurrentPage derives the camera's aspect and size from it.
        /// </summary>
        RectTransform r;
        CameraInput cameraInput;
        /// <summary>
        /// Holds the first manager to wake; later duplicates destroy themselves in Awake.
        /// </summary>
        public static ExportManager Instance;


        /// <summary>
        /// A duplicate returns before touching Instance or any field, so the first manager wins.
        /// The character record is looked up including inactive children because it stays hidden
        /// except while a character sheet is rendered. Awake needs a PageRenderer child whose
        /// parent has a RectTransform.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                DestroyImmediate(this.gameObject);
                return;
            }
            Instance = this;

            pageRenderer = GetComponentInChildren<PageRenderer>();
            characterRecord = GetComponentInChildren<CharacterRecord>(true);
            avatarEditorRenderer = GetComponentInChildren<AvatarEditor>();
            c = GetComponent<Camera>();
            r = pageRenderer.transform.parent.GetComponent<RectTransform>();
            works = new Queue<Thread>();
        }

        /// <summary>
        /// At most one thread is removed and one started per frame. Because the Stopped check comes
        /// before the Unstarted check, a finished head is dropped and the next write started in the
        /// same frame. The callback check also passes when nothing was queued, so a callback stored
        /// with no writes fires on the next frame.
        /// </summary>
        private void Update()
        {
            if(works != null && works.Count > 0 && works.Peek() != null && works.Peek().ThreadState == ThreadState.Stopped)
            {
                works.Dequeue();
            }
            if (works != null && works.Count > 0 && works.Peek() != null && works.Peek().ThreadState == ThreadState.Unstarted)
            {
                works.Peek().Start();
            }

            if(callback != null && works != null && works.Count == 0)
            {
                callback?.Invoke();
                callback = null;
            }
        }

        /// <summary>
        /// The aspect is r's width over its height. The orthographic size, which is half the
        /// visible height, is height/200, so one world unit covers 100 layout units. Example: r at
        /// 1920×1080 gives aspect 1.78 and size 5.4. Callers resize r first and disable the camera
        /// after rendering.
        /// </summary>
        private void FitCurrentPage()
        {
            c.enabled = true;
            c.aspect = r.sizeDelta.x / r.sizeDelta.y;
            c.orthographicSize = r.sizeDelta.y / 200f;
        }

        /// <summary>
        /// Replaces characters that are not allowed in Windows file names, and the dot, with
        /// underscores. A name made only of such characters becomes "BD-PELVOTIX".
        /// </summary>
        private string ParseFileName(string originalPath)
        {
            string tmp = originalPath.Replace("?", "_");
            tmp = tmp.Replace("<", "_");
            tmp = tmp.Replace(">", "_");
            tmp = tmp.Replace(":", "_");
            tmp = tmp.Replace("\"", "_");
            tmp = tmp.Replace("\\", "_");
            tmp = tmp.Replace("/", "_");
            tmp = tmp.Replace("|", "_");
            tmp = tmp.Replace("*", "_");
            tmp = tmp.Replace(".", "_");

            // The test runs after replacement, so an empty name, or one already made only of
            // underscores, also takes the fallback; "a.b" becomes "a_b".
            if (tmp.Replace("_", "") == "")
                tmp = "BD-PELVOTIX";

            return tmp;
        }

        /// <summary>
        /// Renders every page at the given quality, splitting tall pages into bands of at most 8000
        /// pixels, and collects all bands in page order before asking where to save. For one page
        /// the default name adds its number: project "Comic", page 3 gives "Comic3.pdf". The
        /// callback clears the loading state and dismisses the modal whether or not the user saved,
        /// because ExportComicsAsPDF calls it on both paths.
        /// </summary>
        public void ExportPagesToPDF(List<PageData> pages, Quality quality)
        {
            LoadingManager.Instance.SetLoadingStatus(true, () => 
            {
                List<Texture2D> images = new List<Texture2D>();
                foreach (PageData page in pages)
                {
                    images.AddRange(GetPageTextures(page, quality, 8000));
                }
                var projName = MakeValidFileName(ProjectManager.Instance.activeComicProject.name);
                string defaultName = (pages.Count == 1) ? projName + pages[0].pageNumber.ToString() + ".pdf" : projName + ".pdf";
                ExportComicsAsPDF(images.ToArray(), () => {
                    LoadingManager.Instance.SetLoadingStatus(false); 
                    ModalManager.DissMissModal(); 
                }, defaultName);
            });
        }

        /// <summary>
        /// Renders one panel with ExportCaseByID and offers it as a one-page PDF, named from the
        /// project name as it stands plus the page number.
        /// </summary>
        public void ExportCaseToPDF(PageData page, Guid caseId, Quality quality)
        {
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                Texture2D image = ExportCaseByID(page, caseId);
                List<Texture2D> images = new List<Texture2D>();
                images.Add(image);
                var projName = ProjectManager.Instance.activeComicProject.name;
                string defaultName = projName + page.pageNumber.ToString() + ".pdf";
                ExportComicsAsPDF(images.ToArray(), () => {
                    LoadingManager.Instance.SetLoadingStatus(false); 
                    ModalManager.DissMissModal();
                }, defaultName);
            });
        }

        /// <summary>
        /// Export single page texture
        /// </summary>
        public List<Texture2D> GetPageTextures(PageData page, Quality quality, int maxHeight = 8000, bool justOne = false)
        {
            List<Texture2D> textures = new List<Texture2D>();

            // Loads the page into the renderer; every later size and position change applies to
            // that page.
            pageRenderer.Hydrate(page, keepOldReference: false);

            RectTransform panelRect = pageRenderer.GetComponent<RectTransform>();

            // r takes the page size times the factor, while the panel keeps the page's own size
            // and is scaled by the same factor, so the page fills r. Example: an 800×1200 page at
            // MEDIUM gives r 1600×2400 and a panel scale of 2.
            var factor = GetQualityFactor(quality);
            {
                r.sizeDelta = new Vector2(page.width * factor, page.height * factor);
                panelRect.localScale = Vector3.one * factor;
                panelRect.sizeDelta = new Vector3(page.width, page.height);
            }

            var pos = panelRect.localPosition;

            // avoid black texture
            var r_size_int_x = Mathf.RoundToInt(r.sizeDelta.x);
            var r_size_int_y = Mathf.RoundToInt(r.sizeDelta.y);

            var fullHeight = r_size_int_y;

            // Number of horizontal bands. At HIGH a page 3000 high is 12000 pixels, so with
            // maxHeight 8000 n is 2, with band heights 8000 and then 4000.
            var n = Mathf.CeilToInt((float) r_size_int_y / maxHeight);
            for (var i = 0; i < n; ++i)
            {
                var h = Mathf.Min(fullHeight - i * maxHeight, maxHeight);
                // Moves the panel so that band i falls inside the shrunken r. In the 12000-pixel
                // example the panel's y is -2000 for band 0 and 4000 for band 1, exposing the top
                // 8000 rows and then the bottom 4000.
                var newPos = Vector3.down * 0.5f * r_size_int_y + Vector3.up * (0.5f * h + i * maxHeight);
                panelRect.localPosition = newPos;
                // r now has the band's size, and FitCurrentPage below refits the camera to it.
                r.sizeDelta = new Vector2(r_size_int_x, h);

                renderTexture = new RenderTexture(r_size_int_x, h, 24);
                c.targetTexture = renderTexture;

                Texture2D tex = new Texture2D(r_size_int_x, h, TextureFormat.RGB24, false);

                FitCurrentPage();
                c.targetTexture = renderTexture;
                c.Render();
                // ReadPixels copies from RenderTexture.active, so it is set after rendering. Both
                // it and the camera target are reset before the render texture is destroyed.
                RenderTexture.active = renderTexture;
                tex.ReadPixels(new Rect(0, 0, r_size_int_x, h), 0, 0);
                c.targetTexture = null;
                c.enabled = false;
                RenderTexture.active = null;
                Destroy(renderTexture);
                
                // Watermark only last page
                if (justOne || i == n - 1)
                {
                    // tmpFactor scales the watermark relative to HIGH: 1 at HIGH, 0.5 at MEDIUM,
                    // 0.0625 at THUMBNAIL. The anchor is half the scaled watermark width in from
                    // the right edge and half its height above y = 0. A 400×100 watermark on a
                    // 3200-wide HIGH band gives (3000, 50).
                    float tmpFactor = factor * (1 / GetQualityFactor(Quality.HIGH));
                    Vector2 posFin = new Vector2((tex.width - watermark.width * tmpFactor / 2), watermark.height * tmpFactor / 2);

                    Texture2D watermarkTexture = GameManager.Instance.currentLanguage == GameManager.Language.FRENCH ? watermark : watermark_EN;
                    DrawTools.ApplyTexture(tex, watermarkTexture, posFin, DrawProperties.DrawType.Interpolate, tmpFactor);
                }

                textures.Add(tex);
                // With justOne only band 0 is rendered, and that band is the one watermarked.
                if (justOne) break;
            }

            return textures;
        }

        public Texture2D GetPageTexture(PageData page, Quality quality)
        {
            // Uses 1600-pixel bands and justOne, so only the top band comes back, watermarked. A
            // page 2400 pixels tall at this quality yields its top 1600 rows, and a shorter page
            // comes back whole.
            return GetPageTextures(page, quality, 1600, true)[0];
        }

        /// <summary>
        /// Export animation of a page as a video.
        /// </summary>
        /// <param name="pages">The data of the pages to export</param>
        /// <param name="quality">The quality of the video</param>
        /// <param name="path">The path to the output directory or file if fixedPath == true</param>
        /// <param name="fixedPath">Do path represent a file path ?</param>
        public void ExportAnimatedPages(List<PageData> pages, Quality quality, string path = null, bool fixedPath = false)
        {
            // Each page becomes a task on a stack, so pages are recorded in reverse list order.
            // EndOfRecord is every recording's completion callback: it pops and starts the next
            // task, and once the stack is empty it clears the loading state. An empty list clears
            // it at once.
            LoadingManager.Instance.SetLoadingStatus(true, () => {
                Stack<Action> tasks = new Stack<Action>();

                Action EndOfRecord = new Action(() =>
                {
                    if(tasks.Count == 0)
                    {
                        LoadingManager.Instance.SetLoadingStatus(false);
                        return;
                    }
                    tasks.Pop().Invoke();
                });

                foreach (var page in pages)
                    tasks.Push(new Action(() => { ExportAnimatedPage(page, quality, EndOfRecord, path, fixedPath); }));

                // Starts the chain. With a null path each ExportAnimatedPage calls back
                // immediately, so the whole chain runs through without recording.
                EndOfRecord();
            });
        }

        /// <summary>
        /// Stages the page on a 1920×1080 rect at scale 1 and has the renderer show only the
        /// requested panel full screen. r is resized to the size the renderer reports, so the
        /// texture matches the panel's displayed size. ClearCaseFilter at the end returns the
        /// renderer to showing the whole page.
        /// </summary>
        public Texture2D ExportCaseByID(PageData page, Guid caseId)
        {
            pageRenderer.Hydrate(page, keepOldReference: false);

            RectTransform panelRect = pageRenderer.GetComponent<RectTransform>();

            var widthRatio = 1920f / page.width;
            var heightRatio = 1080f / page.height;

            var ratio = Mathf.Min(widthRatio, heightRatio);

            r.sizeDelta = new Vector2(1920, 1080);
           
            panelRect.localScale = Vector3.one;

            panelRect.sizeDelta = new Vector3(1920, 1080);

            if (!Directory.Exists(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages")))
                Directory.CreateDirectory(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages"));

            FitCurrentPage();

            Vector3 scale = pageRenderer.transform.localScale;

            List<Guid> caseIDOrdered = ProjectManager.Instance.activeComicProject.isReadingLeftToRigth ? page.graph.GetOrderedCase() : page.graph.GetRightOrderedCase();

            pageRenderer.transform.localScale = scale;
            
            // The returned size becomes r's size, and FitCurrentPage refits the camera to it
            // before the render.
            var displaySize = pageRenderer.DisplaySpecificCaseFullScreen(caseId);
            
            r.sizeDelta = new Vector2(displaySize.x, displaySize.y) ;
                
            FitCurrentPage();
                
            int r_size_int_x = Mathf.RoundToInt(r.sizeDelta.x);
            int r_size_int_y = Mathf.RoundToInt(r.sizeDelta.y);
                
            renderTexture = new RenderTexture(r_size_int_x, r_size_int_y, 24);
            c.targetTexture = renderTexture;

            Texture2D div_tex = new Texture2D(r_size_int_x, r_size_int_y, TextureFormat.RGB24, false);

            c.Render();
            RenderTexture.active = renderTexture;
            div_tex.ReadPixels(new Rect(0, 0, r_size_int_x, r_size_int_y), 0, 0);
            c.targetTexture = null;
            c.enabled = false;
            RenderTexture.active = null;
            Destroy(renderTexture);

            pageRenderer.ClearCaseFilter();

            return div_tex;
        }


        /// <summary>
        /// Any value outside the three members yields 1. Example: a page 1000 wide becomes 250,
        /// 2000 or 4000 pixels wide.
        /// </summary>
        private float GetQualityFactor(Quality quality)
        {
            return quality == Quality.THUMBNAIL ? 0.25f : quality == Quality.MEDIUM ? 2f : quality == Quality.HIGH ? 4 : 1f;
        }

        /// <summary>
        /// Sets the camera's clear colour, which fills whatever the page does not cover. It stays
        /// in effect for later captures until changed.
        /// </summary>
        public void SetColor(Color color)
        {
            c.backgroundColor = color;
        }

        /// <summary>
        /// Swaps the page renderer for the character record, renders the sheet into a 1654×2339
        /// area, restores both objects, then offers a PDF. The 846×1544 record scaled by 1.55
        /// measures about 1311×2393.
        /// </summary>
        public void ExportCharacterAsPDF(CharacterData character)
        {
            List<Texture2D> textures = new List<Texture2D>();
            pageRenderer.gameObject.SetActive(false);

            characterRecord.gameObject.SetActive(true);
            characterRecord.RefreshFromCharacter(character);

            RectTransform panelRect = characterRecord.GetComponent<RectTransform>();

            r.sizeDelta = new Vector2(1654, 2339);
            panelRect.localScale = Vector3.one * 1.55f;
            panelRect.sizeDelta = new Vector3(846, 1544);

            int r_size_int_x = Mathf.RoundToInt(r.sizeDelta.x);
            int r_size_int_y = Mathf.RoundToInt(r.sizeDelta.y);

            var pos = panelRect.localPosition;

            // With r fixed at 2339 pixels high, n is always 1, so the sheet is one band with the
            // watermark at full size.
            var n = Mathf.CeilToInt((float)r_size_int_y / 2339);
            for (var i = 0; i < n; ++i)
            {
                var h = 2339;
                var newPos = Vector3.down * 0.5f * r_size_int_y + Vector3.up * (0.5f * h + i * 2339);
                panelRect.localPosition = newPos;
                r.sizeDelta = new Vector2(r_size_int_x, h);

                renderTexture = new RenderTexture(r_size_int_x, h, 24);
                c.targetTexture = renderTexture;

                Texture2D tex = new Texture2D(r_size_int_x, h, TextureFormat.RGB24, false);

                FitCurrentPage();
                c.targetTexture = renderTexture;
                c.Render();
                RenderTexture.active = renderTexture;
                tex.ReadPixels(new Rect(0, 0, r_size_int_x, h), 0, 0);
                tex.Apply();
                c.targetTexture = null;
                c.enabled = false;
                RenderTexture.active = null;
                Destroy(renderTexture);

                {
                    float tmpFactor = 1f;
                    Vector2 posFin = new Vector2((tex.width - watermark.width * tmpFactor / 2), watermark.height * tmpFactor / 2);

                    Texture2D watermarkTexture = GameManager.Instance.currentLanguage == GameManager.Language.FRENCH ? watermark : watermark_EN;
                    DrawTools.ApplyTexture(tex, watermarkTexture, posFin, DrawProperties.DrawType.Interpolate, tmpFactor);
                }

                textures.Add(tex);
            }

            pageRenderer.gameObject.SetActive(true);
            characterRecord.gameObject.SetActive(false);

            // The callback only clears the loading state. If the user saves, GeneratePdfFromComics
            // destroys the textures once the PDF is written.
            ExportComicsAsPDF(textures.ToArray(), () => { LoadingManager.Instance.SetLoadingStatus(false); }, "Personnage.pdf");
        }

        /// <summary>
        /// Uses the same banding as GetPageTextures with fixed 8000-pixel bands, but every band is
        /// watermarked, encoded to PNG and written by a queued thread. The files therefore appear
        /// only after Update works through the queue. A thumbnail first switches the post-process
        /// effect to NONE.
        /// </summary>
        public void ExportPage(PageData page, Quality quality, string path = null, bool isFilePath = false, bool share = false)
        {
            if (quality == Quality.THUMBNAIL)
                GetComponent<PostProcessEffect>().Current = PostProcessEffect.Effect.NONE;

            pageRenderer.Hydrate(page, keepOldReference: false);

            RectTransform panelRect = pageRenderer.GetComponent<RectTransform>();

            var factor = GetQualityFactor(quality);
            {
                r.sizeDelta = new Vector2(page.width * factor, page.height * factor);
                panelRect.localScale = Vector3.one * factor;
                panelRect.sizeDelta = new Vector3(page.width, page.height);
            }

            var pos = panelRect.localPosition;

            // avoid black texture
            var r_size_int_x = Mathf.RoundToInt(r.sizeDelta.x);
            var r_size_int_y = Mathf.RoundToInt(r.sizeDelta.y);

            var offsetHeight = 8000;
            var fullHeight = r_size_int_y;

            var n = Mathf.CeilToInt((float)r_size_int_y / offsetHeight);
            for (var i = 0; i < n; ++i)
            {
                var h = Mathf.Min(fullHeight - i * offsetHeight, offsetHeight);
                var newPos = Vector3.down * 0.5f * r_size_int_y + Vector3.up * (0.5f * h + i * offsetHeight);
                panelRect.localPosition = newPos;
                r.sizeDelta = new Vector2(r_size_int_x, h);

                renderTexture = new RenderTexture(r_size_int_x, h, 24);
                c.targetTexture = renderTexture;

                Texture2D tex = new Texture2D(r_size_int_x, h, TextureFormat.RGB24, false);

                FitCurrentPage();
                c.targetTexture = renderTexture;
                c.Render();
                RenderTexture.active = renderTexture;
                tex.ReadPixels(new Rect(0, 0, r_size_int_x, h), 0, 0);
                c.targetTexture = null;
                c.enabled = false;
                RenderTexture.active = null;
                Destroy(renderTexture);

                if (!Directory.Exists(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages")))
                    Directory.CreateDirectory(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages"));

                if (!Directory.Exists(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Thumbnails")))
                    Directory.CreateDirectory(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Thumbnails"));

                // Default targets are Exports/Pages/<page id>.png under the project, with "-0",
                // "-1" and so on for multi-band pages, or Exports/Thumbnails/<page id>.png for
                // thumbnails. Thumbnails are always written there.
                string tmpPath = quality != Quality.THUMBNAIL ? Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages", page.id + (n > 1 ? "-" + i : "") + ".png") : Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Thumbnails", page.id + ".png");

                // A caller path is used only for non-thumbnails. As a folder, names come from
                // GetTmpPath, whose band suffix starts at 1. As a file, a multi-band page gets
                // "-i", counted from 0, in place of the extension plus ".png": "out/page.png"
                // gives "out/page-0.png" and "out/page-1.png".
                if (path != null && quality != Quality.THUMBNAIL)
                {
                    if (!isFilePath)
                    {
                        if (!Directory.Exists(path))
                            Directory.CreateDirectory(path);

                        tmpPath = GetTmpPath(path, page, i, n > 1);
                    }
                    else
                    {
                        if (n > 1)
                        {
                            int dotIndex = path.LastIndexOf(".");
                            tmpPath = path.Substring(0, dotIndex) + "-" + i + ".png";
                        }
                        else
                            tmpPath = path;
                    }
                }
                // Same scaling as in GetPageTextures: the watermark is full size at HIGH and 1/16
                // at THUMBNAIL.
                float tmpFactor = factor * (1 / GetQualityFactor(Quality.HIGH));
                {
                    Vector2 posFin = new Vector2((tex.width - watermark.width * tmpFactor / 2), (watermark.height * tmpFactor / 2));

                    Texture2D watermarkTexture = GameManager.Instance.currentLanguage == GameManager.Language.FRENCH ? watermark : watermark_EN;
                    DrawTools.ApplyTexture(tex, watermarkTexture, posFin, DrawProperties.DrawType.Interpolate, tmpFactor);
                }

                // Encoding and destroying the texture stay on the main thread; the worker thread
                // receives only the byte array. pngTex and tmpPath are declared inside the loop,
                // so each thread captures its own band's values.
                var pngTex = tex.EncodeToPNG();
                Destroy(tex);
                GameManager.CleanMemory();

                Thread kernel = new Thread(() =>
                {
                    BinaryWriter writer = new BinaryWriter(File.Open(tmpPath, FileMode.Create));
                    writer.Write(pngTex);
                    writer.Flush();
                    writer.Close();
                    // Dropping the reference once written lets the encoded image be collected
                    // before the rest of the queue finishes.
                    pngTex = new byte[0];
                    GC.Collect();
                    
                });
                works.Enqueue(kernel);
            }
        }

        /// <summary>
        /// Renders each panel of the page full screen, in the reading order picked by the project's
        /// left-to-right flag. Each is queued as Exports/Pages/Case-1.png, Case-2.png and so on
        /// under the project. Numbering restarts for every page, so a later call overwrites earlier
        /// panel files.
        /// </summary>
        public void ExportCaseByCase(PageData page)
        {
            pageRenderer.Hydrate(page, keepOldReference: false);

            RectTransform panelRect = pageRenderer.GetComponent<RectTransform>();

            var widthRatio = 1920f / page.width;
            var heightRatio = 1080f / page.height;

            var ratio = Mathf.Min(widthRatio, heightRatio);

            r.sizeDelta = new Vector2(1920, 1080);
           
            panelRect.localScale = Vector3.one;

            panelRect.sizeDelta = new Vector3(1920, 1080);

            if (!Directory.Exists(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages")))
                Directory.CreateDirectory(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages"));

            FitCurrentPage();

            // The renderer's scale is captured once and reapplied before each panel, so every
            // panel starts from the same scale.
            Vector3 scale = pageRenderer.transform.localScale;

            List<Guid> caseIDOrdered = ProjectManager.Instance.activeComicProject.isReadingLeftToRigth ? page.graph.GetOrderedCase() : page.graph.GetRightOrderedCase();
            for (var i = 0; i < caseIDOrdered.Count; ++i)
            {
                pageRenderer.transform.localScale = scale;
                
                // As in ExportCaseByID, the reported size becomes r's size and the camera is
                // refitted before rendering.
                var displaySize = pageRenderer.DisplaySpecificCaseFullScreen(caseIDOrdered[i]);
                
                r.sizeDelta = new Vector2(displaySize.x, displaySize.y) ;
                
                FitCurrentPage();
                
                int r_size_int_x = Mathf.RoundToInt(r.sizeDelta.x);
                int r_size_int_y = Mathf.RoundToInt(r.sizeDelta.y);
                
                renderTexture = new RenderTexture(r_size_int_x, r_size_int_y, 24);
                c.targetTexture = renderTexture;

                Texture2D div_tex = new Texture2D(r_size_int_x, r_size_int_y, TextureFormat.RGB24, false);

                c.Render();
                RenderTexture.active = renderTexture;
                div_tex.ReadPixels(new Rect(0, 0, r_size_int_x, r_size_int_y), 0, 0);
                c.targetTexture = null;
                c.enabled = false;
                RenderTexture.active = null;
                Destroy(renderTexture);

                string pagetmpPath = Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Pages", "Case-" +( i+1)+ ".png");

                var pngTex = div_tex.EncodeToPNG();
                Destroy(div_tex);

                Thread kernel = new Thread(() =>
               {
                   BinaryWriter writer = new BinaryWriter(File.Open(pagetmpPath, FileMode.Create));
                   writer.Write(pngTex);
                   writer.Flush();
                   writer.Close();
               });

                works.Enqueue(kernel);
            }
          
        }

        /// <summary>
        /// Stages the page at 1920×1080, then either records it or, with a null path, calls back at
        /// once. Recording is started from the loading-state callback: the renderer's Animate
        /// receives StartRecord and EndRecord, which switch the frame-rate and capture components
        /// on and off.
        /// </summary>
        public void ExportAnimatedPage(PageData page, Quality quality, Action callback, string path = null, bool isFilePath = false)
        {
            // Initial render case is needed to avoid overlapping when fit to page
            pageRenderer.Hydrate(page, keepOldReference: false);

            RectTransform panelRect = pageRenderer.GetComponent<RectTransform>();
            var widthRatio = 1920f / page.width;
            var heightRatio = 1080f / page.height;

            var ratio = Mathf.Min(widthRatio, heightRatio);

            r.sizeDelta = new Vector2(1920, 1080);
            panelRect.localScale = Vector3.one;
            panelRect.sizeDelta = new Vector3(1920, 1080);

            // avoid black texture
            var r_size_int_x = Mathf.RoundToInt(r.sizeDelta.x);
            var r_size_int_y = Mathf.RoundToInt(r.sizeDelta.y);

            FitCurrentPage();

            var frameRate = GetComponent<FrameRateController>();
            var capture = GetComponent<CameraCapture>();
            if (path != null)
            {
                // Create directory if it's not
                if (!isFilePath)
                {
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    var projName = MakeValidFileName(ProjectManager.Instance.activeComicProject.name);
                    // Folder mode names the video after the project and page number, such as
                    // "Comic_4.mp4"; the full path is wrapped in double quotes before being given
                    // to the capture component.
                    capture.Path = "\"" + Path.Combine(path, projName + "_" + page.pageNumber + ".mp4") + "\"";
                }
                else
                {
                    capture.Path = "\"" + path + "\"";
                }

                // Start video recording
                Action StartRecord = new Action(() =>
                {
                    // The clear colour is set to the page colour just before capture starts, so
                    // the video background matches the page.
                    SetColor(page.pageColor.GetColor());

                    frameRate.enabled = true;
                    capture.enabled = true;
                });

                // Call the callback after finish video recording
                Action EndRecord = new Action(() =>
                {
                    capture.enabled = false;
                    frameRate.enabled = false;

                    // The callback runs only after both components are disabled; in
                    // ExportAnimatedPages it starts the next page.
                    callback?.Invoke();
                });

                LoadingManager.Instance.SetLoadingStatus(true, () => { pageRenderer.Animate(StartRecord, EndRecord); });
            }
            else
            {
                callback?.Invoke();
            }
        }
        
        /// <summary>
        /// Encodes before destroying, since the texture is gone afterwards; pass dontDestroy to
        /// keep it. A file is written only if the dialog returns a path whose extension is exactly
        /// ".png" (the comparison is case-sensitive), and only once Update starts the queued
        /// thread.
        /// </summary>
        public void SaveTextureToPNG(Texture2D tex, string defaultName, bool dontDestroy = false)
        {
            var png = tex.EncodeToPNG();
            if (!dontDestroy)
            {
                Destroy(tex);
            }
            var f = StandaloneFileBrowser.SaveFilePanelAsync("Enregistrement PNG", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                defaultName, new[] { new ExtensionFilter("PNG files", "png") }, (path) =>
                {
                    if (path != null)
                    {
                        if (Path.GetExtension(path) == ".png")
                        {
                            Thread kernel = new Thread(() =>
                            {
                                BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create));
                                writer.Write(png);
                                writer.Flush();
                                writer.Close();
                            });

                            works.Enqueue(kernel);
                        }
                    }
                });

        }
        
        /// <summary>
        /// Unlike the other PNG savers, this one writes synchronously on the calling thread.
        /// Without a path the target is Exports/Avatar/tmp-&lt;id&gt; under the root path, with no
        /// extension, and that folder must already exist. With a path, its folder is created and
        /// the file is &lt;path&gt;/&lt;id&gt;.png.
        /// </summary>
        public void SaveTextureToPNGAuto(string id, Texture2D tex, string path, bool destroy = true)
        {
            var png = tex.EncodeToPNG();
            if (destroy)
                Destroy(tex);

            Resources.UnloadUnusedAssets();
            GC.Collect();

            string pagetmpPath = Path.Combine(GameManager.RootPath, "Exports", "Avatar", "tmp-" + id);
            
            if (path != null)
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                pagetmpPath = GetTmpPathAvatar(path, id, 0);
            }

            BinaryWriter writer = new BinaryWriter(File.Open(pagetmpPath, FileMode.Create));
            writer.Write(png);
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Queues a write to exactly fullPath. Its folder must already exist, because nothing here
        /// creates it.
        /// </summary>
        public void SaveTextureToPNGAutoFullPath(Texture2D tex, string fullPath, bool destroy = true)
        {
            var png = tex.EncodeToPNG();
            if (destroy)
                Destroy(tex);

            Resources.UnloadUnusedAssets();
            GC.Collect();
            
            Thread kernel = new Thread(() =>
            {
                BinaryWriter writer = new BinaryWriter(File.Open(fullPath, FileMode.Create));
                writer.Write(png);
                writer.Flush();
                writer.Close();

                png = new byte[0];
                GC.Collect();
            });

            works.Enqueue(kernel);
        }

        /// <summary>
        /// The PDF is written synchronously inside the dialog callback, and the callback runs
        /// whether the user saved or cancelled.
        /// </summary>
        public void ExportTextureAsPDF(Texture2D source, Action callback = null, string defaultName = "Image.pdf")
        {
            var f = StandaloneFileBrowser.SaveFilePanelAsync("Export Pdf", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                defaultName, new[] { new ExtensionFilter("Pdf files", "pdf") }, (path) =>
                {
                    if (path != null && Path.GetExtension(path) == ".pdf")
                        GeneratePdfFomTexture(path, source);
                    callback?.Invoke();
                });
        }

        /// <summary>
        /// Both branches invoke callback, directly or at the end of the coroutine, so callers must
        /// pass one. The textures are destroyed only after a valid save path is chosen.
        /// </summary>
        public void ExportComicsAsPDF(Texture2D[] source, Action callback = null, string defaultName = "WebToon.pdf")
        {
            var f = StandaloneFileBrowser.SaveFilePanelAsync("Export Pdf", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                defaultName, new[] { new ExtensionFilter("Pdf files", "pdf") }, (path) =>
                {
                    if (path != null && Path.GetExtension(path) == ".pdf")
                    {
                        StartCoroutine(GeneratePdfFromComics(source, path, callback));
                    }
                    else
                    {
                        callback();
                    }
                });
        }

        public void ExportScriptAsTxt(ScriptData script, Action callback = null, string defaultName = "Script.txt")
        {
            var f = StandaloneFileBrowser.SaveFilePanelAsync("Export Txt", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                defaultName, new[] { new ExtensionFilter("fichier texte", "txt") }, (path) =>
                {
                    if (path != null && Path.GetExtension(path) == ".txt")
                    {
                        GenerateTxtFromScript(script, path);
                        callback?.Invoke();
                    }
                    else
                    {
                        callback?.Invoke();
                    }
                });
        }

        public void GeneratePdfFomTexture(string targetPath, Texture2D image)
        {
            sharpPDF.pdfDocument myDoc = new sharpPDF.pdfDocument(Path.GetFileNameWithoutExtension(targetPath), "", false);

            // width = texture.height !
            myDoc.addPage(image.height, image.width).addImage(image.EncodeToJPG(), 0, 0, image.height, image.width);
            myDoc.createPDF(targetPath);
        }

        /// <summary>
        /// Adds one page per texture and yields a frame after each, so long exports spread across
        /// frames. After the file is written every texture is destroyed, so the caller's array must
        /// not be used again. An empty array writes nothing but still cleans memory and calls back;
        /// callback must not be null.
        /// </summary>
        public IEnumerator GeneratePdfFromComics(Texture2D[] images, string targetPath, Action callback = null)
        {
            if (images.Length > 0)
            {
                sharpPDF.pdfDocument myDoc = new sharpPDF.pdfDocument(Path.GetFileNameWithoutExtension(targetPath), "", false);

                foreach (var image in images)
                {
                    // width = texture.height !
                    myDoc.addPage(image.height, image.width).addImage(image.EncodeToJPG(), 0, 0, image.height, image.width);
                    yield return null;
                }

                myDoc.createPDF(targetPath);

                for (var i = images.Length - 1; i >= 0; --i)
                {
                    Destroy(images[i]);
                }
            }
            
            GameManager.CleanMemory();
            
            callback();
            yield return null;
        }

        private void GenerateTxtFromScript(ScriptData script, string targetPath)
        {
            // Forces a .txt extension in the same folder: "notes.md" becomes "notes.txt".
            if (Path.GetExtension(targetPath) != ".txt")
                targetPath = Path.Combine(Path.GetDirectoryName(targetPath), Path.GetFileNameWithoutExtension(targetPath) + ".txt");

            // An existing file is deleted and recreated; both branches write the same text.
            if (!File.Exists(targetPath))
            {
                StreamWriter writer = File.CreateText(targetPath);
                writer.Write(GenerateScriptStructure(script));
                writer.Close();
            }
            else
            {
                File.Delete(targetPath);
                StreamWriter writer = File.CreateText(targetPath);
                writer.Write(GenerateScriptStructure(script));
                writer.Close();
            }
        }

        /// <summary>
        /// Builds plain text indented by level: the header, each page at four spaces, each panel at
        /// eight, and its description and dialogue lines at twelve. A blank line follows the
        /// header, every page heading and every panel.
        /// </summary>
        private string GenerateScriptStructure(ScriptData script)
        {
            string structure = "";
            structure += "Script : \n";
            structure += "\n";

            foreach (PageScript p in script.storyboard)
            {
                structure += "    Page " + p.number + "\n";
                structure += "\n";
                foreach (FrameScript f in p.frameScripts)
                {
                    structure += "        Case : " + f.number + "\n";
                    // Newlines are flattened to spaces so each description and each line of
                    // dialogue stays on one line; the script data itself keeps them.
                    structure += "            Description : " + f.description.Replace("\n", " ") + "\n";
                    foreach (BubbleScript b in f.bubbleScripts)
                    {
                        CharacterData character = new CharacterData();
                        // TryGetValue overwrites the preallocated value, so for an unknown id
                        // character holds the dictionary's default and the null check selects the
                        // narrator line.
                        CharacterManager.Instance.GetAvailableCharacters().TryGetValue(b.idCharacter, out character);
                        string text = b.text.Replace("\n", " ");
                        if (character != null)
                            structure += "            -" + character.name + " : \"" + text + "\"\n";
                        else
                            structure += "            -Narrateur : \"" + text + "\"\n";
                    }
                    structure += "\n";
                }
            }

            return structure;
        }

        public string GetTmpPath(string path, PageData page, int pageSection = 0, bool many = false)
        {
            var projName = MakeValidFileName(ProjectManager.Instance.activeComicProject.name);
            // Example: project "My/Comic", page 5 gives "My_Comic_5.png" for a single band, or
            // "My_Comic_5-1.png" for section 0 of several, since sections are shown from 1.
            return many ? Path.Combine(path, projName + "_" + page.pageNumber + "-" + (pageSection + 1) + ".png") : Path.Combine(path, projName + "_" + page.pageNumber + ".png");

        }
        
        public string GetTmpPathAvatar(string path, string id, int pageSection = 0)
        {
            return Path.Combine(path, id + ".png");
        }

        /// <summary>
        /// Every run of characters invalid in file names on the current platform becomes one
        /// underscore, and so do trailing dots together with any invalid characters just before
        /// them. "a/b..." becomes "a_b_" and "x//y" becomes "x_y".
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()));
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            
            return System.Text.RegularExpressions.Regex.Replace(name, invalidRegStr, "_");
        }
        
        /// <summary>
        /// Queues the PNG writes for every page into the given folder, then stores callback so that
        /// Update runs it once all writes finish. It replaces any callback still waiting.
        /// </summary>
        public void ExportPages(List<PageData> pages, Quality quality, Action callback, string path = null, bool share = false)
        {
            foreach (var page in pages)
                this.ExportPage(page, quality, path, false, share);
            this.callback = callback;
        }

        public void ExportBDSinglePage(List<PageData> pagesToExport, string label, string defaultName, bool isAnimated, Action callback, bool shareAfterExport = false)
        {
            // The single filter matches the export type: mp4 for animated pages, png otherwise.
            ExtensionFilter[] extensions = { isAnimated ? new ExtensionFilter("Video Files", "mp4") : new ExtensionFilter("Image Files", "png") };

            StandaloneFileBrowser.SaveFilePanelAsync(label, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                defaultName, extensions, (path) =>
                {
                    // A chosen file starts the export: animated pages record into that file;
                    // otherwise only the first page is exported to it, with band suffixes if it is
                    // taller than 8000 pixels at HIGH. callback runs right after the export is
                    // started or queued, not when it finishes, and also when the dialog returns an
                    // empty string.
                    if (path != "")
                    {
                        if (isAnimated)
                        {
                            ExportManager.Instance.ExportAnimatedPages(pagesToExport, ExportManager.Quality.HIGH, path, true);
                        }
                        else
                            ExportManager.Instance.ExportPage(pagesToExport[0], ExportManager.Quality.HIGH, path, true, false);
                    }
                    callback();
                });
        }

        public void ExportBDManyPages(List<PageData> pagesToExport, string label, string defaultName, bool isAnimated, Action callback)
        {
            // Only the first selected folder is used, and it must exist. Static pages go through
            // ExportPages, whose completion clears the loading state; animated pages record one
            // video per page, named by project and page number. callback runs whenever the dialog
            // returns at least one entry, even an empty or missing folder, and before the export
            // completes.
            StandaloneFileBrowser.OpenFolderPanelAsync(label, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            false,
            (paths) =>
            {
                if (paths != null)
                {
                    if (paths.Length > 0)
                    {
                        if (paths[0] != "")
                        {
                            if (Directory.Exists(paths[0]))
                            {
                                if (!isAnimated)
                                {
                                    ExportManager.Instance.ExportPages(pagesToExport, ExportManager.Quality.HIGH, 
                                        () => { LoadingManager.Instance.SetLoadingStatus(false); }, paths[0]);
                                }
                                else
                                    ExportManager.Instance.ExportAnimatedPages(pagesToExport, ExportManager.Quality.HIGH, paths[0]);
                            }
                        }
                        callback();
                    }
                }
            });
        }
    }
}
