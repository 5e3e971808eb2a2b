/*
 * Sidebar counterpart of the overview list: one PageSideBarItem per page of the active project,
 * with hidden items pooled in a stack. RefreshList grows to the page count, trims from the end and
 * re-initialises the rest, highlighting the item whose PageData is EditorManager's current page.
 * Clicking an item asks PageEditor to save pending changes before switching page.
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
    public class PageSideBarList : MonoBehaviour
    {
        public static PageSideBarList Instance;

        [SerializeField] private PageSideBarItem item;
        private List<PageSideBarItem> items;
        Stack<PageSideBarItem> pool;
        private PageSideBarItem currentPage;

        private void Awake()
        {
            
            if (Instance != null)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;

            items = new List<PageSideBarItem>();
            pool = new Stack<PageSideBarItem>();
        }

        public void RefreshList()
        {
            int i;

            List<PageData> pages = ProjectManager.Instance.activeComicProject.Pages;

            // The null-conditional yields null when no page is focused, instead of calling GetData
            // on nothing.
            PageData currentPage = EditorManager.Instance.CurrentPage?.GetData();

            while (items.Count < pages.Count)
            {
                PageSideBarItem p;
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

            // Walking backwards keeps RemoveAt from shifting items still to be visited; extras are
            // hidden and pooled.
            for (i = items.Count-1; i >= 0; i--){
                PageSideBarItem e = this.items[i];
                if (i >= pages.Count) {
                    this.items.RemoveAt(i);
                    e.gameObject.SetActive(false);

                    pool.Push(e);
                }
                else {
                    e.Init(OnItemSelected, pages[i], i);

                    // Compares by reference. Init has just deselected the item, so only the match
                    // ends up highlighted, and this.currentPage keeps its old value when nothing
                    // matches.
                    if (pages[i] == currentPage){
                        e.Select(true);
                        this.currentPage = e;
                    }
                }
            }
        }

        private void OnItemSelected(PageSideBarItem page)
        {
            // SelectPage is wrapped in a callback, so it runs only when SaveChangeBefore invokes
            // it.
            PELVOTIX.Editor.Disposition.PageEditor.instance.SaveChangeBefore(() => {PELVOTIX.Editor.Disposition.PageEditor.instance.SelectPage(page.Data);});
        }
    }
}
