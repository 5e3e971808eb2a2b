/*
 * Keeps one PedagoManager as Instance and holds the link file name and a dictionary for links. The
 * PedagoData wrapper holding a PedagoItem array fits JsonUtility, which needs a top-level object.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVOTIX.Serialization;

namespace PELVOTIX
{
    public class PedagoManager : MonoBehaviour
    {

        [System.Serializable]
        public class PedagoData
        {
            public PedagoItem[] links;
        }
        [System.Serializable]
        public class PedagoItem
        {
            public string key;
            public string value;
        }
        public static PedagoManager Instance { get; private set; }
        public string linkFileName = "fiches-pedago.json";
        Dictionary<string, string> linksDictionnary;
        private void Awake()
        {
            // A later instance destroys only its own component, and Instance stays on the first
            // one.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
        }
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void LoadPedagoLinks()
        {
        }

        public void LoadLinkFromKey(string key)
        {
        }


    }
}
