using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    /// <summary>
    /// This class contains the data of a vocabulary display title.
    /// </summary>
    public class ClusterName : MonoBehaviour
    {
        public delegate void ClusterNameEvent(ClusterName cluster);

        /// <summary>
        /// The localized text element.
        /// </summary>
        [SerializeField] private LocalizedText localizedText;

        /// <summary>
        /// The new corpus online component
        /// </summary>
        [SerializeField] private GameObject infoNewCorpusOnline;

        /// <summary>
        /// The name of the vocabulary.
        /// </summary>
        private string clusterName;

        /// <summary>
        /// The unity text component.
        /// </summary>
        [SerializeField] private Text text;

        /// <summary>
        /// The background image component of thez title.
        /// </summary>
        [SerializeField] private Image background;

        /// <summary>
        /// The selected background color.
        /// </summary>
        [SerializeField] private Color selectedBackgroundColor;

        /// <summary>
        /// The corpus position.
        /// </summary>
        private RectTransform corpusPos;

        /// <summary>
        /// cluster online or not
        /// </summary>
        private bool onlineCluster;

        /// <summary>
        /// The object is selected or not.
        /// </summary>
        private bool isSelected;

        public string Name => clusterName;
        public RectTransform CorpusPos => corpusPos;
        public bool IsSelected => isSelected;

        /// <summary>
        /// Click event passing the current vocabulary.
        /// </summary>
        public event ClusterNameEvent OnClick;

        /// <summary>
        /// Initialize this title.
        /// </summary>
        public void Initialize(string name, RectTransform corpusRect, bool onlineCluster = false)
        {
            this.onlineCluster = onlineCluster;
            clusterName = name;
            localizedText.SetKey(name);
            corpusPos = corpusRect;
            if (onlineCluster)
            {
                // Color takes components in the range 0 to 1, so these values are clamped when
                // shown and the result is plain white.
                background.color = new Color(240, 240, 240);
            }
            else
            {
                background.color = Color.white;
            }

            refreshBadgeNewCorpus();
        }

        /// <summary>
        /// Display Badge New for Online cluster not refreshed
        /// </summary>
        public void refreshBadgeNewCorpus()
        {
            // The badge is shown while this name appears in the list of new online clusters.
            int corpusNotUpdated = AssetManager.instance.getListNewOnlineCorpus().FindAll(x => x.name == clusterName).Count;

            if (corpusNotUpdated > 0)
            {
                infoNewCorpusOnline.SetActive(true);
            }
            else
            {
                infoNewCorpusOnline.SetActive(false);
            }
        }

        /// <summary>
        /// Internal click.
        /// </summary>
        public void Click()=> OnClick?.Invoke(this);
        
        /// <summary>
        /// Set the object status to selected.
        /// </summary>
        /// <param name="state">active or not</param>
        public void Select(bool state)
        {
            if (state)
            {
                Color hColor = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
                text.color = hColor;
                background.color = selectedBackgroundColor;
                isSelected = true;
            }
            else
            {
                Color normalColor = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
                text.color = normalColor;
                // Unselected online titles get alpha 0, a transparent background; local titles
                // return to white.
                background.color = onlineCluster ? new Color(255, 255, 255, 0) : Color.white ;
                isSelected = false;
            }
        }

        public string GetLocalizedName()
        {
            string localized = GameManager.Instance.GetTextForKey(Name);
            // An empty translation falls back to the raw cluster name.
            if (localized == "") return Name;
            return localized;
        }
    }
}
