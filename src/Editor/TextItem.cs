/*
 * Shows one TextData record on an editor page through TextMeshPro components and an input field,
 * and writes edits back into the same record. SetContent stores the record and RefreshContent
 * pushes its font, alignment, size, styles, colors and depth to the visible components. GetData
 * reads the live rect, sibling index, text and colors back into that record before returning it.
 * The font decides which of two text components is active and wired to the input field. When the
 * text has an area on a linked asset, FitTextToArea places it from the asset's rect and
 * UpdateTextArea turns its placement back into percentages of that asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class TextItem : Item, ItemWrapper, Editor.Interfaces.ITextItem, Editor.Interfaces.IAssetItem, Editor.Interfaces.IDefaultItem
    {
        [SerializeField]
        private TextMeshProUGUI textSlot;

        [SerializeField]
        private TextMeshProUGUI arabicTextSlot;

        [SerializeField]
        private TextMeshProUGUI paceHolder;

        [SerializeField]
        private TMP_InputField inputField;

        /// <summary>
        /// Record behind this item: SetContent replaces it, GetData refreshes and returns it, and
        /// the Change and Toggle methods write into it as well as into the components. Most members
        /// read it without a null check, so SetContent must run first; FactoryClear sets it back to
        /// null.
        /// </summary>
        [SerializeField]
        private TextData content;

        /// <summary>
        /// Last item passed to OnLinkedItemUpdateTransform; Update hands it to UpdateTextArea,
        /// which does nothing while it is null.
        /// </summary>
        private Item linkedItem;

        /// <summary>
        /// Shared by every text item; Delete and the unselect branch of Select overwrite it with
        /// this item's current settings.
        /// </summary>
        private static TextData preset;

        /// <summary>
        /// The getter creates an empty TextData on first read. The setter wraps the value in a new
        /// TextData, so Preset is never the object that was assigned.
        /// </summary>
        public static TextData Preset
        {
            get
            {
                if (preset == null)
                {
                    preset = new TextData();
                }
                return preset;
            }
            set
            {
                preset = new TextData(value);
            }
        }

        [SerializeField]
        private Image background;

        /// <summary>
        /// Every RectTransform under this object except its own; RefreshTextCenter recenters these.
        /// </summary>
        private List<RectTransform> rectChildren;

        /// <summary>
        /// Guards BeginEdit and EndEdit so the six input actions are subscribed and unsubscribed in
        /// pairs.
        /// </summary>
        private bool isSuscribed = false;
        private bool selected = false;
        public bool Selected { get => selected; private set => selected = value; }
        private bool isLocked = false;

        /// <summary>
        /// Static, so a listener hears every text item; Delete and OnLinkedItemDeleted raise
        /// OnTextDeleted, Select raises the other two.
        /// </summary>
        public static event TextItemEvent OnTextDeleted;
        public static event TextItemEvent OnTextSelected;
        public static event TextItemEvent OnTextUnSelected;

        public delegate void TextItemEvent(TextItem asset);

        public Transform ItemTransform => transform;

        private void Start()
        {
            rectChildren = new List<RectTransform>(GetComponentsInChildren<RectTransform>());
            // GetComponentsInChildren lists the object's own RectTransform first, so removing
            // index 0 keeps only descendants and the item itself is never moved by
            // RefreshTextCenter.
            rectChildren.RemoveAt(0);
        }


        protected override void Update()
        {

            if (transform.hasChanged)
            {
                // Cleared first so the block runs again only after a later move, rotation or
                // scale.
                transform.hasChanged = false;
                NotifyLinkedItems(NotificationType.UpdateTransform);
                UpdateTextArea(linkedItem);
            }


            CheckLinkedItems();
            return;
        }

        public void ApplySize(Vector2 scale)
        {
            GetComponent<RectTransform>().sizeDelta = scale;
        }

        /// <summary>
        /// Size after page zoom: a sizeDelta of (200, 100) at zoom 1.5 gives (300, 150).
        /// </summary>
        public new Vector2 GetRectSize()
        {
            return GetComponent<RectTransform>().sizeDelta * PageEditor.PageRenderZoom;
        }

        public Transform GetTransform()
        {
            return transform;
        }


        /// <summary>
        /// A font name that does not parse as a FontProperty, such as null or an unknown name,
        /// falls back to ScottMcCloud.
        /// </summary>
        public void RefreshContent()
        {
            ToolbarManager.FontProperty fontProp;

            if (Enum.TryParse(content.font, out fontProp))
            {
                SwitchLanguageComponent(fontProp);
            }
            else
            {
                SwitchLanguageComponent(ToolbarManager.FontProperty.ScottMcCloud);
            }

            textSlot.gameObject.SetActive(content.font != ToolbarManager.FontProperty.Arabic.ToString());
            arabicTextSlot.gameObject.SetActive(content.font == ToolbarManager.FontProperty.Arabic.ToString());


            inputField.text = content.text;
            textSlot.alpha = 1;
            arabicTextSlot.alpha = 1;
            paceHolder.alpha = 1;

            ChangeAlignement(content.textAlign);
            textSlot.fontSize = content.fontSize;
            arabicTextSlot.fontSize = content.fontSize;
            paceHolder.fontSize = content.fontSize;
            // Fonts is indexed by the FontProperty value from GetFont, so its order must follow
            // the enum; an unparsed name uses index 0.
            inputField.fontAsset = ToolbarManager.Instance.Fonts[GetFont()];

            ToggleBold(content.bold);
            ToggleItalic(content.italic);
            ToggleEmphasized(content.emphasized);

            // A null font color leaves the components' current colors, while a null background
            // color makes the background transparent.
            if (content.fontcolor != null)
            {
                textSlot.color = content.fontcolor.GetColor();
                arabicTextSlot.color = content.fontcolor.GetColor();
                paceHolder.color = content.fontcolor.GetColor();
            }


            if (content.backgroundColor != null)
            {
                background.color = content.backgroundColor.GetColor();

            }
            else
            {
                background.color = Color.clear;
            }
            // Restores the saved stacking order among siblings.
            transform.SetSiblingIndex(content.depth);


        }

        /// <summary>
        /// After this, any call that reads content needs a new SetContent first.
        /// </summary>
        public void FactoryClear()
        {
            this.itemId = null;
            this.content = null;
            this.linkedItem = null;
        }

        /// <summary>
        /// Anything that is not a TextData is ignored. A record without an id gets a new GUID
        /// written into it, so the item and the record share one id.
        /// </summary>
        public void SetContent(object content)
        {
            if (content is TextData)
            {
                var data = content as TextData;
                if (string.IsNullOrEmpty(data.itemId))
                {
                    data.itemId = Guid.NewGuid().ToString();
                }
                itemId = data.itemId;
                this.content = data;
                this.RefreshContent();
            }
        }

        /// <summary>
        /// Fills the stored record from live state and returns that same object; CopyText
        /// deep-copies the result before changing its id.
        /// </summary>
        public TextData GetData()
        {
            content.transform = new TransformData(GetComponent<RectTransform>());
            content.depth = transform.GetSiblingIndex();

            content.text = inputField.text;
            // Size and color come from whichever slot the font makes active; the cast truncates,
            // so 14.7 is stored as 14.
            content.fontSize = content.font == ToolbarManager.FontProperty.Arabic.ToString() ? (int)arabicTextSlot.fontSize : (int)textSlot.fontSize;
            content.fontcolor = new ColorData(content.font == ToolbarManager.FontProperty.Arabic.ToString() ? arabicTextSlot.color : textSlot.color);
            content.backgroundColor = new ColorData(background.color);

            if (itemId == null)
            {
                itemId = Guid.NewGuid().ToString();
            }
            content.itemId = this.itemId;
            content.linkedItemsIds = GetIds();

            // A non-empty list is logged as an error but still stored and returned.
            if (content.linkedItemsIds.Length != 0)
            {
                Debug.LogError("Text are not supposed have linkedItems");
            }
            return content;
        }

        public void SetTextArea(TextArea area)
        {
            content.area = area;
        }

        /// <summary>
        /// Linked items are notified first, then this item's settings go to Preset, OnTextDeleted
        /// is raised, the case selection is cleared, and the links are dropped last.
        /// </summary>
        public override void Delete()
        {
            NotifyLinkedItems(NotificationType.Delete);
            // Style is kept for the next text, but its words and area are removed from the Preset
            // copy.
            Preset = new TextData(content);
            Preset.text = "";
            Preset.area = null;
            // save prop

            OnTextDeleted(this);

            CaseSelector.Instance.CurrentItem = null;
            if (selected)
            {
                ItemOutlineManager.SelectItem(this);
            }

            ClearLinkedItems();
        }

        /// <summary>
        /// In a UI hierarchy the first sibling is drawn first, so this puts the text behind all its
        /// siblings.
        /// </summary>
        public override void MoveLast()
        {
            transform.SetAsFirstSibling();
        }

        public override void MoveBack()
        {
            // Clamped at 0, so an item that is already first stays in place.
            int newIndex = Mathf.Max(transform.GetSiblingIndex() - 1, 0);
            transform.SetSiblingIndex(newIndex);
        }
        public override void MoveFront()
        {
            // Clamped to the last index, so an item that is already on top stays in place.
            int maxIndex = transform.parent.childCount - 1;
            int newIndex = Mathf.Min(transform.GetSiblingIndex() + 1, maxIndex);
            transform.SetSiblingIndex(newIndex);
        }

        /// <summary>
        /// The last sibling is drawn last, on top of the others.
        /// </summary>
        public override void MoveFirst()
        {
            transform.SetAsLastSibling();
        }

        /// <summary>
        /// Multiplying the x scale by -1 flips it, so two calls restore the original.
        /// </summary>
        public override void MirrorX()
        {
            Vector3 actualScale = transform.localScale;
            transform.localScale = Vector3.Scale(new Vector3(-1, 1, 1), actualScale);
        }

        public override void MirrorY()
        {
            Vector3 actualScale = transform.localScale;
            transform.localScale = Vector3.Scale(new Vector3(1, -1, 1), actualScale);
        }

        /// <summary>
        /// A positive angle about the forward axis turns the text counterclockwise by 90 degrees;
        /// RotateRight uses -90.
        /// </summary>
        public override void RotateLeft()
        {
            transform.Rotate(Vector3.forward, 90);
        }

        public override void RotateRight()
        {
            transform.Rotate(Vector3.forward, -90);
        }

        /// <summary>
        /// Only flips the flag; unlike SetIsLocked it leaves the input field's interactable state
        /// unchanged.
        /// </summary>
        public override void Lock()
        {
            isLocked = !isLocked;
        }

        public override bool GetIsLocked()
        {
            return isLocked;
        }

        public override void SetIsLocked(bool newBool)
        {
            isLocked = newBool;
            if (isLocked)
            {
                inputField.interactable = false;
            }
            else
            {
                inputField.interactable = true;
            }
        }

        /// <summary>
        /// Starts a new clipboard group with no depth map, so this copy replaces anything copied
        /// before.
        /// </summary>
        public override void Copy()
        {
            PageEditor.instance.CopiedElement = new GroupData();
            PageEditor.instance.dictionaryCopiedDepth = null;
            CopyText();
        }

        /// <summary>
        /// The deep copy keeps the clipboard entry apart from the live record, and the new id keeps
        /// a pasted text from sharing this item's id. Several calls can add to one group; the new
        /// id is returned.
        /// </summary>
        public string CopyText()
        {
            TextData itemData = Utils.DeepCopy(GetData());
            itemData.itemId = Guid.NewGuid().ToString();
            PageEditor.instance.CopiedElement.Add(itemData);
            return itemData.itemId;
        }

        /// <summary>
        /// Sizes and places the text from the asset's size scaled by the area's size and offset
        /// factors and divided by page zoom. Nothing happens without an area.
        /// </summary>
        public void FitTextToArea(AssetItem item)
        {
            if (content.area != null)
            {
                Vector2 ItemCenter = item.transform.position;
                Vector2 sizeData = item.GetComponent<RectTransform>().rect.size;
                Vector2 newSize = Vector2.Scale(item.GetRectSize(), content.area.SizeFactor()) / PageEditor.PageRenderZoom;
                // The offset is treated as the text's top-left corner, and half the new size is
                // added right and down to reach its center; for a 100 by 40 text at unit scale
                // that adds (50, -20).
                Vector3 newCenter = ItemCenter + Vector2.Scale(item.GetRectSize(), content.area.OffsetFactor()) / PageEditor.PageRenderZoom * item.transform.lossyScale + Vector2.Scale(newSize, new Vector2(.5f, -.5f) * item.transform.lossyScale);

                // The computed center is turned about the asset's center by the asset's rotation.
                newCenter = RotateAround(newCenter, ItemCenter, item.transform.rotation);

                gameObject.transform.position = newCenter;


                ApplySize(newSize);
            }

        }


        /// <summary>
        /// Reverse of FitTextToArea: stores the text's size and center as percentages of the linked
        /// asset, measured from the asset's top-left corner with x to the right and y downward, all
        /// in local positions.
        /// </summary>
        public void UpdateTextArea(Item item)
        {
            if (item != null)
            {
                if (content.area != null)
                {
                    RectTransform assetRect = item.GetComponent<RectTransform>();
                    RectTransform textRect = GetComponent<RectTransform>();

                    Quaternion assetRotation = assetRect.transform.rotation;

                    Quaternion rotation = assetRect.transform.rotation;
                    // Text width as a percent of asset width: a 100-wide text on a 400-wide asset
                    // gives 25. A zero-width or zero-height asset gives infinite or NaN values
                    // rather than an exception.
                    float imageDataAssetRatioX = (textRect.rect.width * 100f) / assetRect.rect.width;
                    float imageDataAssetRatioY = (textRect.rect.height * 100f) / assetRect.rect.height;
                    Vector3 assetTopLeft = new Vector2(assetRect.localPosition.x - assetRect.rect.width * 0.5f, assetRect.localPosition.y + assetRect.rect.height * 0.5f);
                    // The text position is turned back by the inverse of the asset's rotation so
                    // the percentages are taken on the unrotated asset.
                    Vector3 unrotatedPosition = RotateAround(textRect.localPosition, assetRect.localPosition, Quaternion.Inverse(assetRotation));

                    // On a flipped axis the point is mirrored across the asset center: x + 2(cx -
                    // x) = 2cx - x, so with cx = 0, x = -100 becomes 100.
                    if (item.transform.localScale.x < 0)
                    {
                        unrotatedPosition.x += (assetRect.localPosition.x - unrotatedPosition.x) * 2;
                    }
                    if (item.transform.localScale.y < 0)
                    {
                        unrotatedPosition.y += (assetRect.localPosition.y - unrotatedPosition.y) * 2;
                    }

                    // With the asset at (0, 0), 400 by 200, its top-left is (-200, 100); a text
                    // center at (-100, 50) gives (25, 25).
                    Vector3 textCenterPercent = new Vector3((unrotatedPosition.x - assetTopLeft.x) * 100f / assetRect.rect.width, (assetTopLeft.y - unrotatedPosition.y) * 100f / assetRect.rect.height);
                    // Subtracting half the size gives the top-left: for a 100 by 40 text (25 and
                    // 20 percent), posX = 25 - 12.5 = 12.5 and posY = 25 - 10 = 15.
                    Vector3 newPosText = new Vector3(textCenterPercent.x - imageDataAssetRatioX / 2.0f, textCenterPercent.y - imageDataAssetRatioY / 2.0f);


                    content.area.width = imageDataAssetRatioX;
                    content.area.height = imageDataAssetRatioY;
                    content.centerX = textCenterPercent.x;
                    content.centerY = textCenterPercent.y;
                    content.area.posX = newPosText.x;
                    content.area.posY = newPosText.y;

                }
            }

        }


        /// <summary>
        /// Both text slots are recentered and SelectItem is called on every call. The item only
        /// becomes selected when isSelected is true and it is not locked.
        /// </summary>
        public override void Select(bool isSelected)
        {
            textSlot.rectTransform.localPosition = Vector3.zero;
            arabicTextSlot.rectTransform.localPosition = Vector3.zero;
            ItemOutlineManager.SelectItem(this);
            if (isSelected && !isLocked)
            {
                OnTextSelected?.Invoke(this);
                selected = true;
            }
            else
            {
                // Unselecting, or trying to select while locked, stores the settings as Preset
                // without area or transform.
                Preset = new TextData(content);
                Preset.area = null;
                Preset.transform = null;
                OnTextUnSelected?.Invoke(this);
                selected = false;
            }
        }

        /// <summary>
        /// Only disables the input field; the selected flag and events are not touched.
        /// </summary>
        public void Unselect()
        {
            inputField.interactable = false;
        }

        /// <summary>
        /// True for empty or whitespace text, so any click on the item goes to editing.
        /// </summary>
        public bool IsHandlingSelection()
        {
            if (inputField.text.Length == 0 || inputField.text.Trim().Length == 0)
            {
                return true;
            }

            else
            {
                Vector2 textRenderedSize = inputField.textComponent.GetRenderedValues(true);
                var rect = inputField.GetComponent<RectTransform>();
                var localrect = rect.rect;
                // Otherwise the rendered text is widened by 1.5 font sizes on each axis and
                // centered on the field's local origin: rendered 120 by 30 at size 20 gives a 150
                // by 60 rect from (-75, -30).
                var scaleX = inputField.textComponent.fontSize * 1.5f;
                var scaleY = inputField.textComponent.fontSize * 1.5f;
                Rect inflatedTextAreaRect = new Rect(-(textRenderedSize.x + scaleX) / 2, -(textRenderedSize.y + scaleY) / 2, textRenderedSize.x + scaleX, textRenderedSize.y + scaleY);
                // The mouse must fall in both that rect and the field's own rect.
                return (inflatedTextAreaRect.Contains(rect.InverseTransformPoint(Input.mousePosition)) && localrect.Contains(rect.InverseTransformPoint(Input.mousePosition)));


            }


        }

        /// <summary>
        /// With text present, a pointer-down at the mouse position is sent to the input field so
        /// the caret lands where clicked; empty text just activates the field. Both paths end with
        /// the field interactable.
        /// </summary>
        public void HandleSelection()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            {
                // -1 is the EventSystem pointer id of the left mouse button.
                eventData.pointerId = -1;
            };

            if (inputField.text != null && inputField.text != null && inputField.text != "")
            {
                eventData.position = Input.mousePosition;
                ExecuteEvents.Execute(inputField.gameObject, eventData, ExecuteEvents.pointerDownHandler);

            }
            else
            {
                inputField.ActivateInputField();
            }

            inputField.interactable = true;
        }

        /// <summary>
        /// Stores the flag in content and sets or clears only the Bold bit, keeping the other style
        /// bits.
        /// </summary>
        public void ToggleBold(bool on)
        {
            content.bold = on;
            if (!on)
            {
                textSlot.fontStyle &= ~FontStyles.Bold;
                arabicTextSlot.fontStyle &= ~FontStyles.Bold;
                paceHolder.fontStyle &= ~FontStyles.Bold;
            }
            else
            {
                textSlot.fontStyle |= FontStyles.Bold;
                arabicTextSlot.fontStyle = textSlot.fontStyle | FontStyles.Bold;
                paceHolder.fontStyle |= FontStyles.Bold;
            }
        }

        /// <summary>
        /// Same pattern as ToggleBold, using the SmallCaps bit.
        /// </summary>
        public void ToggleEmphasized(bool on)
        {
            content.emphasized = on;
            if (!on)
            {
                textSlot.fontStyle &= ~FontStyles.SmallCaps;
                arabicTextSlot.fontStyle &= ~FontStyles.SmallCaps;
                paceHolder.fontStyle &= ~FontStyles.SmallCaps;
            }
            else
            {
                textSlot.fontStyle |= FontStyles.SmallCaps;
                arabicTextSlot.fontStyle = textSlot.fontStyle | FontStyles.SmallCaps;
                paceHolder.fontStyle |= FontStyles.SmallCaps;
            }
        }

        public void ToggleItalic(bool on)
        {
            content.italic = on;
            if (!on)
            {
                textSlot.fontStyle &= ~FontStyles.Italic;
                arabicTextSlot.fontStyle &= ~FontStyles.Italic;
                paceHolder.fontStyle &= ~FontStyles.Italic;
            }
            else
            {
                textSlot.fontStyle |= FontStyles.Italic;
                arabicTextSlot.fontStyle = textSlot.fontStyle | FontStyles.Italic;
                paceHolder.fontStyle |= FontStyles.Italic;
            }
        }

        /// <summary>
        /// The int is cast to FontProperty; a value outside the enum is ignored and nothing is
        /// stored or changed.
        /// </summary>
        public void ChangeFont(int fontvalue)
        {
            var fontProperty = (ToolbarManager.FontProperty)fontvalue;
            if (Enum.IsDefined(typeof(ToolbarManager.FontProperty), fontProperty))
            {
                content.font = fontProperty.ToString();

                SwitchLanguageComponent(fontProperty);
                // The same int indexes the Fonts list, as it does in RefreshContent.
                inputField.fontAsset = ToolbarManager.Instance.Fonts[fontvalue];
            }
        }

        /// <summary>
        /// Arabic makes the input field edit through the Arabic slot and shows only that slot; any
        /// other font uses textSlot.
        /// </summary>
        private void SwitchLanguageComponent(ToolbarManager.FontProperty font = ToolbarManager.FontProperty.ScottMcCloud)
        {
            inputField.textComponent = font == ToolbarManager.FontProperty.Arabic ? arabicTextSlot : textSlot;
            textSlot.gameObject.SetActive(font != ToolbarManager.FontProperty.Arabic);
            arabicTextSlot.gameObject.SetActive(font == ToolbarManager.FontProperty.Arabic);
        }

        /// <summary>
        /// An undefined int is ignored and not stored. A defined value without a case here is
        /// stored but leaves the alignment unchanged.
        /// </summary>
        public void ChangeAlignement(int alignValue)
        {
            var alignProp = (ToolbarManager.AlignProperty)alignValue;
            if (Enum.IsDefined(typeof(ToolbarManager.AlignProperty), alignProp))
            {
                content.textAlign = alignValue;

                switch (alignProp)
                {

                    case ToolbarManager.AlignProperty.ALIGN_CENTER:
                        textSlot.alignment = TextAlignmentOptions.Center;
                        arabicTextSlot.alignment = TextAlignmentOptions.Center;
                        paceHolder.alignment = TextAlignmentOptions.Center;

                        break;
                    case ToolbarManager.AlignProperty.ALIGN_RIGHT:
                        textSlot.alignment = TextAlignmentOptions.Right;
                        arabicTextSlot.alignment = TextAlignmentOptions.Right;
                        paceHolder.alignment = TextAlignmentOptions.Right;
                        break;

                    case ToolbarManager.AlignProperty.ALIGN_LEFT:
                        textSlot.alignment = TextAlignmentOptions.Left;
                        arabicTextSlot.alignment = TextAlignmentOptions.Left;
                        paceHolder.alignment = TextAlignmentOptions.Left;
                        break;

                    case ToolbarManager.AlignProperty.ALIGN_JUSTIFY:
                        textSlot.alignment = TextAlignmentOptions.Justified;
                        arabicTextSlot.alignment = TextAlignmentOptions.Justified;
                        paceHolder.alignment = TextAlignmentOptions.Justified;
                        break;

                    default:
                        break;
                }
            }
        }

        public void ChangeFontSize(int size)
        {
            content.fontSize = size;
            textSlot.fontSize = size;
            arabicTextSlot.fontSize = size;
            paceHolder.fontSize = size;
        }

        public void ChangeColor(Color _color)
        {
            content.fontcolor = new ColorData(_color);
            textSlot.color = _color;
            arabicTextSlot.color = _color;
            // Color is a struct, so lowering alpha here only affects the placeholder, which shows
            // at 80 percent opacity.
            _color.a = .8f;
            paceHolder.color = _color;

        }

        public void ChangeBackgroundColor(Color color)
        {
            content.backgroundColor = new ColorData(color);
            background.color = color;
        }
        public bool GetBold()
        {
            return content.bold;
        }
        public bool GetEmphasized()
        {
            return content.emphasized;
        }
        public bool GetItalic()
        {
            return content.italic;
        }

        /// <summary>
        /// Enum value of the stored font name, or 0 when the name does not parse.
        /// </summary>
        public int GetFont()
        {
            ToolbarManager.FontProperty fontProp;

            if (Enum.TryParse(content.font, out fontProp))
            {
                return (int)fontProp;
            }

            return 0;
        }
        public int GetAlignement()
        {
            return content.textAlign;
        }
        public int GetFontSize()
        {
            return content.fontSize;
        }

        /// <summary>
        /// Needs a font color in content; GetData always sets one, as it does for the background
        /// color read below.
        /// </summary>
        public Color GetColor()
        {
            return content.fontcolor.GetColor();
        }

        public Color GetBackgroundColor()
        {
            return content.backgroundColor.GetColor();
        }

        /// <summary>
        /// Reapplies the saved depth; null content is only logged.
        /// </summary>
        public override void RefreshDepth()
        {
            if (content != null)
            {
                transform.SetSiblingIndex(content.depth);

            }
            else
            {
                Debug.Log("Content is null on this TextItem, it shouldn't be.");
            }
        }

        /// <summary>
        /// Moves any descendant that has drifted back to its local origin. The list is filled in
        /// Start, so this needs Start to have run.
        /// </summary>
        public void RefreshTextCenter()
        {
            foreach (var item in rectChildren)
            {
                if (item.localPosition != Vector3.zero)
                {
                    item.localPosition = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Registers do-nothing callbacks for the four move actions, Confirm and Delete; the flag
        /// stops a second call from subscribing again.
        /// </summary>
        public void BeginEdit()
        {
            if (!isSuscribed)
            {
                InputManager.Subscribe(() => { return; }, InputManager.InputAction.MoveLeft);
                InputManager.Subscribe(() => { return; }, InputManager.InputAction.MoveDown);
                InputManager.Subscribe(() => { return; }, InputManager.InputAction.MoveUp);
                InputManager.Subscribe(() => { return; }, InputManager.InputAction.MoveRight);
                InputManager.Subscribe(() => { return; }, InputManager.InputAction.Confirm);
                InputManager.Subscribe(() => { return; }, InputManager.InputAction.Delete);
                isSuscribed = true;
            }

        }
        /// <summary>
        /// Only acts after BeginEdit: recenters the children, unsubscribes the same six actions and
        /// pushes an entry onto ActionStack.
        /// </summary>
        public void EndEdit()
        {
            if (isSuscribed)
            {
                RefreshTextCenter();
                InputManager.UnSubscribe(InputManager.InputAction.MoveLeft);
                InputManager.UnSubscribe(InputManager.InputAction.MoveDown);
                InputManager.UnSubscribe(InputManager.InputAction.MoveUp);
                InputManager.UnSubscribe(InputManager.InputAction.MoveRight);
                InputManager.UnSubscribe(InputManager.InputAction.Confirm);
                InputManager.UnSubscribe(InputManager.InputAction.Delete);
                ActionStack.Push(null, null, true);
                isSuscribed = false;

            }
        }

        /// <summary>
        /// Returns a Bounds with zero size at the origin.
        /// </summary>
        public override Bounds GetBounds()
        {
            return new Bounds();
        }

        /// <summary>
        /// Copies the current sibling index into content, as GetData also does.
        /// </summary>
        public void SyncDepth()
        {
            if (content != null)
            {
                content.depth = transform.GetSiblingIndex();

            }
        }

        public int GetDepth()
        {
            if (content != null)
            {
                return (content.depth);
            }
            return 0;
        }

        /// <summary>
        /// Raises OnTextDeleted and drops the links, without Delete's Preset update or notification
        /// of other items.
        /// </summary>
        public override void OnLinkedItemDeleted(Item item)
        {
            OnTextDeleted(this);
            ClearLinkedItems();
        }

        public override void OnLinkedItemUpdateTransform(Item item)
        {
            // Forces every scale axis positive, which removes any mirroring of this text.
            transform.localScale = new Vector3(Math.Abs(transform.localScale.x), Math.Abs(transform.localScale.y), Math.Abs(transform.localScale.z));

            if (item != null)
            {
                linkedItem = item;
            }

            if (item is AssetItem && content.area != null)
            {
                var assetItem = item as AssetItem;

                FitTextToArea(assetItem);
            }
            // Cleared last so the next Update does not treat this repositioning as a user move
            // that would notify linked items and rewrite the area.
            transform.hasChanged = false;

        }
    }
}
