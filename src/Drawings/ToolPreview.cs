/*
 * Keeps a UI element under the mouse that previews the active brush's shape, size and texture, can
 * show a zone overlay, and picks a system cursor behaviour for each drawing tool. Start reads the
 * DrawProperties singleton once to set the initial preview, then subscribes so later shape, size,
 * texture and tool changes flow into ChangeTool, SetSize, SetTexture and UpdateCursor. Each
 * preview Image is shown or hidden through the alpha of a CanvasGroup on its GameObject, so every
 * preview Image needs one. UpdateCursor does not change the cursor itself: it stores a
 * CursorSwitch in the public CursorEnter field instead of calling it.
 */
using System;
using System.Collections.Generic;
using PELVOTIX.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Drawings {
    public class ToolPreview : MonoBehaviour {
        public static ToolPreview instance { get; private set; }

        [SerializeField] private Image spherePreview;
        [SerializeField] private Image RectPreview;
        [SerializeField] private Image texturePreview;
        [SerializeField] private Image zonePreview;
        [SerializeField] private Texture2D MWCursor;
        [SerializeField] private Texture2D PBCursor;
        [SerializeField] private Texture2D EDCursor;
        public CursorSwitch CursorEnter;

        private RectTransform Rect;
        private DrawProperties properties;
        private Texture2D buffer;

        /// <summary>
        /// The first instance claims the static reference; any later one removes only this
        /// component with DestroyImmediate, leaving its GameObject in place.
        /// </summary>
        private void Awake() {
            if (instance == null) {
                instance = this;
            }
            else {
                DestroyImmediate(this);
            }
        }

        private void Start() {
            Rect = gameObject.GetComponent<RectTransform>();
            DrawProperties.OnToolChanged += UpdateCursor;
            var t0 = DateTime.Now;
            if (spherePreview != null) spherePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
            if (RectPreview != null) RectPreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
            if (spherePreview != null) RectPreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
            if (texturePreview != null) texturePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
            if (zonePreview != null) zonePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
            buffer = new Texture2D(0, 0, TextureFormat.RGBA32, false);
            // Must be set before SetSize runs, because SetSize reads properties.Ratio.
            properties = DrawProperties.Instance;
            SetTexture(properties.DrawTexture);
            SetSize(properties.DrawSize);
            // The initial state is applied before the shape, size and texture events are
            // subscribed, so the preview matches the current settings from the first frame.
            ChangeTool((int) properties.ToolShape);
            DrawProperties.OnDrawShapeChanged += ChangeTool;
            DrawProperties.OnDrawSizeChanged += SetSize;
            DrawProperties.OnDrawTextureChange += SetTexture;
        }

        /// <summary>
        /// Moves the preview to the mouse position every frame.
        /// </summary>
        private void Update() {
            Rect.position = Input.mousePosition;
        }

        /// <summary>
        /// Takes an int so it can be subscribed to OnDrawShapeChanged. At most one of the sphere,
        /// rect and texture previews ends up visible. The zone preview is never touched here. A
        /// value that matches no case leaves all alphas as they were.
        /// </summary>
        private void ChangeTool(int newShape) {
            switch ((DrawProperties.DrawShape) newShape) {
                case DrawProperties.DrawShape.Round:
                    spherePreview.gameObject.GetComponent<CanvasGroup>().alpha = 1;
                    texturePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    RectPreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    break;
                case DrawProperties.DrawShape.Square:
                    spherePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    texturePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    RectPreview.gameObject.GetComponent<CanvasGroup>().alpha = 1;
                    break;
                case DrawProperties.DrawShape.Texture:
                    spherePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    texturePreview.gameObject.GetComponent<CanvasGroup>().alpha = 1;
                    RectPreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    break;
                case DrawProperties.DrawShape.None:
                    spherePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    texturePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    RectPreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                    break;
            }
        }

        /// <summary>
        /// Each call creates a new texture of dimension's size, with the floats truncated (4.7 by
        /// 3.2 gives 4 by 3, so 12 pixels). Every pixel is cleared, then the core pixels are
        /// painted, then the border pixels, so the border wins where the two overlap.
        /// </summary>
        public void SetZonePreview(Vector2 dimension, List<Vector2> Border, List<Vector2> Core) {
            zonePreview.sprite = Sprite.Create(new Texture2D((int) dimension.x, (int) dimension.y,
                    TextureFormat.ARGB32, false), new Rect(0, 0, (int) dimension.x, (int) dimension.y),
                Vector2.zero);
            Color borderColor = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
            Color coreColor = ColorManager.Instance.GetColor(ColorManager.ColorType.TRANSPARENT);
            // Core pixels end up red at half opacity.
            coreColor = new Color(1, 0, 0, 0.5f);
            Color[] colorBuffer = zonePreview.sprite.texture.GetPixels();
            // Clears every pixel to transparent black, so only Core and Border coordinates become
            // visible.
            for (int i = colorBuffer.Length - 1; i >= 0; i--) {
                colorBuffer[i] = Color.black;
                colorBuffer[i].a = 0;
            }

            foreach (Vector2 coord in Core) {
                int index = DrawTools.GetIndex(coord, dimension);
                // Indices at or past the end of the buffer are skipped.
                if (index < colorBuffer.Length) colorBuffer[index] = coreColor;
            }

            foreach (Vector2 coord in Border) {
                int index = DrawTools.GetIndex(coord, dimension);
                if (index < colorBuffer.Length) colorBuffer[index] = borderColor;
            }

            // Apply uploads the edited pixels; without it the sprite would not show the changes.
            zonePreview.sprite.texture.SetPixels(colorBuffer);
            zonePreview.sprite.texture.Apply();
        }

        /// <summary>
        /// The sphere is a square of the draw size. The rect keeps the draw size as its height and
        /// divides its width by Ratio, so size 20 with Ratio 2 gives 10 by 20.
        /// </summary>
        public void SetSize(int newDrawSize) {
            spherePreview.rectTransform.sizeDelta = new Vector2(newDrawSize, newDrawSize);
            RectPreview.rectTransform.sizeDelta = new Vector2(newDrawSize / properties.Ratio, newDrawSize);
        }

        public void SetTexture(Texture2D newTexture) {
            // On a null texture or an unassigned preview it only logs, and the previous sprite
            // stays in place.
            if (newTexture == null ) {
                Debug.Log("brush null");
                return;
            }

            if (texturePreview == null) {
                Debug.Log("preview null");
                return;
            }

            // A blank ARGB32 texture with the brush's dimensions, pivoted at the bottom-left, is
            // shown at the brush's native pixel size. DrawTools.HighlightTexture then fills it
            // from the brush, using the MAIN and TRANSPARENT colours.
            texturePreview.sprite = Sprite.Create(
                new Texture2D(newTexture.width, newTexture.height, TextureFormat.ARGB32, false),
                new Rect(0, 0, newTexture.width, newTexture.height),
                Vector2.zero);
            texturePreview.rectTransform.sizeDelta = new Vector2(newTexture.width, newTexture.height);
            DrawTools.HighlightTexture(texturePreview.sprite.texture,
                newTexture, ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN),
                ColorManager.Instance.GetColor(ColorManager.ColorType.TRANSPARENT));
        }

        public void DisplayZone() {
            if (zonePreview != null) {
                zonePreview.gameObject.GetComponent<CanvasGroup>().alpha = 1;
                zonePreviewOn = true;
            }
        }

        /// <summary>
        /// Reflects the last DisplayZone or HideZone call, but only changes when zonePreview is
        /// assigned.
        /// </summary>
        public bool zonePreviewOn{get; private set;}

        public void HideZone() {
            if (zonePreview != null) {
                zonePreview.gameObject.GetComponent<CanvasGroup>().alpha = 0;
                zonePreviewOn = false;
            }
        }

        /// <summary>
        /// Switches on DrawProperties.Instance.Tool, not on its argument. Each case sets both the
        /// cursor action and a shape preview. This overrides whatever shape OnDrawShapeChanged last
        /// chose. EyeDropper changes only the cursor, and a tool with no case leaves both the
        /// cursor action and the shape as they were.
        /// </summary>
        public void UpdateCursor(DrawProperties.DrawTool tool) {
            switch (DrawProperties.Instance.Tool) {
                case DrawProperties.DrawTool.None:
                    CursorEnter = ResetCursor;
                    ChangeTool((int) DrawProperties.DrawShape.Round);
                    break;
                case DrawProperties.DrawTool.Spray:
                    CursorEnter = HideCursor;
                    ChangeTool((int) DrawProperties.DrawShape.Round);
                    break;
                case DrawProperties.DrawTool.Eraser:
                    CursorEnter = HideCursor;
                    ChangeTool((int) DrawProperties.DrawShape.Square);
                    break;
                case DrawProperties.DrawTool.Pen:
                    CursorEnter = HideCursor;
                    ChangeTool((int) DrawProperties.DrawShape.Square);
                    break;
                case DrawProperties.DrawTool.Biseau:
                    CursorEnter = HideCursor;
                    ChangeTool((int) DrawProperties.DrawShape.Texture);
                    break;
                case DrawProperties.DrawTool.MagicWand:
                    CursorEnter = DisplayMWCursor;
                    ChangeTool((int) DrawProperties.DrawShape.Round);
                    break;
                case DrawProperties.DrawTool.PaintBucket:
                    CursorEnter = DisplayPBCursor;
                    ChangeTool((int) DrawProperties.DrawShape.Round);
                    break;
                case DrawProperties.DrawTool.EyeDropper:
                    CursorEnter = DisplayEDCursor;
                    break;
            }
        }

        public delegate void CursorSwitch();

        public void ResetCursor() {
            // A null texture restores the system's default cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Cursor.visible = true;
        }

        public void HideCursor() {
            // Restores the default cursor and hides it, so the shape preview stands in for the
            // pointer.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Cursor.visible = false;
        }

        public void DisplayMWCursor() {
            // The hotspot Vector2.zero is the texture's top-left corner.
            Cursor.SetCursor(MWCursor, Vector2.zero, CursorMode.Auto);
            Cursor.visible = true;
        }

        public void DisplayPBCursor() {
            Cursor.SetCursor(PBCursor, Vector2.zero, CursorMode.Auto);
            Cursor.visible = true;
        }

        public void DisplayEDCursor() {
            Cursor.SetCursor(EDCursor, Vector2.zero, CursorMode.Auto);
            Cursor.visible = true;
        }

        public void Initialise() {
        }

        /// <summary>
        /// Hides the zone overlay.
        /// </summary>
        public void Quit() {
            HideZone();
        }
    }
}
