/*
 * Drives a compact page selector for Gallica search results, made of five numbered buttons, two
 * ellipsis labels and Previous and Next buttons. Initialise stores the page count, shows the bar
 * and selects page 1. Each navigation handler then calls ChangePage to relabel and highlight
 * buttons, and afterwards passes the chosen page to GallicaDisplay.PageSRURequest. currentpage and
 * maxPage are the state shared by ChangePage, UpdateButtons and the visual helpers, so maxPage
 * must be set through Initialise before pages change.
 */
using PELVOTIX.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Gallica
{
    public class GallicaPagination : MonoBehaviour
    {
        [SerializeField] private CanvasGroup paginationWrapper;
        
        [SerializeField] private Button firstPage;
        /// <summary>
        /// Each number label is the Text found under its button in Awake; the page handlers read it
        /// back with int.Parse, so it must hold an integer.
        /// </summary>
        private Text firstPageNumber;
        [SerializeField] private Button secondPage;
        private Text secondPageNumber;
        [SerializeField] private Button middlePage;
        private Text middlePageNumber;
        [SerializeField] private Button beforeLastPage;
        private Text beforeLastPageNumber;
        [SerializeField] private Button lastPage;
        private Text lastPageNumber;
        [SerializeField] private Text firstThreeDots;
        [SerializeField] private Text lastThreeDots;
        
        [SerializeField] private Button NextButton;
        [SerializeField] private Button PreviousButton;

        /// <summary>
        /// Remembers the highlighted button so ChangePage can restore its default colours before
        /// highlighting the next one.
        /// </summary>
        private Button SelectedButton;

        public int maxPage;
        public int currentpage;

        private bool isInitialise;
        
        [SerializeField] private GallicaDisplay display;

        /// <summary>
        /// CanvasGroups on the Previous and Next buttons; if either is missing, UpdateButtons does
        /// nothing.
        /// </summary>
        private CanvasGroup previousButtonCanvas;
        private CanvasGroup nextButtonCanvas;

        private void Awake()
        {
            firstPageNumber = firstPage.GetComponentInChildren<Text>();
            secondPageNumber = secondPage.GetComponentInChildren<Text>();
            middlePageNumber = middlePage.GetComponentInChildren<Text>();
            beforeLastPageNumber = beforeLastPage.GetComponentInChildren<Text>();
            lastPageNumber = lastPage.GetComponentInChildren<Text>();
            
            previousButtonCanvas = PreviousButton.GetComponent<CanvasGroup>();
            nextButtonCanvas = NextButton.GetComponent<CanvasGroup>(); 
        }

        private void OnEnable()
        {
            // Each time the object is enabled the bar is hidden and unclickable until Initialise
            // runs, the same state Reset sets.
            paginationWrapper.alpha = 0;
            paginationWrapper.interactable = false;
            paginationWrapper.blocksRaycasts = false;
            isInitialise = false;
        }

        public void Reset()
        {
            paginationWrapper.alpha = 0;
            paginationWrapper.interactable = false;
            paginationWrapper.blocksRaycasts = false;
            isInitialise = false;
        }

        public void Initialise(int maxPage)
        {
            this.maxPage = maxPage;
            paginationWrapper.alpha = 1;
            paginationWrapper.interactable = true;
            paginationWrapper.blocksRaycasts = true;
            isInitialise = true;
            
            // With one page or none, Previous and Next are deactivated entirely.
            if (maxPage <= 1)
            {
                NextButton.gameObject.SetActive(false);
                PreviousButton.gameObject.SetActive(false);
            }
            else
            {
                NextButton.gameObject.SetActive(true);
                PreviousButton.gameObject.SetActive(true);
            }
                

            // ChangePage writes only the second, middle and before-last labels, so setting the
            // first and last labels afterwards does not conflict with it.
            ChangePage(1);

            firstPageNumber.text = "1";
            lastPageNumber.text = maxPage.ToString();
        }

        public void ChangePage(int selectedPage)
        {
            if (selectedPage > maxPage && selectedPage < 1) return;
            currentpage = selectedPage;

            if (SelectedButton != null)
            {
                SelectedButton.GetComponent<Image>().color =  Color.white;
                SelectedButton.GetComponentInChildren<Text>(true).color = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
            }
            
            // Pages 1 and 2, and any page when maxPage is 4 or less, use the fixed inner labels 2,
            // 3, 4. Near the end the labels show maxPage-3 to maxPage-1: for maxPage 10 and page 9
            // they read 7, 8, 9 with before-last highlighted. Otherwise they centre on the page:
            // page 5 reads 4, 5, 6 with middle highlighted.
            if (currentpage == 1)
            {
                SelectedButton = firstPage;
                secondPageNumber.text = "2";
                middlePageNumber.text = "3";
                beforeLastPageNumber.text = "4";
            }
            else if (currentpage == 2)
            {
                SelectedButton = secondPage;
                secondPageNumber.text = "2";
                middlePageNumber.text = "3";
                beforeLastPageNumber.text = "4";
            }
            else if (maxPage <= 4)
            {
                // Here maxPage is at most 4, so any page other than 3 highlights the before-last
                // button.
                SelectedButton = currentpage == 3 ? middlePage : beforeLastPage;
                secondPageNumber.text = "2";
                middlePageNumber.text = "3";
                beforeLastPageNumber.text = "4";
            }
            else if (currentpage == maxPage - 1)
            {
                SelectedButton = beforeLastPage;
                secondPageNumber.text = (maxPage - 3).ToString();
                middlePageNumber.text = (maxPage - 2).ToString();
                beforeLastPageNumber.text = (maxPage - 1).ToString();
            }
            else if (currentpage == maxPage)
            {
                SelectedButton = lastPage;
                secondPageNumber.text = (maxPage - 3).ToString();
                middlePageNumber.text = (maxPage - 2).ToString();
                beforeLastPageNumber.text = (maxPage - 1).ToString();
            }
            else
            {
                SelectedButton = middlePage;
                secondPageNumber.text = (currentpage - 1).ToString();
                middlePageNumber.text = currentpage.ToString();
                beforeLastPageNumber.text = (currentpage + 1).ToString();
            }

            // The highlight is applied last, after visibility and arrow state are refreshed,
            // giving the new selection a grey background with white text.
            UpdatePagesButtonVisual();
            UpdateButtons();
            UpdateThreeDotsVisual();
            
            SelectedButton.GetComponent<Image>().color = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
            SelectedButton.GetComponentInChildren<Text>(true).color = Color.white ;
        }

        public void UpdateButtons()
        {
            if (previousButtonCanvas != null && nextButtonCanvas != null)
            {
                // Page 1 is checked before the last page, so with a single page the first branch
                // applies. A hidden arrow also loses interactable and blocksRaycasts so it cannot
                // be clicked while invisible.
                if (currentpage == 1)
                {
                    previousButtonCanvas.alpha = 0;
                    previousButtonCanvas.interactable = false;
                    previousButtonCanvas.blocksRaycasts = false;
                    nextButtonCanvas.alpha = 1;
                    nextButtonCanvas.interactable = true;
                    nextButtonCanvas.blocksRaycasts = true;
                }
                else if (currentpage == maxPage)
                {
                    previousButtonCanvas.alpha = 1;
                    previousButtonCanvas.interactable = true;
                    previousButtonCanvas.blocksRaycasts = true;
                    nextButtonCanvas.alpha = 0;
                    nextButtonCanvas.interactable = false;
                    nextButtonCanvas.blocksRaycasts = false;
                }
                else
                {
                    previousButtonCanvas.alpha = 1;
                    previousButtonCanvas.interactable = true;
                    previousButtonCanvas.blocksRaycasts = true;
                    nextButtonCanvas.alpha = 1;
                    nextButtonCanvas.interactable = true;
                    nextButtonCanvas.blocksRaycasts = true;
                }
            }
        }
        
        
        public void NextPage()
        {
            // Does nothing on the last page, so no request goes past it.
            if (currentpage < maxPage)
            {
                ChangePage(currentpage + 1);
                display.PageSRURequest(currentpage);
            }
        }

        public void PreviousPage()
        {
            // Does nothing on page 1, so no request goes before it.
            if (currentpage > 1)
            {
                ChangePage(currentpage - 1);
                display.PageSRURequest(currentpage);
            }

        }

        /// <summary>
        /// The numbered handlers read the page from the button's label, so a click requests the
        /// number currently shown on it.
        /// </summary>
        public void FirstPage()
        {
            ChangePage(int.Parse(firstPageNumber.text));
            display.PageSRURequest(currentpage);
        }
        
        public void SecondPage()
        {
            ChangePage(int.Parse(secondPageNumber.text));
            display.PageSRURequest(currentpage);
        }
        
        public void MiddlePage()
        {
            ChangePage(int.Parse(middlePageNumber.text));
            display.PageSRURequest(currentpage);
        }
        
        public void BeforeLastPage()
        {
            ChangePage(int.Parse(beforeLastPageNumber.text));
            display.PageSRURequest(currentpage);
        }
        
        public void LastPage()
        {
            ChangePage(int.Parse(lastPageNumber.text));
            display.PageSRURequest(int.Parse(lastPageNumber.text));
        }

        private void UpdateThreeDotsVisual()
        {
            // With five pages or fewer, every page has its own button and no ellipsis is needed.
            // Beyond that, for maxPage 10 and page 5, the first ellipsis shows (5 > 3) and the
            // last shows (5 < 7).
            if (maxPage <= 5)
            {
                firstThreeDots.gameObject.SetActive(false);
                lastThreeDots.gameObject.SetActive(false);
            }
            else
            {
                firstThreeDots.gameObject.SetActive(currentpage > 3);
                lastThreeDots.gameObject.SetActive(currentpage < (maxPage - 3));
            }
        }

        private void UpdatePagesButtonVisual()
        {
            // Buttons are shown by page count alone: with maxPage 3 only first, second and middle
            // appear, labelled 1, 2, 3.
            lastPage.gameObject.SetActive( maxPage >= 5 );
            beforeLastPage.gameObject.SetActive(maxPage >= 4);
            middlePage.gameObject.SetActive(maxPage >= 3);
            secondPage.gameObject.SetActive(maxPage >= 2);
            firstPage.gameObject.SetActive(maxPage >= 1);
            
            NextButton.interactable = currentpage < maxPage;
            PreviousButton.interactable = currentpage > 1;
        }
    }
}
