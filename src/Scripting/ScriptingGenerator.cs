/*
 * Builds a ScriptData in memory through three cursors (currentPage, currentFrame and
 * currentBubble) and saves it to path with SerialisationManager.SaveScript. AddPage and AddFrame
 * append a new entry and move the matching cursor to it. The UpdateCurrent methods move a cursor
 * by zero-based list position, and each removal clears any cursor that points into what is
 * removed. Calls have to go top down: a frame needs a current page, and a bubble edit needs a
 * current bubble chosen from the current frame.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;

namespace PELVOTIX.Scripting
{
    public class ScriptingGenerator : MonoBehaviour
    {
        [SerializeField]
        private ScriptData currentScript;
        [SerializeField]
        private PageScript currentPage;
        [SerializeField]
        private FrameScript currentFrame;
        [SerializeField]
        private BubbleScript currentBubble;

        [SerializeField]
        private string path = "";


        [SerializeField]
        private ScriptingCaseManager caseManager;
        [SerializeField]
        private bool generateScript;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
        public void AddPage(PageData page)
        {
            PageScript temp = new PageScript();

            temp.number = page.pageNumber;
            temp.frameScripts = new List<FrameScript>();
            // The new page becomes current, so the AddFrame calls that follow fill it.
            currentScript.storyboard.Add(temp);
            currentPage = temp;
        }

        public void AddFrame(FrameData frame)
        {
            FrameScript temp = new FrameScript();

            // The number is copied from the frame data, while the selection methods below use list
            // positions.
            temp.number = frame.frameNumber;
            temp.description = "";
            temp.bubbleScripts = new List<BubbleScript>();
            currentPage.frameScripts.Add(temp);
            currentFrame = temp;
        }



        public void UpdateFrame(string desc)
        {
            currentFrame.description = desc;
        }

        public void UpdateBubble(string text, string name)
        {
            currentBubble.text = text;
        }

        /// <summary>
        /// This is an index into storyboard, not a page number: 0 picks the first page even when
        /// that page's number is 1.
        /// </summary>
        public void UpdateCurrentPage(int pagenumber)
        {
            currentPage = currentScript.storyboard[pagenumber];
        }

        public void UpdateCurrentFrame(int framenumber)
        {
            currentFrame = currentPage.frameScripts[framenumber];
        }

        public void UpdateCurrentBubble(int bubbleNumber)
        {
            currentBubble = currentFrame.bubbleScripts[bubbleNumber];
        }


        public bool RemovePage(int pageNumber)
        {
            // Removing the current page also clears the frame and bubble cursors, because both lie
            // inside that page.
            if (currentPage == currentScript.storyboard[pageNumber])
            {
                currentPage = null;
                currentFrame = null;
                currentBubble = null;
            }
            // An out-of-range index throws from the indexer above, so true is returned only after
            // a removal.
            currentScript.storyboard.RemoveAt(pageNumber);

            return true;
        }

        public bool RemoveFrame(int frameNumber)
        {
            // Needs a current page; the current frame and bubble are cleared when the current
            // frame is the one being removed.
            if (currentFrame == currentPage.frameScripts[frameNumber])
            {
                currentFrame = null;
                currentBubble = null;
            }
            currentPage.frameScripts.RemoveAt(frameNumber);

            return true;
        }

        public bool RemoveBubble(int BubbleNumber)
        {
            if (currentBubble == currentFrame.bubbleScripts[BubbleNumber])
                currentBubble = null;
            currentFrame.bubbleScripts.RemoveAt(BubbleNumber);

            return true;
        }

        public void GenerateScript()
        {
            // Saves the whole script held in currentScript to the configured path.
            SerialisationManager.SaveScript(path, currentScript);
        }
    }
}
