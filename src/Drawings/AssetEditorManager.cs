/*
 * Runs the asset editing screen. It opens an editing session either for a stored local asset
 * looked up by id or for a texture passed in with a save callback. Opening shows the canvas group
 * and initialises the texture editor, tool preview and draw properties, in that order. While a
 * session is open, ChangeMade marks unsaved edits and SaveChanges sends the edited texture to the
 * asset store or to the callback. The quit methods hide the canvas and shut the same three parts
 * down.
 */
namespace PELVOTIX.Drawings
{
    using PELVOTIX.Navigation;
    using PELVOTIX.Serialization;
    using PELVOTIX.Utilities;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class AssetEditorManager : MonoBehaviour
    {
        /// <summary>
        /// Texture editor that receives the starting sprite and is shut down on quit; the read-only
        /// Editor property lets panels such as ConfirmWandPanel reach wand confirm and abort.
        /// </summary>
        [SerializeField] private TextureEditor editor;
        public TextureEditor Editor
        {
            get => editor;
        }

        /// <summary>
        /// Image behind the edit area; InitBackground shows it at half alpha, and ResetBackground
        /// hides it and restores full alpha whenever a session is quit.
        /// </summary>
        [SerializeField] public Image background;

        /// <summary>
        /// Scale applied to both the asset and preview transforms; it is stored only in
        /// UpdateZoomStatus, which ZoomIn and ZoomOut call with 0.25 steps.
        /// </summary>
        private float zoom = 1;

        private ToolPreview preview;
        private DrawProperties properties;

        [SerializeField] private CanvasGroup canvas;
        [SerializeField] private ConfirmWandPanel wandOptions;
        [SerializeField] private CanvasGroup confirmQuitButton;


        /// <summary>
        /// Asset being edited in asset mode; it is null in simple texture mode, where
        /// currentSourceId is a fresh Guid tied to no stored asset.
        /// </summary>
        private AssetSourceData currentAsset;
        private Guid currentSourceId;

        [SerializeField] private Transform AssetTransform;
        [SerializeField] private Transform PreviewTransform;

        [SerializeField] private ScrollRect scroll;

        [SerializeField] private Button RedoButton;
        [SerializeField] private Button UndoButton;

        [SerializeField]
        private ToolTipStackCustom tooltips;

        public static AssetEditorManager Instance { get; private set; }

        /// <summary>
        /// The first manager to wake becomes Instance; any later one destroys only its own
        /// component, leaving its GameObject in place.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
        }

        #region Asset dimensions

        public float Width
        {
            get => editor.GetWidth();
        }

        public float Height
        {
            get => editor.GetHeight();
        }
        #endregion

        private void Start()
        {
            // Both history buttons start disabled until SetUndoDisplay and SetRedoDisplay enable
            // them.
            SetUndoDisplay(false);
            SetRedoDisplay(false);
        }

        private void Update()
        {

        }

        #region integration scripts


        /// <summary>
        /// When true, SaveChanges hands the texture to SimpleTextureCallback instead of writing to
        /// the asset store.
        /// </summary>
        public bool SimpleTextureMode = false;
        private Action<Texture2D> SimpleTextureCallback = null;
        /// <summary>
        /// Opens an existing local asset whose id must be in AssetManager's local dictionary;
        /// otherwise only an error is logged and the canvas is left as it was. Both simple-mode
        /// fields are cleared first, so a save goes to the asset store.
        /// </summary>
        public void Initialise(Guid sourceId)
        {
            SimpleTextureMode = false;
            SimpleTextureCallback = null;
            tooltips.DisplayStack();
            if (AssetManager.instance.localAssetsDictionary.TryGetValue(sourceId, out AssetSourceData asset))
            {
                currentSourceId = sourceId;

                canvas.alpha = 1;
                canvas.interactable = true;
                canvas.blocksRaycasts = true;

                DateTime currentTime = DateTime.Now;
                currentAsset = asset;
                Sprite initialSprite = null;
                initialSprite = asset.Sprite;

                // The singletons are fetched again on each opening, and any that is missing is
                // skipped rather than initialised.
                properties = DrawProperties.Instance;
                preview = ToolPreview.instance;

                if (editor != null)
                {
                    editor.Initialise(initialSprite);
                }
                if (preview != null)
                {
                    preview.Initialise();
                }
                if (properties != null)
                {
                    properties.Initialise();
                }

                Vector2 textureSize = new Vector2(initialSprite.texture.width, initialSprite.texture.height);

                // Fits the texture into the scroll view by dividing by the larger of the height
                // and width ratios, with 1 as a floor so the fit never enlarges. For a 1024x512
                // texture in a 400x300 view, max(1.71, 2.56, 1) = 2.56, which gives 0.39. This
                // local zoom is stored in the field only through UpdateZoomStatus.
                float zoom = 1f / Mathf.Max(textureSize.y / scroll.GetComponent<RectTransform>().rect.height, textureSize.x / scroll.GetComponent<RectTransform>().rect.width, 1f);
                // Rounds down to a quarter step with 0.25 as the minimum: 0.39 becomes 0.25 and
                // 0.8 becomes 0.75.
                zoom = Mathf.Clamp(Mathf.Floor(zoom * 4) / 4, 0.25f, 1f);
                UpdateZoomStatus(zoom);
            }
            else
            {
                Debug.LogError("asset editor did not found the asset");
            }
        }

