/*
 * Lets the user paint on and erase a copy of a sprite's pixels inside a UI image, using three
 * same-sized textures: sourceTexture holds the edited pixels, drawTexture holds strokes and
 * paint-bucket previews until they are composited into it, and magicWandTexture is a white mask
 * that erase strokes and magic-wand selections write to before it is applied. Pointer handlers
 * pick a path from the DrawProperties tool mode, shape and type, map the screen point to pixel
 * coordinates, and call DrawTools to draw into a layer and merge it. Snapshots of sourceTexture go
 * onto a capped undo stack before edits reach it, and each new edit clears the redo stack.
 * Initialise must run before any input, because it builds the layers and stacks and subscribes to
 * DrawProperties events. Quit and QuitWithoutApply unsubscribe those events and destroy the layer
 * textures.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELVOTIX.Drawings
{
    /// <summary>
    /// Implements the EventSystem pointer interfaces, so it only receives input when UI raycasts
    /// hit this object; Update also drives the throttled refresh of wand and bucket previews.
    /// </summary>
    public class TextureEditor : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler, IPointerUpHandler
    {
        #region Textures
        /// <summary>
        /// Editable copy of the asset pixels. Every tool ends by writing here, and Quit passes this
        /// texture to the asset manager to save.
        /// </summary>
        [SerializeField]
        private Image sourceLayer;
        private Texture2D sourceTexture;

        /// <summary>
        /// Overlay where a stroke or a bucket fill is built at zero alpha outside the painted area;
        /// it is composited into sourceTexture and then cleared again.
        /// </summary>
        [SerializeField] 
        private Image drawLayer;
        private Texture2D drawTexture;
        /// <summary>
        /// Read by Quit and QuitWithoutApply to decide whether the draw layer must be composited
        /// before teardown; wandChange plays the same part for the mask layer.
        /// </summary>
        private bool drawChange = false;

        /// <summary>
        /// Mask layer kept opaque white between uses; erasers and the magic wand write into it, and
        /// ApplyMagicWandLayer turns it into changes on sourceTexture and then refills it with
        /// white.
        /// </summary>
        [SerializeField]
        private Image magicWandLayer;
        private Texture2D magicWandTexture;
        private bool wandChange = false;

        /// <summary>
        /// Shows the unedited asset sprite. Its texture gives the sizes reported by GetWidth and
        /// GetHeight, and SingleClick mode maps pointer positions through its rect.
        /// </summary>
        [SerializeField]
        private Image Target;
        #endregion


        /// <summary>
        /// Stamp used by the Texture shape on single clicks and line-mode clicks; its scale is
        /// DrawSize divided by the width of DrawProperties.DrawTexture.
        /// </summary>
        [SerializeField]
        private Texture2D brushTexture;


        //Baisse les frames count pour pouvoir switcher le wand
        private void Update()
        {
            //keep drawing, but not clean memory until hold stops
            //use delay + framecount to choose between hold and not
            if(frameCount > 0)
            {
                // UpdateWand(float) sets frameCount to wandUpdateSpace after each refresh and
                // skips work while it is above zero, so counting down here reopens the refresh
                // window after that many frames.
                frameCount--;
            }

            // Each refresh resets timer to zero, and it grows here until wandCleanCooldown.
            // Crossing the limit once runs a last refresh with the newest sensibility, which picks
            // up any slider value the frame throttle dropped, then frees memory. With the
            // defaults, a refresh blocks the next one for 3 frames, and 0.2 s after the last
            // refresh this block fires once.
            if(timer < wandCleanCooldown)
            {
                timer += Time.deltaTime;
                if(timer >= wandCleanCooldown)
                {
                    // Needs the frame window to be closed as well; at normal frame rates
                    // frameCount has reached zero well before wandCleanCooldown seconds pass.
                    if(frameCount == 0)
                        UpdateWand(DrawProperties.Instance.WandSensibility);
                    GameManager.CleanMemory();
                }
            }
        }

        DrawProperties properties;
        /// <summary>
        /// Call once per editing session before any input. It hooks DrawProperties events, sizes
        /// Target to the sprite's pixel size, and builds the three layers at that size.
        /// </summary>
        public void Initialise(Sprite AssetSprite)
        {
            // Multicast delegates run in subscription order, so on a colour change the draw layer
            // is cleared before UpdateWand refills a bucket preview. Which overload of
            // ResetDrawLayer or UpdateWand gets bound depends on each event's delegate type.
            DrawProperties.OnSensibilityChanged += UpdateWand;
            DrawProperties.OnColorChanged += ResetDrawLayer;
            DrawProperties.OnColorChanged += UpdateWand;

            // Taken from the sprite's whole texture. Target's sizeDelta is set from it so that one
            // local unit in Target's rect equals one pixel, which SingleClick mode relies on.
            Vector2 size = new Vector2(AssetSprite.texture.width, AssetSprite.texture.height);

            properties = DrawProperties.Instance;

            Target.sprite = AssetSprite;
            Target.rectTransform.sizeDelta = size;

            // Copies the asset pixels into a new ARGB32 texture so edits work on this copy.
            // GetPixels throws unless the asset texture is readable. A pivot of Vector2.zero puts
            // the sprite's origin at its lower-left corner.
            sourceLayer.sprite = Sprite.Create(new Texture2D(AssetSprite.texture.width, AssetSprite.texture.height, TextureFormat.ARGB32, false),
                new Rect(0, 0,AssetSprite.texture.width , AssetSprite.texture.height),
                Vector2.zero);
            sourceTexture = sourceLayer.sprite.texture;

            sourceTexture.SetPixels(AssetSprite.texture.GetPixels());
            sourceTexture.Apply();


            drawLayer.sprite = Sprite.Create(new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false),
                new Rect(0, 0, (int)size.x, (int)size.y),
                Vector2.zero);
            drawTexture = drawLayer.sprite.texture;
            // One buffer serves two layers: first the current draw colour at zero alpha for
            // drawTexture, then overwritten with opaque white for the mask.
            Color[] resetTextureArray = new Color[(int)size.x * (int)size.y];

            for (int i = resetTextureArray.Length - 1; i >= 0; i--)
            {
                resetTextureArray[i] = DrawProperties.Instance.DrawColor;
                resetTextureArray[i].a = 0.0f;
            }
            drawTexture.SetPixels(resetTextureArray);
            drawTexture.Apply();

            magicWandLayer.sprite = Sprite.Create(new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false),
                new Rect(0, 0, (int)size.x, (int)size.y),
                Vector2.zero);
            magicWandTexture = magicWandLayer.sprite.texture;
            for (int i = resetTextureArray.Length - 1; i >= 0; i--)
            {
                resetTextureArray[i] = Color.white;
            }
            magicWandTexture.SetPixels(resetTextureArray);
            magicWandTexture.Apply();

            // Undo and redo start empty for each session.
            initStatesStacks();

            // Changing tool abandons any pending wand or bucket preview, through the
            // single-argument AbortMagicWand.
            DrawProperties.OnToolChanged += AbortMagicWand;
        }


        #region editTools
        /// <summary>
        /// Both sizes come from the original sprite, which matches all three layers created in
        /// Initialise.
        /// </summary>
        public float GetWidth()
        {
            return Target.sprite.texture.width;
        }

        public float GetHeight()
        {
            return Target.sprite.texture.height;
        }

        #region Reset

        /// <summary>
        /// Clears the draw layer to the current draw colour at zero alpha; the buffer is sized from
        /// sourceTexture, which has the draw layer's dimensions. Passing clean as false skips the
        /// memory pass, as the throttled bucket preview does.
        /// </summary>
        public void ResetDrawLayer(bool clean = true)
        {
            Color32[] resetTextureArray = new Color32[sourceTexture.width * sourceTexture.height];

            for (int i = resetTextureArray.Length - 1; i >= 0; i--)
            {
                resetTextureArray[i] = DrawProperties.Instance.DrawColor;
                resetTextureArray[i].a = 0;
            }

            drawTexture.SetPixels32(resetTextureArray);
            drawTexture.Apply();

            if(clean)
                GameManager.CleanMemory();
        }

        /// <summary>
        /// Clears the draw layer to the given colour's RGB at zero alpha and always runs the memory
        /// pass.
        /// </summary>
        public void ResetDrawLayer(Color backGroundColor)
        {
            Color32[] resetTextureArray = new Color32[sourceTexture.width * sourceTexture.height];

            for (int i = resetTextureArray.Length - 1; i >= 0; i--)
            {
                resetTextureArray[i] = backGroundColor;
                resetTextureArray[i].a = 0;
            }

            drawTexture.SetPixels32(resetTextureArray);
            drawTexture.Apply();
        
            GameManager.CleanMemory();
        }

        /// <summary>
        /// Refills the mask with opaque white, the state Initialise gives it, which drops any erase
        /// strokes or wand selection held there.
        /// </summary>
        public void ResetWandLayer()
        {
            Color32[] resetTextureArray = new Color32[sourceTexture.width * sourceTexture.height];

            for (int i = resetTextureArray.Length - 1; i >= 0; i--)
            {
                resetTextureArray[i] = Color.white;
            }

            magicWandTexture.SetPixels32(resetTextureArray);
            magicWandTexture.Apply();
            GameManager.CleanMemory();
        }
        #endregion

        #region Application
        /// <summary>
        /// Composites the whole draw layer into sourceTexture with Interpolate, then clears it so
        /// the next stroke starts from transparency. It takes no undo snapshot; callers do that
        /// first.
        /// </summary>
        public void ApplyDrawLayer()
        {
            DrawTools.ApplyTextureDumb(sourceTexture, drawTexture, DrawProperties.DrawType.Interpolate);
            ResetDrawLayer();
        }

        /// <summary>
        /// Merges only a region around center, enlarged by 1.5 as a margin: DrawSize 20 gives a 30
        /// by 30 area. The whole draw layer is still cleared afterwards.
        /// </summary>
        public void ApplyDrawLayerPartial(Vector2 dimension, Vector2 center)
        {
            DrawTools.ApplyTexturePartial(sourceTexture, drawTexture, dimension * 1.5f, center, DrawProperties.DrawType.Interpolate);
            ResetDrawLayer();
        }

        /// <summary>
        /// Snapshots the source, then applies the mask: as transparency in wand preview, as the
        /// draw colour in bucket preview, otherwise as transparency when the Eraser tool is active.
        /// The mask is then refilled with white.
        /// </summary>
        public void ApplyMagicWandLayer()
        {
            SaveSourceEdit();
            if(WandPreviewMode)
                DrawTools.ApplyMaskTransparency(sourceTexture, magicWandTexture);
            if (BucketPreviewMode)
                DrawTools.ApplyMaskColored(sourceTexture, magicWandTexture, DrawProperties.Instance.DrawColor);
            else if (DrawProperties.Instance.Tool == DrawProperties.DrawTool.Eraser)
                DrawTools.ApplyMaskTransparency(sourceTexture, magicWandTexture);

            ResetWandLayer();
        }

        /// <summary>
        /// Same order as ApplyMagicWandLayer, but only the eraser branch is limited to the region
        /// around center; the wand and bucket branches still work on the whole mask.
        /// </summary>
        public void ApplyMagicWandLayerPartial(Vector2 dimension, Vector2 center)
        {
            SaveSourceEdit();
            if (WandPreviewMode)
                DrawTools.ApplyMaskTransparency(sourceTexture, magicWandTexture);

            if (BucketPreviewMode)
                DrawTools.ApplyMaskColored(sourceTexture, magicWandTexture, DrawProperties.Instance.DrawColor);
            else if (DrawProperties.Instance.Tool == DrawProperties.DrawTool.Eraser)
                DrawTools.ApplyMaskTransparencyPartial(sourceTexture, magicWandTexture, dimension, center);

            ResetWandLayer();
        }
        #endregion


        #region Save&Exit
        public void SaveIntoAsset()
        {
            AssetEditorManager.Instance.SaveChanges(sourceTexture);
        }

        /// <summary>
        /// Commits the pending preview. A wand selection goes through ApplyMagicWandLayer, which
        /// takes its own snapshot. A bucket fill lives in the draw layer, so it is snapshotted here
        /// and then composited. Both branches hide the preview zone and the confirmation UI, and
        /// the preview flags are cleared even when neither mode was on.
        /// </summary>
        public void ConfirmMagicWand()
        {
            if (WandPreviewMode)
            {
                ApplyMagicWandLayer();
                ResetWandLayer();
                ToolPreview.instance.HideZone();
                AssetEditorManager.Instance.DisplayWandConfirmation(false);
            }
            else if (BucketPreviewMode)
            {
                SaveSourceEdit();
                ApplyDrawLayer();
                ResetDrawLayer();
                ToolPreview.instance.HideZone();
                AssetEditorManager.Instance.DisplayWandConfirmation(false);
            }
            QuitWandPreviewMode();
        }

        /// <summary>
        /// Matches the OnToolChanged event signature; the new tool is not used.
        /// </summary>
        public void AbortMagicWand(DrawProperties.DrawTool newTool)
        {
            AbortMagicWand();
        }
        /// <summary>
        /// Drops a pending preview by clearing the layer that holds it, so sourceTexture stays as
        /// it was. The flags, preview zone and confirmation UI are reset whether or not a preview
        /// was active.
        /// </summary>
        public void AbortMagicWand()
        {
            if (WandPreviewMode)
            {
                ResetWandLayer();
            }
            else if (BucketPreviewMode)
            {
                ResetDrawLayer();
            }
            QuitWandPreviewMode();
            GameManager.CleanMemory();
            ToolPreview.instance.HideZone();
            AssetEditorManager.Instance.DisplayWandConfirmation(false);
        }

        /// <summary>
        /// With both flags off, UpdateWand does nothing and ApplyMagicWandLayer only acts for the
        /// Eraser tool.
        /// </summary>
        public void QuitWandPreviewMode()
        {
            BucketPreviewMode = false;
            WandPreviewMode = false;
        }
        /// <summary>
        /// Ends the session and keeps the edits. It unsubscribes from DrawProperties, destroys the
        /// snapshots, composites any pending layer, passes sourceTexture to SaveChanges, and
        /// destroys the textures and sprites built in Initialise.
        /// </summary>
        public void Quit()
        {
            DrawProperties.OnSensibilityChanged -= UpdateWand;
            DrawProperties.OnColorChanged -= UpdateWand;
            DrawProperties.OnColorChanged -= ResetDrawLayer;
            DrawProperties.OnToolChanged -= AbortMagicWand;

            // Snapshots are Texture2D objects, so each one is destroyed rather than just dropped;
            // with both stacks now empty, the undo and redo buttons are turned off.
            EmptyStack(undoStack);
            AssetEditorManager.Instance.SetUndoDisplay(undoStack.Count > 0);
            EmptyStack(redoStack);
            AssetEditorManager.Instance.SetRedoDisplay(redoStack.Count > 0);

            if (wandChange)
            {
                ApplyMagicWandLayer();
            }
            if (drawChange)
            {
                ApplyDrawLayer();
            }
            AssetEditorManager.Instance.SaveChanges(sourceTexture);
            AssetEditorManager.Instance.DisplayWandConfirmation(false);

            Destroy(drawTexture);
            Destroy(drawLayer.sprite);
            // In SimpleTextureMode, sourceTexture and its sprite are left alive after SaveChanges
            // has received the texture.
            if(!AssetEditorManager.Instance.SimpleTextureMode)
            {
                Destroy(sourceTexture);
                Destroy(sourceLayer.sprite);
            }
            Destroy(magicWandTexture);
            Destroy(magicWandLayer.sprite);

            GameManager.CleanMemory();
        }

        /// <summary>
        /// Same teardown as Quit, but sourceTexture is never passed to SaveChanges. OnToolChanged
        /// is unsubscribed later, just before the textures are destroyed.
        /// </summary>
        public void QuitWithoutApply()
        {
            DrawProperties.OnSensibilityChanged -= UpdateWand;
            DrawProperties.OnColorChanged -= UpdateWand;
            DrawProperties.OnColorChanged -= ResetDrawLayer;
            EmptyStack(undoStack);
            EmptyStack(redoStack);
            AssetEditorManager.Instance.SetUndoDisplay(undoStack.Count > 0);
            AssetEditorManager.Instance.SetRedoDisplay(false);

            if (wandChange)
            {
                ApplyMagicWandLayer();
            }
            if (drawChange)
            {
                ApplyDrawLayer();
            }
            AssetEditorManager.Instance.DisplayWandConfirmation(false);

            DrawProperties.OnToolChanged -= AbortMagicWand;
            Destroy(drawTexture);
            Destroy(drawLayer.sprite);
            if (!AssetEditorManager.Instance.SimpleTextureMode)
            {
                Destroy(sourceTexture);
                Destroy(sourceLayer.sprite);
            }
            Destroy(magicWandTexture);
            Destroy(magicWandLayer.sprite);
            GameManager.CleanMemory();
        }
        #endregion
        #endregion

        #region States Management
        /// <summary>
        /// Snapshots of sourceTexture; the top of undoStack is the state before the latest edit,
        /// and the top of redoStack is the state before the latest undo.
        /// </summary>
        Stack<Texture2D> undoStack;
        Stack<Texture2D> redoStack;
        /// <summary>
        /// Maximum number of snapshots; SaveEditState drops the oldest entry once the count reaches
        /// it.
        /// </summary>
        [SerializeField]
        int undoStackSize = 10;

        private void initStatesStacks()
        {
            redoStack = new Stack<Texture2D>();
            undoStack = new Stack<Texture2D>();
        }

        /// <summary>
        /// Tells the asset manager a change was made, then pushes a full copy of sourceTexture onto
        /// targetStack. The copy uses the source's format and has no mipmaps.
        /// </summary>
        private void SaveEditState(Stack<Texture2D> targetStack)
        {
            AssetEditorManager.Instance.ChangeMade();
            int numberOfState = targetStack.Count;
            Stack < Texture2D > numberKeeper = new Stack<Texture2D>();
            // The oldest snapshot is at the bottom. Entries are popped from undoStack into
            // numberKeeper, which reverses them and puts the oldest on top; that one is destroyed
            // and the rest go back onto targetStack in their first order. With a cap of 10 and 10
            // entries: 10 pops, 1 destroy, 9 pushes, then the new snapshot brings the count back
            // to 10.
            if (numberOfState >= undoStackSize)
            {
                for (int i = numberOfState-1;i>=0; i--)
                {
                    numberKeeper.Push(undoStack.Pop());
                }
                Destroy(numberKeeper.Pop());
                for(int i = numberOfState - 2; i>=0;i--)
                {
                    targetStack.Push(numberKeeper.Pop());
                }
            }

            Texture2D stateTexture = new Texture2D(sourceTexture.width, sourceTexture.height, sourceTexture.format, false);
            stateTexture.SetPixels32(sourceTexture.GetPixels32());
            stateTexture.Apply();

            targetStack.Push(stateTexture);
            
            GameManager.CleanMemory();
        }
        /// <summary>
        /// Counts down from the starting size so each entry is popped and destroyed once; an empty
        /// stack only gets the memory pass.
        /// </summary>
        public void EmptyStack(Stack<Texture2D> targetStack)
        {
            for (int i = targetStack.Count; i > 0; i--)
            {
                Destroy(targetStack.Pop());
            }
            GameManager.CleanMemory();
        }

        /// <summary>
        /// Called just before a new edit: it records the current source for undo and empties redo,
        /// since a fresh edit starts a new line of history, then refreshes both buttons.
        /// </summary>
        private void SaveSourceEdit()
        {
            SaveEditState(undoStack);
            AssetEditorManager.Instance.SetUndoDisplay(undoStack.Count > 0);

            EmptyStack(redoStack);
            AssetEditorManager.Instance.SetRedoDisplay(redoStack.Count > 0);
        }

        /// <summary>
        /// Returns without change when there is nothing to undo. Otherwise it pops the earlier
        /// state, pushes the current source onto redo, copies the popped pixels into sourceTexture
        /// and destroys the popped snapshot. SaveEditState is used directly rather than
        /// SaveSourceEdit so the redo history survives.
        /// </summary>
        public void Undo()
        {
            if (undoStack.Count <= 0) {
                return;
                }
            Texture2D lastState = undoStack.Pop();
            this.SaveEditState(redoStack);
            AssetEditorManager.Instance.SetRedoDisplay(redoStack.Count > 0);
            AssetEditorManager.Instance.SetUndoDisplay(undoStack.Count > 0);
            sourceTexture.SetPixels32(lastState.GetPixels32());
            sourceTexture.Apply();
            Destroy(lastState);
            GameManager.CleanMemory();

        }
        

        /// <summary>
        /// Mirror of Undo: it pops from redo and saves the current source onto undo without
        /// clearing redo, so several redos can follow each other.
        /// </summary>
        public void Redo()
        {
            if (redoStack.Count <= 0)
            {
                Debug.Log("redo failed");
                return;
            }
            Texture2D lastStack = redoStack.Pop();
            this.SaveEditState(undoStack);
            AssetEditorManager.Instance.SetUndoDisplay(undoStack.Count > 0);
            // The redo button is only refreshed once redo is empty, and then it is turned off.
            if (redoStack.Count <= 0)
                AssetEditorManager.Instance.SetRedoDisplay(redoStack.Count > 0);
            sourceTexture.SetPixels32(lastStack.GetPixels32());
            sourceTexture.Apply();
            Destroy(lastStack);
            GameManager.CleanMemory();
        }
        #endregion


        #region Magic Wand Tools
        /// <summary>
        /// Pixel positions of a stroke's previous and current points; each segment is drawn from
        /// begin to end, and then begin moves to end.
        /// </summary>
        Vector2 begin = Vector2.zero;
        Vector2 end = Vector2.zero;

        /// <summary>
        /// Pixel hit by the last magic-wand or paint-bucket press; both UpdateWand overloads
        /// recompute the preview from it.
        /// </summary>
        Vector2 wandAnchor = Vector2.zero;

        #region Preview management

        /// <summary>
        /// Throttle state shared by Update and UpdateWand(float).
        /// </summary>
        int frameCount = 0;
        float timer = 0;
        /// <summary>
        /// Seconds after the last throttled refresh before Update runs a final refresh and a memory
        /// pass.
        /// </summary>
        [SerializeField]
        private float wandCleanCooldown = 0.2f;
        /// <summary>
        /// Number of frames a refresh blocks further refreshes.
        /// </summary>
        [SerializeField]
        private int wandUpdateSpace = 3;
        private DateTime timeStop;

        /// <summary>
        /// Actualises the preview 
        /// </summary>
        public void UpdateWand(float newThreshold)
        {
            // Runs the wand selection again from wandAnchor only while frameCount is zero;
            // otherwise the new threshold is dropped here, and Update's cooldown later re-reads
            // the sensibility from DrawProperties. SetZonePreview is passed on to DrawTools as a
            // callback.
            if (WandPreviewMode)
            {
                if(frameCount == 0)
                {
                    DrawTools.MagicWandEraser(magicWandTexture, sourceTexture,
                        wandAnchor,
                        newThreshold,
                        ToolPreview.instance.SetZonePreview);

                    timer = 0;
                    frameCount = wandUpdateSpace;
                }
            }

            else if (BucketPreviewMode)
            {
                if (frameCount == 0)
                {
                    // Clears the previous fill without the memory pass, since this branch may run
                    // every few frames.
                    ResetDrawLayer(false);

                    DrawTools.PaintBucket(drawTexture, sourceTexture,
                        wandAnchor,
                        newThreshold,
                        DrawProperties.Instance.DrawColor,
                        DrawProperties.DrawType.Replace,
                        ToolPreview.instance.SetZonePreview);


                    timer = 0;
                    frameCount = wandUpdateSpace;
                }
            }
        }

        /// <summary>
        /// Colors the draw layer with the new color, if in bucket mode
        /// </summary>
        public void UpdateWand(Color newColor)
        {
            // Not throttled. It fills again at the current sensibility and takes the colour from
            // DrawProperties, not from newColor.
            if (BucketPreviewMode)
            {
                ResetDrawLayer();

                DrawTools.PaintBucket(drawTexture, sourceTexture,
                    wandAnchor,
                    DrawProperties.Instance.WandSensibility,
                    DrawProperties.Instance.DrawColor,
                    DrawProperties.DrawType.Replace,
                    ToolPreview.instance.SetZonePreview);
            }
        }
        #endregion
        #endregion


        #region Mouse Inputs
        /// <summary>
        /// Starts a drag by ToolMode: DragZone draws a segment at once, Line snapshots the source
        /// and sets the stroke start, and Spray snapshots, stamps once and merges the stamp into
        /// the source.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            Vector2 pointerPosition2 = eventData.position;
            Vector2 localPos = Vector2.zero;
            RectTransform rectTransform = sourceLayer.rectTransform;
            switch (properties.ToolMode)
            {
                case DrawProperties.DrawMode.DragZone:
                    isDragging = true;
                    pointerPosition2 = eventData.position;
                    localPos = Vector2.zero;
                    rectTransform = sourceLayer.rectTransform;

                    // A null camera is the form used for screen-space overlay canvases. The call
                    // fails only when the point cannot be projected onto the rect's plane; points
                    // outside the rect still succeed and can land outside the texture.
                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    // Adding half the rect size turns a pivot-centred local point into pixels from
                    // the lower-left corner: for width 512, local -256..256 becomes 0..512. The
                    // (int) cast makes the half whole, so width 513 adds 256.
                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;
                        
                    end = localPos;

                    // Erase strokes go into the mask layer rather than the draw layer.
                    if (properties.ToolType == DrawProperties.DrawType.Erase)
                    {
                        DrawTools.DrawLine(magicWandTexture, begin, end, Color.red, properties.DrawSize, DrawProperties.DrawType.Erase, 0f, true);
                        
                    } 
                    else
                    {
                        switch (properties.ToolShape)
                        {
                            // The Texture shape has no line form, so dragging with it draws
                            // nothing.
                            case DrawProperties.DrawShape.Texture:
                                break;
                            case DrawProperties.DrawShape.Round:
                                DrawTools.DrawLine(drawTexture, begin, end, properties.DrawColor, properties.DrawSize, properties.ToolType, 0f, true);
                                break;
                            case DrawProperties.DrawShape.Square:
                                DrawTools.DrawLineRect(drawLayer.sprite.texture, begin, end, new Vector2(1f, properties.DrawSize), properties.DrawColor, properties.ToolType, 0f, true);
                                break;
                        }
                    }
                    // begin follows the pointer so the next event only draws the new segment.
                    begin = end;
                    break;
                    case DrawProperties.DrawMode.Line:
                        // The snapshot is taken at the start of the stroke, so one undo removes
                        // the whole line.
                        SaveSourceEdit();
                        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                            return;
                        localPos.x += (int)rectTransform.rect.width / 2;
                        localPos.y += (int)rectTransform.rect.height / 2;
                        
                        begin = localPos;
                        isDragging = true;
                        break;
                    case DrawProperties.DrawMode.Spray:
                        SaveSourceEdit();
                        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                            return;
                        localPos.x += (int)rectTransform.rect.width / 2;
                        localPos.y += (int)rectTransform.rect.height / 2;

                        // Erase dabs go into the mask and paint dabs into the draw layer; either
                        // way the area around the dab is merged into the source at once.
                        if (properties.ToolType == DrawProperties.DrawType.Erase)
                        {
                            DrawTools.DrawSphere(magicWandTexture, properties.DrawSize / 2, localPos, Color.white, properties.ToolType, 0f, true);
                            ApplyMagicWandLayerPartial(Vector2.one * properties.DrawSize, localPos);
                        }
                        else
                        {
                            switch (properties.ToolShape)
                            {
                                case DrawProperties.DrawShape.Round:
                                    DrawTools.DrawSphere(drawTexture, properties.DrawSize / 2, localPos, properties.DrawColor, properties.ToolType, 0f, true);
                                    break;
                                case DrawProperties.DrawShape.Square:
                                    DrawTools.DrawRectangle(drawTexture, new Vector2(1, properties.DrawSize), localPos, properties.DrawColor, properties.ToolType);
                                    break;
                                case DrawProperties.DrawShape.Texture:
                                    DrawTools.ApplyTexture(drawTexture, properties.DrawTexture, localPos, properties.ToolType);
                                    break;
                            }
                            ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                        }
                        isDragging = true;
                        break;
                    default:
                        break;
            }
        }

        public void OnDrag(PointerEventData eventData)//SPRAY DRAG HERE
        {
            // Line mode only draws into a layer and leaves compositing to OnEndDrag; Spray stamps
            // and merges on every drag event.
            switch (properties.ToolMode)
            {
                case DrawProperties.DrawMode.Line:
                    Vector2 pointerPosition2 = eventData.position;
                    Vector2 localPos = Vector2.zero;
                    RectTransform rectTransform = sourceLayer.rectTransform;

                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;
                        
                    end = localPos;

                    if (properties.ToolType == DrawProperties.DrawType.Erase)
                    {
                        DrawTools.DrawLine(magicWandTexture, begin, end, Color.red, properties.DrawSize, DrawProperties.DrawType.Erase);
                    }
                    else
                    {

                        switch (properties.ToolShape)
                        {
                            case DrawProperties.DrawShape.Texture:
                                break;
                            case DrawProperties.DrawShape.Round:
                                DrawTools.DrawLine(drawTexture, begin, end, properties.DrawColor, properties.DrawSize, properties.ToolType);
                                break;
                            case DrawProperties.DrawShape.Square:
                                DrawTools.DrawLineRect(drawLayer.sprite.texture, begin, end, new Vector2(1f, properties.DrawSize), properties.DrawColor, properties.ToolType);
                                break;
                        }
                    }
                    begin = end;
                    isDragging = true;

                    break;
                case DrawProperties.DrawMode.Spray:
                    pointerPosition2 = eventData.position;
                    localPos = Vector2.zero;
                    rectTransform = sourceLayer.rectTransform;

                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;

                    // Drag positions are floored to whole pixels; the other handlers keep the
                    // fractional part.
                    localPos.x = Mathf.Floor(localPos.x);
                    localPos.y = Mathf.Floor(localPos.y);

                    if (properties.ToolType == DrawProperties.DrawType.Erase)
                    {
                        DrawTools.DrawSphere(magicWandTexture, properties.DrawSize / 2, localPos, Color.white, properties.ToolType, 0f, true);
                        ApplyMagicWandLayerPartial(Vector2.one * properties.DrawSize, localPos);
                    }
                    else
                    {
                        switch (properties.ToolShape)
                        {
                            case DrawProperties.DrawShape.Texture:
                                DrawTools.ApplyTexture(drawTexture, properties.DrawTexture, localPos, properties.ToolType);
                                break;
                            case DrawProperties.DrawShape.Round:
                                DrawTools.DrawSphere(drawTexture, properties.DrawSize / 2, localPos, properties.DrawColor, properties.ToolType, 0f, true);
                                break;
                            case DrawProperties.DrawShape.Square:
                                DrawTools.DrawRectangle(drawLayer.sprite.texture, new Vector2(1, properties.DrawSize), localPos, properties.DrawColor, properties.ToolType);
                                break;
                        }
                        ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                    }
                    isDragging = true;

                    break;
                default:
                    break;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Vector2 pointerPosition2 = eventData.position;
            Vector2 localPos = Vector2.zero;
            RectTransform rectTransform = sourceLayer.rectTransform;

            switch (properties.ToolMode)
            {
                // Draws the last segment and composites the whole layer, committing the stroke at
                // once; clearing isDragging lets the next press count as a click.
                case DrawProperties.DrawMode.Line:
                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;
                        
                    end = localPos;

                    if (properties.ToolType == DrawProperties.DrawType.Erase)
                    {
                        DrawTools.DrawLine(magicWandTexture, begin, end, Color.red, properties.DrawSize, properties.ToolType);
                        ApplyMagicWandLayer();
                    }
                    else
                    {

                        switch (properties.ToolShape)
                        {
                            case DrawProperties.DrawShape.Texture:
                                break;
                            case DrawProperties.DrawShape.Round:
                                DrawTools.DrawLine(drawTexture, begin, end, properties.DrawColor, properties.DrawSize, properties.ToolType);
                                ApplyDrawLayer();
                                break;
                            case DrawProperties.DrawShape.Square:
                                DrawTools.DrawLineRect(drawLayer.sprite.texture, begin, end, new Vector2(1f, properties.DrawSize), properties.DrawColor, properties.ToolType, 0, true);
                                ApplyDrawLayer();
                                break;
                        }
                    }
                    isDragging = false;
                    break;
                case DrawProperties.DrawMode.Spray:
                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;

                    if (properties.ToolType == DrawProperties.DrawType.Erase)
                    {
                        DrawTools.DrawSphere(magicWandTexture, properties.DrawSize / 2, localPos, Color.white, properties.ToolType, 0f, true);
                        ApplyMagicWandLayerPartial(Vector2.one * properties.DrawSize, localPos);
                    }
                    else
                    {
                        switch (properties.ToolShape)
                        {
                            case DrawProperties.DrawShape.Round:
                                // This Round dab always uses Interpolate, whatever ToolType is
                                // set.
                                DrawTools.DrawSphere(drawTexture, properties.DrawSize / 2, localPos, properties.DrawColor, DrawProperties.DrawType.Interpolate, 0f, true);
                                ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                break;
                            case DrawProperties.DrawShape.Square:
                                DrawTools.DrawRectangle(drawLayer.sprite.texture, new Vector2(1, properties.DrawSize), localPos, properties.DrawColor, properties.ToolType);
                                ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                break;

                            case DrawProperties.DrawShape.Texture:
                                DrawTools.ApplyTexture(drawTexture, properties.DrawTexture, localPos, properties.ToolType);
                                // The Texture shape merges the whole draw layer instead of a
                                // region.
                                ApplyDrawLayer();
                                break;
                        }
                    }
                    isDragging = false;

                    break;
                default:
                    break;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // pointerId -2 is the EventSystem's id for the right mouse button; it only hides a
            // shown preview zone.
            if(eventData.pointerId == -2)
            {
                if (ToolPreview.instance.zonePreviewOn)
                {
                    ToolPreview.instance.HideZone();
                }
                return;
            }

            Vector2 pointerPosition2 = eventData.position;
            Vector2 localPos = Vector2.zero;
            RectTransform rectTransform = sourceLayer.rectTransform;
            switch (properties.ToolMode)
            {
                // In Line mode the press sets the stroke start, which a drag then extends; a
                // release without a drag stamps a dot at the release point.
                case DrawProperties.DrawMode.Line:
                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;
                        
                    begin = localPos;
                    break;

                default:
                    break;
            }

            switch (properties.ToolMode)
            {
                // SingleClick snapshots first and maps through Target's rect instead of
                // sourceLayer's; these draw calls also take sourceTexture.
                case DrawProperties.DrawMode.SingleClick:
                    SaveSourceEdit();
                    localPos = Vector2.zero;
                    rectTransform = Target.rectTransform;

                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;

                    if (properties.ToolType == DrawProperties.DrawType.Erase)
                    {
                        switch (properties.ToolShape)
                        {
                            case DrawProperties.DrawShape.Round:
                                DrawTools.DrawSphere(magicWandTexture,sourceTexture, properties.DrawSize/2f, localPos, Color.white, properties.ToolType, 0f, true);
                                ApplyMagicWandLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                break;
                            case DrawProperties.DrawShape.Square:
                                DrawTools.DrawRectangle(magicWandTexture, sourceTexture, new Vector2(1, properties.DrawSize), localPos, Color.white, properties.ToolType);
                                ApplyMagicWandLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                break;
                        }

                    }
                     else {
                        switch (properties.ToolShape)
                        {
                            case DrawProperties.DrawShape.Round:
                                DrawTools.DrawSphere(drawTexture, sourceTexture, properties.DrawSize/2f, localPos, properties.DrawColor, properties.ToolType, 0f, true);
                                ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                break;
                            case DrawProperties.DrawShape.Square:
                                DrawTools.DrawRectangle(drawTexture, sourceTexture, new Vector2(1, properties.DrawSize), localPos, properties.DrawColor, properties.ToolType);
                                ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                break;
                            case DrawProperties.DrawShape.Texture:
                                // Stamp scale is DrawSize over DrawTexture's width: DrawSize 32
                                // with a 64-pixel texture gives 0.5.
                                DrawTools.ApplyTexture(drawTexture, sourceTexture,brushTexture,localPos, properties.ToolType,(float) properties.DrawSize/(float) properties.DrawTexture.width);
                                ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                break;
                        }
                    }


                    break;

                // Stores the press as the anchor, enters wand preview and shows the confirmation
                // UI. The selection is computed into the mask and only reaches the source through
                // ConfirmMagicWand.
                case DrawProperties.DrawMode.MagicWand:
                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;
                        
                    wandAnchor = localPos;
                    WandPreviewMode = true;
                    BucketPreviewMode = false;

                    AssetEditorManager.Instance.DisplayWandConfirmation(true);

                    DrawTools.MagicWandEraser(magicWandTexture, sourceTexture,
                        wandAnchor,
                        properties.WandSensibility);

                    break;

                // Enters bucket preview: the draw layer is cleared and the fill is drawn there
                // with Replace, leaving sourceTexture untouched until ConfirmMagicWand.
                case DrawProperties.DrawMode.PaintBucket:
                    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                        return;

                    localPos.x += (int)rectTransform.rect.width / 2;
                    localPos.y += (int)rectTransform.rect.height / 2;
                        
                    wandAnchor = localPos;
                    WandPreviewMode = false;
                    BucketPreviewMode = true;

                    AssetEditorManager.Instance.DisplayWandConfirmation(true);
                    ResetDrawLayer();
                    DrawTools.PaintBucket(drawTexture, sourceTexture,
                        localPos,
                        properties.WandSensibility,
                        DrawProperties.Instance.DrawColor,
                        DrawProperties.DrawType.Replace,
                        ToolPreview.instance.SetZonePreview);
                    break;
                default:
                    break;
            }
            

        }

        public void OnPointerClick(PointerEventData eventData)
        {
            
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Vector2 pointerPosition2 = eventData.position;
            Vector2 localPos = Vector2.zero;
            RectTransform rectTransform = sourceLayer.rectTransform;

            // A release that cannot be projected onto the rect's plane is ignored for every mode.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pointerPosition2, null, out localPos))
                return;

            localPos.x += (int)rectTransform.rect.width / 2;
            localPos.y += (int)rectTransform.rect.height / 2;
            
            switch (properties.ToolMode)
            {
                case DrawProperties.DrawMode.Line:
                    // isDragging is set by OnBeginDrag and OnDrag and cleared only by OnEndDrag,
                    // so this branch handles a press with no drag: it snapshots and stamps one
                    // dot.
                    if (isDragging == false)
                    {
                        SaveSourceEdit();
                        if (properties.ToolType == DrawProperties.DrawType.Erase)
                        {
                            switch (properties.ToolShape)
                            {
                                case DrawProperties.DrawShape.Round:
                                    DrawTools.DrawSphere(magicWandTexture, properties.DrawSize/2f, localPos, Color.white, properties.ToolType, 0f, true);
                                    // The erase region is DrawSize × 1.5 here, because
                                    // ApplyMagicWandLayerPartial does not scale it further.
                                    ApplyMagicWandLayerPartial(Vector2.one * properties.DrawSize * 1.5f, localPos);
                                    break;
                                case DrawProperties.DrawShape.Square:
                                    // The rectangle size is (DrawSize / Ratio, DrawSize): DrawSize
                                    // 30 with Ratio 2 gives (15, 30).
                                    DrawTools.DrawRectangle(magicWandTexture, new Vector2(properties.DrawSize/properties.Ratio, properties.DrawSize), localPos, Color.white, properties.ToolType);
                                    ApplyMagicWandLayerPartial(Vector2.one * properties.DrawSize * 1.5f, localPos);
                                    break;
                            }

                        }
                        else {
                            switch (properties.ToolShape)
                            {
                                case DrawProperties.DrawShape.Round:
                                    DrawTools.DrawSphere(drawTexture, properties.DrawSize/2f, localPos, properties.DrawColor, properties.ToolType, 0f, true);
                                    ApplyDrawLayerPartial(Vector2.one * properties.DrawSize, localPos);
                                    break;
                                case DrawProperties.DrawShape.Square:
                                    DrawTools.DrawRectangle(drawTexture, sourceTexture, new Vector2(properties.DrawSize/properties.Ratio, properties.DrawSize), localPos, properties.DrawColor, properties.ToolType);
                                    // Adding one pixel before ApplyDrawLayerPartial applies its
                                    // ×1.5: DrawSize 20 becomes 21, then 31.5.
                                    ApplyDrawLayerPartial(Vector2.one * properties.DrawSize+Vector2.one, localPos);
                                    break;
                                case DrawProperties.DrawShape.Texture:
                                    DrawTools.ApplyTexture(drawTexture, sourceTexture, brushTexture, localPos, properties.ToolType, (float)properties.DrawSize / (float)properties.DrawTexture.width);
                                    ApplyDrawLayerPartial(Vector2.one * properties.DrawSize + Vector2.one, localPos);
                                    break;
                            }
                        }
                    }
                    break;
                case DrawProperties.DrawMode.SingleClick:
                    // Reads the source pixel under the release point, truncating the coordinates
                    // to ints, and hands it to DrawProperties. An out-of-range coordinate is
                    // clamped or repeated according to the texture's wrap mode.
                    if(properties.Tool == DrawProperties.DrawTool.EyeDropper)
                    {
                        DrawProperties.Instance.EyeDropColor(sourceTexture.GetPixel((int)localPos.x, (int)localPos.y));
                    }

                    break;
                default:
                    break;
            }
            
        }
        /// <summary>
        /// isDragging tells drags from clicks. The two preview flags mark which preview is waiting
        /// for confirmation; OnPointerDown sets at most one of them, and QuitWandPreviewMode clears
        /// both.
        /// </summary>
        private bool isDragging = false;
        private bool WandPreviewMode = false;
        private bool BucketPreviewMode = false;
            #endregion
    }
}
