/*
 * One page tile in the project overview list. Init binds a PageData, numbers it from one and
 * writes that number into the PageData. It then loads the page's thumbnail from the project folder
 * to size the tile frames. Clicking takes two steps: the first selects the tile, and a second
 * click on a selected tile passes it to the callback. Delete asks before removing the page, then
 * refreshes the editor's page list and focus.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.Editor.Global;
namespace PELVOTIX.Editor.Interfaces
{
    public class PageProjectViewItem : MonoBehaviour, IPageItem
    {
        [SerializeField] private Image thumbnail;
        [SerializeField] private GameObject selected;
        [SerializeField] private RectTransform shadow;
        [SerializeField] private RectTransform outline;
        [SerializeField] private Text label;


        private int pageNumber;
        private Guid pageId;
        private Texture2D image;
        public bool isSelected;

        private PageData data;
        private Action<PageProjectViewItem> callback;

        public PageData Data
        {
            get { return data; }
        }

        public void Select(bool b)
        {
            this.selected.SetActive(b);
            this.isSelected = b;
        }

        public void OnClick()
        {
            // The second click resets the flag before calling back, so a third click selects again
            // instead of repeating the callback.
            if (this.isSelected){
                this.isSelected = false;
                callback?.Invoke(this);
            }
            else{
                this.Select(true);
            }
            
        }

        public void Init(Action<PageProjectViewItem> fun, PageData data, int number, bool selected = false)
        {
            this.callback = fun;
            this.pageId = data.id;
            this.data = data;
            // number is a zero-based index, so index 0 shows as page 1; the 1-based value is also
            // written into the shared PageData.
            this.pageNumber = number+1;
            data.pageNumber = number+1;
            this.Select(selected);

            string projectPath = ProjectManager.Instance.ActiveProjectPath;

            string exportsPath = "Exports";
            string exportsThumbnailPath = "Thumbnails";
            // Thumbnails are read from <project>/Exports/Thumbnails/<page id>.png.
            string pageThumbnailFile = Path.Combine(projectPath, exportsPath, 
                                                            exportsThumbnailPath, data.id + ".png");
            // When the file is missing or fails to convert, the sprite and frame sizes keep
            // whatever they held before.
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

                    // The longer side is scaled to 200 and the other keeps the aspect ratio. For
                    // example, 400x300 gives 200x150, so the selection frame is 210x160 and the
                    // shadow 201x151. A square image takes the else branch and becomes 200x200.
                    if ( texture.width > texture.height ){
                        width = 200;
                        height = width/ratio;
                    }
                    else{
                        height = 200;
                        width = height*ratio;
                    }
                    this.selected.GetComponent<RectTransform>().sizeDelta = new Vector2(width+10, height+10);
                    this.shadow.sizeDelta = new Vector2(width+1, height+1);
                    this.outline.sizeDelta = new Vector2(width , height);
                }
                
            }

            this.label.text = GameManager.Instance.GetTextForKey("GE_page") + " " + this.pageNumber.ToString();
        }

        /// <summary>
        /// Nothing happens outside the EDITION_PROJECT step, and the last remaining page cannot be
        /// deleted; the alert only explains why.
        /// </summary>
        public void Delete(){
            if (StateManager.Instance.GetCurrentStep() == StateManager.ProjectCreationStep.EDITION_PROJECT){
                if (ProjectManager.Instance.activeComicProject.Pages.Count == 1){
                    ModalManager.Alert(null,GameManager.Instance.GetTextForKey("PE_page_deletion_prevent"), 
                                            GameManager.Instance.GetTextForKey("PE_page_deletion_impossible"), 
                                            GameManager.Instance.GetTextForKey("Action_Understood") );
                }
                else{
                    // On confirm, focus is dropped because it may point at the removed page, the
                    // list is rebuilt from the saved pages, and ActionStack is cleared. Cancel
                    // does nothing.
                    ModalManager.Alert(() => {
                                        ProjectManager.Instance.RemovePage(this.Data);
                                        ProjectManager.Instance.SavePages();

                                        EditorManager.Instance.LooseFocus();
                                        PELVOTIX.Editor.Disposition.PageEditor.instance.RefreshList();
                                        PELVOTIX.Utilities.ActionStack.Clear();
                                        },
                                    () => {},
                                    GameManager.Instance.GetTextForKey("PE_page_deletion_question"), 
                                    GameManager.Instance.GetTextForKey("PE_page_deletion_desc"), 
                                    GameManager.Instance.GetTextForKey("PE_page_deletion"),
                                    GameManager.Instance.GetTextForKey("Action_cancel"));
                }
            }
        }

        public PageData GetData()
        {
            return this.data;
        }

        public void SetData(PageData data)
        {
            this.data = data;
        }
    }
}