        /// <summary>
        /// Opens a loose texture for editing; a save with changes then goes to the callback rather
        /// than the asset store.
        /// </summary>
        public void Initialise(Texture2D texture, Action<Texture2D> callback)
        {
            tooltips.DisplayStack();
            SimpleTextureMode = true;
            SimpleTextureCallback = callback;
            currentAsset = null;
            currentSourceId = System.Guid.NewGuid();

            canvas.alpha = 1;
            canvas.interactable = true;
            canvas.blocksRaycasts = true;
            Sprite initialSprite = null;

            if (true)
            {
                // The editor draws on an ARGB32 copy, so the caller's texture is not the one being
                // edited.
                Texture2D copyTexture = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
                copyTexture.SetPixels32(texture.GetPixels32());
                initialSprite = Sprite.Create(copyTexture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }

            properties = DrawProperties.Instance;
            preview = ToolPreview.instance;

            if (editor != null)
            {
                editor.Initialise(initialSprite);
            }
            if (preview != null)
            {
                preview.Initialise();
            }
            if (properties != null)
            {
                properties.Initialise();
            }

            Vector2 textureSize = new Vector2(initialSprite.texture.width, initialSprite.texture.height);

            // Same fit as the asset path, except that 120 is added to the texture height so extra
            // vertical room is left; the value is still at most 1 before rounding.
            float zoom = 1f / Mathf.Max((textureSize.y + 120) / scroll.GetComponent<RectTransform>().rect.height, textureSize.x / scroll.GetComponent<RectTransform>().rect.width, 1f);
            zoom = Mathf.Clamp(Mathf.Floor(zoom * 4) / 4, 0.25f, 2f);
            UpdateZoomStatus(zoom);
        }

        /// <summary>
        /// Shows the given texture behind the edit area at half alpha, then edits a new blank
        /// texture of the same size in simple texture mode, so drawing goes onto a separate layer
        /// over it.
        /// </summary>
        public void InitialiseWithBackground(Texture2D texture, Action<Texture2D> callback)
        {
            InitBackground(texture);
            Texture2D copy = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
            for (int y = 0; y < copy.height; y++)
            {
                for (int x = 0; x < copy.width; x++)
                {
                    // Every pixel starts as transparent white, and Apply uploads the pixels before
                    // the copy is used.
                    copy.SetPixel(x, y, new Color(1f, 1f, 1f, 0f));
                }
            }
            copy.Apply();
            this.Initialise(copy, callback);
        }

        private void InitBackground(Texture2D texture)
        {
            // Applies any pending pixel changes of the caller's texture before a sprite is built
            // from it.
            texture.Apply();
            background.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            background.color = new Color(1, 1, 1, .5f);
            background.gameObject.SetActive(true);
        }

        private void ResetBackground()
        {
            background.gameObject.SetActive(false);
            background.color = new Color(1, 1, 1, 1);
        }
        #endregion

        #region Button responses
        /// <summary>
        /// Closes the session without touching isChanged and shuts the parts down in the order
        /// properties, preview, editor; the modal close callback set in DimensionSelector calls
        /// this.
        /// </summary>
        public void QuitAssetEdition()
        {
            DisplayConfirmationQuit(false);

            ResetBackground();

            canvas.alpha = 0;
            canvas.interactable = false;
            canvas.blocksRaycasts = false;

            if (properties != null)
            {
                properties.Quit();
            }
            if (preview != null)
            {
                preview.Quit();
            }
            if (editor != null)
            {
                editor.Quit();
            }
        }

        /// <summary>
        /// Discards edits: clearing isChanged makes a later SaveChanges do nothing, and the editor
        /// is told to quit without applying before the other parts shut down.
        /// </summary>
        public void QuitWithoutSave()
        {
            DisplayConfirmationQuit(false);
            isChanged = false;

            ResetBackground();

            canvas.alpha = 0;
            canvas.interactable = false;
            canvas.blocksRaycasts = false;

            if (editor != null)
            {
                editor.QuitWithoutApply();
            }
            if (properties != null)
            {
                properties.Quit();
            }
            if (preview != null)
            {
                preview.Quit();
            }
        }

        /// <summary>
        /// Set by ChangeMade and cleared by a save or a discarding quit; it decides whether a quit
        /// request shows the confirmation.
        /// </summary>
        private bool isChanged = false;
        /// <summary>
        /// Does nothing unless an edit was made since the last save. The flag is cleared before
        /// saving, so a second call with no new edits is ignored.
        /// </summary>
        public void SaveChanges(Texture2D changes)
        {
            if (isChanged)
            {
                isChanged = false;

                // Simple mode has no currentAsset, so it has to return here before the asset-store
                // path below.
                if (SimpleTextureMode)
                {
                    SimpleTextureCallback?.Invoke(changes);
                    ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_saved"), ToastManager.ToastStyle.Classic);
                    return;
                }


                // Updates the in-memory sprite of the asset, then the stored texture under the
                // same id.
                currentAsset.RefreshSprite(changes);
                AssetManager.instance.ChangeLocalAssetTexture(currentSourceId, changes);
                AssetManager.instance.ChangeLocalAssetTexture(currentSourceId, changes);

                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_saved"), ToastManager.ToastStyle.Classic);
            }
        }

        public void DisplayWandConfirmation(bool On)
        {
            wandOptions.EnableConfirmation(On);
        }

        /// <summary>
        /// A quit request with no unsaved edits skips the prompt and quits at once; in every other
        /// case the flag only shows or hides the confirmation group.
        /// </summary>
        public void DisplayConfirmationQuit(bool On)
        {
            if (On && !isChanged)
            {
                QuitWithoutSave();
            }
            else
            {
                confirmQuitButton.alpha = On ? 1 : 0;
                confirmQuitButton.interactable = On;
                confirmQuitButton.blocksRaycasts = On;
            }
        }

        /// <summary>
        /// Zoom moves in 0.25 steps between 0.25 and 4: ZoomIn from 3.9 gives 4, and ZoomOut from
        /// 0.3 gives 0.25.
        /// </summary>
        public void ZoomIn()
        {
            float newZoom = zoom + 0.25f;
            newZoom = Mathf.Min(newZoom, 4);
            UpdateZoomStatus(newZoom);
        }
        public void ZoomOut()
        {
            float newZoom = zoom - 0.25f;
            newZoom = Mathf.Max(newZoom, 0.25f);
            UpdateZoomStatus(newZoom);
        }

        public void UpdateZoomStatus(float zoomValue)
        {
            // The vertical scrollbar value is read before rescaling and written back afterwards,
            // so the view keeps its relative vertical position when the content size changes.
            float currentVertical = scroll.verticalScrollbar.value;

            zoom = zoomValue;
            AssetTransform.localScale = Vector3.one * zoom;
            PreviewTransform.localScale = Vector3.one * zoom;

            scroll.verticalScrollbar.value = currentVertical;
        }
        public void SetUndoDisplay(bool On)
        {
            UndoButton.interactable = On;
        }

        public void SetRedoDisplay(bool On)
        {
            RedoButton.interactable = On;
        }

        /// <summary>
        /// Marks the session as having unsaved edits, which makes the next SaveChanges act and
        /// makes a quit request ask for confirmation.
        /// </summary>
        public void ChangeMade()
        {
            isChanged = true;
        }
        #endregion

    }
}
