/*
 * Sidebar thumbnail for one page. Init binds the PageData, shows its one-based number, clears any
 * old image and loads the page's thumbnail from <project>/Exports/Thumbnails/<id>.png, scaling the
 * frames to it. It then applies the selection state. A pointer click passes the item to the
 * callback while isSelected is false.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Editor.Global;
namespace PELVOTIX.Editor.Interfaces
{
    public class PageSideBarItem : MonoBehaviour , IPointerClickHandler
    {
        [SerializeField] private Image thumbnail;
        [SerializeField] private GameObject selected;
        [SerializeField] private RectTransform shadow;
        [SerializeField] private RectTransform outline;
        [SerializeField] private TextMeshProUGUI NumText;


        private int pageNumber;
        private Guid pageId;
        private Texture2D image;
        private bool isSelected;

        private PageData data;
        private Action<PageSideBarItem> callback;

        public PageData Data
        {
            get { return data; }
        }

        public void Select(bool b)
        {
            this.selected.SetActive(b);
            this.isSelected = false;
        }

        public void Init(Action<PageSideBarItem> fun, PageData data, int number, bool selected = false)
        {
            this.callback = fun;
            this.pageId = data.id;
            this.data = data;
            // Kept zero-based and only the text adds one; unlike the overview tile, the PageData
            // is not renumbered.
            this.pageNumber = number;
            this.NumText.text = (pageNumber + 1).ToString();

            string projectPath = ProjectManager.Instance.ActiveProjectPath;

            string exportsPath = "Exports";
            string exportsThumbnailPath = "Thumbnails";
            string pageThumbnailFile = Path.Combine(projectPath, exportsPath, 
                                                            exportsThumbnailPath, data.id + ".png");
            // Cleared first, so a reused item never shows the previous page's thumbnail when this
            // page has none.
            this.image = null;
            this.thumbnail.sprite = null;
            if (File.Exists(pageThumbnailFile))
            {
                byte[] file = File.ReadAllBytes(pageThumbnailFile);

                Texture2D texture = FileImportManager.instance.Convert(file, false, true);
                if (texture != null){
                    this.image = texture;
                    this.thumbnail.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

                    float ratio = (float)texture.width/(float)texture.height;
                    float width = texture.width;
                    float height = texture.height;

                    // The longer side is scaled to 85.2, so 400x300 becomes 85.2x63.9, with a
                    // 90.2x68.9 selection frame.
                    if ( texture.width > texture.height ){
                        width = 85.2f;
                        height = width/ratio;
                    }
                    else{
                        height = 85.2f;
                        width = height*ratio;
                    }
                    this.selected.GetComponent<RectTransform>().sizeDelta = new Vector2(width+5, height+5);
                    this.shadow.sizeDelta = new Vector2(width+1, height+1);
                    this.outline.sizeDelta = new Vector2(width , height);
                }
                
            }
            this.Select(selected);
        }

        public void OnClick()
        {
            this.callback?.Invoke(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!this.isSelected){
                this.OnClick();
            }
        }
    }
}
