/*
 * Shows the new-online-corpus badge after each cluster update, but only when AssetManager reports
 * at least one new online corpus.
 */
using PELVOTIX.Navigation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AssetSideBar : MonoBehaviour
{
    [SerializeField]
    GameObject infoNewCorpusOnline;
    void Start()
    {
        // The handler is attached in Start, so updates raised before this object starts are not
        // shown.
        AssetManager.OnClustersUpdated += displayInfoNewCorpus;

    }
    // Update is called once per frame
    void Update()
    {

    }

    public void displayInfoNewCorpus()
    {
        if(AssetManager.instance.getListNewOnlineCorpus().Count > 0)
        {
            infoNewCorpusOnline.SetActive(true);
        }
        else
        {
            infoNewCorpusOnline.SetActive(false);
        }
    }

}
