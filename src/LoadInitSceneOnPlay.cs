/*
 * Makes play start from scene 0. When the active scene has another build index, Awake loads scene
 * 0 and removes this component; when scene 0 is already active, it only removes itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PELVOTIX
{
    public class LoadInitSceneOnPlay : MonoBehaviour
    {
        static LoadInitSceneOnPlay instance;
        public static LoadInitSceneOnPlay Instance
        {
            get { return instance; }
        }
        bool initSceneLoaded = false;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                // Destroy is deferred to the end of the frame, so the checks below still run on
                // this copy.
                Destroy(this);
            }

            // If we're already in the right scene, don't load anything!
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                initSceneLoaded = true;
                Destroy(this);
            }
            // If scene zero isn't loaded yet, load it.
            if (!initSceneLoaded)
            {
                initSceneLoaded = true;
                SceneManager.LoadScene(0);
                Destroy(this);
            }
        }
    }

}
