/*
 * Builds the menu for one body part: a title, one thumbnail button per asset in the supplied list,
 * and a stack of color pallets for the selected asset. The menu resizes itself to fit. Init must
 * run first, because it caches the RectTransform and the base and per-pallet heights that
 * updateRectHeight uses. Buttons and pallets are pooled: existing children are reused in order,
 * extra ones are instantiated, and the surplus is deactivated. RefreshColorPallet must run before
 * SetInActifColorPallet or SetAllDefaultColors, since it is what fills colorPallets.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace PELVOTIX.Avatar
{
    public class AvatarAnatomyItemMenu : AvatarPallet<AvatarAssetButton>
    {
        [SerializeField] private Text title;
        [SerializeField] private AvatarAssetButton prefabAssetButton;
        [SerializeField] private GameObject buttonParent;
        [SerializeField] private GameObject colorPalletParent;

        private List<AvatarColorPallet> colorPallets;
        private RectTransform rectTransform;

        /// <summary>
        /// Height of the title bar plus the button row, which is the menu's height when no color
        /// pallet is shown.
        /// </summary>
        private float baseSize;
        /// <summary>
        /// Height of one color pallet, added once for each visible pallet.
        /// </summary>
        private float colorPalletSize;

        public void Init(AvatarEditor avatarEditor, AvatarManager.BodyPart bodyPart, List<AvatarClusterAssetData> listDataAsset)
        {
            rectTransform = GetComponent<RectTransform>();
            baseSize = title.transform.parent.GetComponent<RectTransform>().sizeDelta.y
                + buttonParent.GetComponent<RectTransform>().sizeDelta.y;
            colorPalletSize = AvatarManager.instance.GetColorPallet().GetComponent<RectTransform>().sizeDelta.y;
            // The key is "AV_" plus the enum name, so BodyPart.Chest gives AV_Chest. When the
            // lookup returns null, the title keeps its current text.
            string key = "AV_" + bodyPart.ToString();
            string newTxt = GameManager.Instance.GetTextForKey(key);
            if (newTxt != null)
            {
                title.text = newTxt;
            }
            this.InitListBouton(avatarEditor, bodyPart, listDataAsset);
        }

        private void InitListBouton(AvatarEditor avatarEditor, AvatarManager.BodyPart bodyPart, List<AvatarClusterAssetData> listDataAsset)
        {
            // Only the first call collects the buttons already under buttonParent, inactive ones
            // included, and wires their click handlers. Later calls reuse them, so handlers are
            // not added twice.
            if(this.listButton == null)
            {
                this.listButton = new List<AvatarAssetButton>(buttonParent.transform.GetComponentsInChildren<AvatarAssetButton>(true));

                foreach (AvatarAssetButton button in listButton)
                {
                    button.Init();
                    // UnSelectAll is added before UserClick, which then marks this button
                    // selected.
                    button.AddEventOnclick(UnSelectAll);
                    // The lambda keeps the avatarEditor of the call that created the button, and
                    // later Init calls do not rewire it.
                    button.AddEventOnclick(() => button.UserClick(avatarEditor));
                }
            }

            // With 5 existing buttons and 7 assets, buttons 0 to 4 are reactivated and 2 more are
            // instantiated. With 3 assets, buttons 3 and 4 are hidden by the loop below.
            for (int i = 0; i < listDataAsset.Count; i++)
            {
                if (i < listButton.Count)
                {
                    listButton[i].gameObject.SetActive(true);
                }
                else
                {
                    AvatarAssetButton newAssetButton = Instantiate(this.prefabAssetButton, buttonParent.transform);
                    newAssetButton.Init();
                    newAssetButton.AddEventOnclick(UnSelectAll);
                    newAssetButton.AddEventOnclick(() => newAssetButton.UserClick(avatarEditor));
                    listButton.Add(newAssetButton);
                }
                Texture2D newTexture = new Texture2D(1, 1);
                // The path is GlobalPath/<bodyPart>/Thumbnails/<asset file name without
                // extension>.png, so an asset named hair_01.obj looks for hair_01.png.
                string temp = Path.Combine(AvatarManager.instance.GlobalPath, bodyPart.ToString(), "Thumbnails", Path.GetFileNameWithoutExtension(listDataAsset[i].filename) + ".png");
                if (File.Exists(temp))
                {
                    byte[] pngBytes = File.ReadAllBytes(temp);
                    newTexture = FileImportManager.instance.Convert(pngBytes, true, true);
                }
                else
                {
                    Debug.Log("Texture asked but file not found");
                    // A missing thumbnail falls back to a blank 128x128 texture, so the button
                    // still gets a sprite.
                    newTexture = new Texture2D(128, 128);
                }
                // The sprite covers the whole texture and has its pivot at the centre.
                Sprite newSprite = Sprite.Create(newTexture, 
                    new Rect(0f, 0f, newTexture.width, newTexture.height), 
                    Vector2.one * 0.5f, 100.0f, 0, SpriteMeshType.FullRect);
                // The asset's id, not its position i, becomes the button index that
                // SetSelectedAssetButton searches for.
                listButton[i].SetParameter(bodyPart, newSprite, listDataAsset[i].id);
            }

            for (int i = listDataAsset.Count; i < listButton.Count; i++)
            {
                listButton[i].gameObject.SetActive(false);
            }
        }

        public void SetSelectedAssetButton(int index)
        {
            // Searches by asset id, not by list position. Hidden buttons keep their old ids and
            // are searched too.
            this.listButton.Find(x => x.getIndex() == index).SetSelected(true);
        }

        public void UnselecAssetEditor()
        {
            this.UnSelectAll();
            this.SetInActifColorPallet();
        }

        public void SetInActifColorPallet()
        {
            foreach (AvatarColorPallet colorPallet in colorPallets)
            {
                colorPallet.gameObject.SetActive(false);
            }
            // Zero pallets shrinks the menu back to baseSize.
            updateRectHeight(0);
        }

        public void RefreshColorPallet(AvatarManager.BodyPart bodyPart, AvatarAnatomyItem assetAvatar)
        {
            List<Color> colorList = assetAvatar.GetColorList();

            if (colorPallets == null)
            {
                colorPallets = new List<AvatarColorPallet>(colorPalletParent.transform.GetComponentsInChildren<AvatarColorPallet>(true));
            }

            // An asset with 3 colors shows pallets 0 to 2, and each one is given its shape index i
            // and that shape's current color.
            for (int i = 0; i < colorList.Count; i++)
            {
                if (i < colorPallets.Count)
                {
                    colorPallets[i].gameObject.SetActive(true);
                }
                else
                {
                    AvatarColorPallet newColorPallet = Instantiate(AvatarManager.instance.GetColorPallet(bodyPart), colorPalletParent.transform);
                    colorPallets.Add(newColorPallet);
                }
                colorPallets[i].Refresh(assetAvatar, i, colorList[i]);
            }

            for (int i = colorList.Count; i < colorPallets.Count; i++)
            {
                colorPallets[i].gameObject.SetActive(false);
            }
            // The height becomes baseSize plus one pallet height per color, so 3 colors give
            // baseSize + 3 × colorPalletSize.
            updateRectHeight(colorList.Count);
            LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
        }

        public void SetAllDefaultColors(List<Color> targetColors)
        {
            for (int i = 0; i < targetColors.Count; i++)
            {
                // Only pallets that exist and are active take a default. Each extra color logs an
                // error and the list does not grow.
                if (colorPallets.Count > i && colorPallets[i].gameObject.activeSelf)
                {
                    this.colorPallets[i].updateColorDefault(targetColors[i]);
                }
                else
                {
                    Debug.LogError("targetColors list is to long : targetColors.Count =" + targetColors.Count);
                }
            }
        }

        private void updateRectHeight(int nbShape)
        {
            // The width is kept and only the height changes.
            this.rectTransform.sizeDelta = new Vector2(this.rectTransform.sizeDelta.x, this.baseSize + nbShape * this.colorPalletSize);
        }
    }
}
