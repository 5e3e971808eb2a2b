/*
 * Keeps one PageProjectViewItem per page of the active project, reusing hidden items from a stack
 * instead of destroying them. RefreshList first grows the list to the page count, then walks back
 * from the end, pooling extras and re-initialising the rest. A confirmed item click goes to
 * PageEditor.SelectPage, and FocusPageData focuses the item showing a given PageData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Editor.Global;
namespace PELVOTIX.Editor.Interfaces
{
    public class PageProjectViewList : MonoBehaviour
    {   
        public static PageProjectViewList Instance;
        [SerializeField] private PageProjectViewItem item;
        private List<PageProjectViewItem> items;
        Stack<PageProjectViewItem> pool;
        private PageProjectViewItem currentPage;

        public List<PageProjectViewItem> Items
        {
            get { return this.items; }
        }


        private void Awake()
        {
            
            // A duplicate removes only its own component, leaving Instance on the first.
            if (Instance != null)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;

            items = new List<PageProjectViewItem>();
            pool = new Stack<PageProjectViewItem>();
        }

        public void RefreshList()
        {
            int i;

            List<PageData> pages = ProjectManager.Instance.activeComicProject.Pages;
            PageData currentPage = null;
            if (EditorManager.Instance.CurrentPage != null){
                currentPage = EditorManager.Instance.CurrentPage.GetData();
            }
            
            // New items come from the pool, or from a fresh instance parented with
            // worldPositionStays false.
            while (items.Count < pages.Count){
                PageProjectViewItem p;
                if (pool.Count != 0){
                    p = pool.Pop();
                    p.gameObject.SetActive(true);
                }
                else{
                    p = Instantiate(this.item, this.transform, false);
                }
                p.transform.localScale = Vector3.one;
                items.Add(p);
            }

            // Walking backwards keeps RemoveAt from shifting indices not yet visited. For example,
            // with 5 items and 3 pages, items 4 and 3 are pooled, then 2, 1 and 0 are
            // re-initialised. Init is called without selected, so every kept item starts
            // deselected.
            for (i = items.Count-1; i >= 0; i--){
                PageProjectViewItem e = this.items[i];
                if (i >= pages.Count) {
                    this.items.RemoveAt(i);
                    e.gameObject.SetActive(false);
                    pool.Push(e);
                }
                else {
                    e.Init(OnItemSelected, pages[i], i);
                }
            }
        }

        public void FocusPageData(PageData page)
        {
            for (int i = items.Count-1; i >=0; i--)
            {
                // Matches by reference, searching from the end; with no match, focus is left
                // unchanged.
                if (items[i].Data == page){
                    currentPage = items[i];
                    EditorManager.Instance.FocusItem(items[i]);
                    return ;
                }
            }
        }

        private void OnItemSelected(PageProjectViewItem page)
        {
            this.currentPage = page;

            PELVOTIX.Editor.Disposition.PageEditor.instance.SelectPage(page.Data);
        }
    }
}
