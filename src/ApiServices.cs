/*
 * Sends the app's HTTP calls to the API and turns their results into app actions: the connectivity
 * check, project sharing, project download, the online corpus list and corpus archive download.
 * Each public method fills the shared fields method, actionUrl, form and callBack and then starts
 * ProcessRequest, which reads those fields, sends the request and hands the finished request to
 * the callback. Those fields must therefore be set before ProcessRequest starts. A network failure
 * in most callbacks reruns CheckInternetConnexion, which keeps internetIsAvailable current and
 * refreshes asset clusters when availability changes.
 */
using PELVOTIX;
using PELVOTIX.Utilities;
using PELVOTIX.Avatar;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using SFB;

public class ApiServices : MonoBehaviour
{
    /// <summary>
    /// Read from GameManager in Start and put in front of every actionUrl to build the full request
    /// URL.
    /// </summary>
    string baseUrl;
    /// <summary>
    /// Body of a successful share response; only code is read, and it is passed to the export
    /// modal.
    /// </summary>
    [System.Serializable]
    public class Project
    {
        public string token;

        public int id;
        public string code;
        public string title;
        public DateTime dateCreation;
        public DateTime datePublication;
        public string fileName;
        public string active;
        public DateTime lastUpdate;
    }
    /// <summary>
    /// JsonUtility cannot parse a top-level array, so the corpus list is read through this wrapper,
    /// whose field name corpus must match the JSON key.
    /// </summary>
    [System.Serializable]
    public class ListOnlineCorpus
    {
        public List<OnlineCorpus> corpus;
    }
    [System.Serializable]
    public class OnlineCorpus
    {
        public string title;
        public string titleEn;
        public int position;
        public int id;
        public string description;
        public string descriptionEn;
        public string previewPicture;
        public bool active;
        public string version;
        public string lastUpdate;
        public string zip;
        public DateTime datetimeVersion
        {
            // DateTime.Parse uses the current culture and throws on a null or unparseable version;
            // the setter writes text in that same culture.
            get { return DateTime.Parse(version); }
            set { version = value.ToString(); }
        }
        public DateTime datetimelastUpdate
        {
            get { return DateTime.Parse(lastUpdate); }
            set { lastUpdate = value.ToString(); }
        }

    }
    [System.Serializable]
    public class CorpusImage
    {

    }
    /// <summary>
    /// Description of the next request; ProcessRequest reads these four fields when it starts, so
    /// they must be set before it runs.
    /// </summary>
    Action<UnityWebRequest> callBack;
    WWWForm form;
    string method = "GET";
    string actionUrl = "";
    public static ApiServices Instance;
    /// <summary>
    /// Last connectivity result; the import modal reads it to decide whether the online option is
    /// available.
    /// </summary>
    public bool internetIsAvailable;

    void Awake()
    {
		// A second instance destroys only its own component and leaves the first one as Instance.
		if (Instance != null)
		{
			DestroyImmediate(this);
			return;
		}
        Instance = this;
    }
    void Start()
    {
        // LateStart waits until the end of the frame, so baseUrl and form are assigned below
        // before the first check sends anything.
        StartCoroutine(LateStart());
        baseUrl = GameManager.Instance.API_Url;
        form = new WWWForm();
    }

    IEnumerator LateStart()
    {
        yield return new WaitForEndOfFrame();
        // Passing false records the initial state without calling UpdateClusters.
        CheckInternetConnexion(false);
    }

    public void CheckInternetConnexion(bool updateCorpus = true)
    {
        // When the device reports no network at all, no request is sent.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            bool isInternetAlready = internetIsAvailable;
           
            internetIsAvailable = false;
            // Clusters are refreshed only on a change from available to unavailable, and only when
            // the caller asked for it.
            if (updateCorpus && isInternetAlready)
            {
                AssetManager.instance.UpdateClusters();
            }
            Debug.Log("No connection internet");
            return;
            

        }
        else
        {
            pingAPI(updateCorpus);
        }
    }


    private void pingAPI(bool updateCorpus)
    {
        // The corpus list endpoint also serves as the reachability probe; any network or HTTP
        // error counts as offline.
        actionUrl = "/api/corpus";
        method = "GET";

        callBack = (request) =>
        {
            if (request.isNetworkError || request.isHttpError)
            {
                bool isInternetAlready = internetIsAvailable;
                internetIsAvailable = false;
                if (updateCorpus && isInternetAlready)
                {
                    AssetManager.instance.UpdateClusters();
                }
                Debug.Log("No connection internet");
                return;
            }
            else
            {
                bool noInternetAndNowIsHere = !internetIsAvailable;
                internetIsAvailable = true;
                // For example, when the flag is false and the probe succeeds, the flag becomes
                // true and clusters refresh once; a later success refreshes nothing.
                if (updateCorpus && noInternetAndNowIsHere)
                {
                    AssetManager.instance.UpdateClusters();
                }

                Debug.Log("internet connection");
                return;
            }
        };
        StartCoroutine("ProcessRequest");
    }
    public void ShareComicProject(ComicData project, string projectPath)
    {
       
            WWWForm form = new WWWForm();


            // The whole project file is read into memory and uploaded as "<id>.pelvotix".
            form.AddBinaryData("pelvotixProject", File.ReadAllBytes(projectPath), project.id + ".pelvotix", ".pelvotix");

        this.form = form;
        method = "POST";
        actionUrl = "/api/share/project";
       
        callBack = (request) =>
        {
            LoadingManager.Instance.SetLoadingStatus(false);

            // Only network errors trigger a recheck; a response with any other status than 200
            // just hides the loading indicator without a message.
            if (request.isNetworkError)
            {
                CheckInternetConnexion();
                Debug.Log(request.error);
            }
            else if (request.responseCode == 200)
            {
               
                ModalManager.ExportProject(JsonUtility.FromJson<Project>(request.downloadHandler.text).code);
            }
        };
        // ProcessRequest starts from the loading callback, so it reads the shared fields then
        // rather than at this point.
        LoadingManager.Instance.SetLoadingStatus(true, () =>
        {
            StartCoroutine("ProcessRequest");

        });


    }
   





    /// <summary>
    /// Works the same way as ShareComicProject, but names the uploaded file after the avatar
    /// project's id.
    /// </summary>
    public void ShareAvatarProject(AvatarData project, string projectPath)
    {


        WWWForm form = new WWWForm();


        form.AddBinaryData("pelvotixProject", File.ReadAllBytes(projectPath), project.id+".pelvotix",".pelvotix");

        this.form = form;
        method = "POST";
        actionUrl = "/api/share/project";

        callBack = (request) =>
        {
            LoadingManager.Instance.SetLoadingStatus(false);

            if (request.isNetworkError)
            {
                CheckInternetConnexion();
                Debug.Log(request.error);
            }
            else if (request.responseCode == 200)
            {
                ModalManager.ExportProject(JsonUtility.FromJson<Project>(request.downloadHandler.text).code);
            }
        };
        LoadingManager.Instance.SetLoadingStatus(true, () =>
        {
            StartCoroutine("ProcessRequest");
        });


    }
    public void DownloadProject(string codeProject)
    {

        // The code is appended to the path without any encoding.
        actionUrl = "/api/project/download/" + codeProject;
        method = "GET";

        callBack = (request) =>
        {
            LoadingManager.Instance.SetLoadingStatus(false);
            if (request.isNetworkError)
            {
                CheckInternetConnexion();
                Debug.Log(request.error);
            }
            else if (request.responseCode == 200)
            {
                // The bytes are handed over inside the callback, before ProcessRequest disposes of
                // the request.
                ImportProject.importProjectFromAPI(request.downloadHandler.data);
                ModalManager.DissMissModal();
            }
            else
            {
                ModalManager.DissMissModal();
                ModalManager.ImportProject(GameManager.Instance.GetTextForKey("PR_import_error"));
            }
        };
        LoadingManager.Instance.SetLoadingStatus(true, () =>
        {
            StartCoroutine("ProcessRequest");
        });
    }




    /// <summary>
    /// The parameter callBack hides the field, so the field is assigned through this and wraps the
    /// caller's callback; the caller receives null on failure and the list otherwise.
    /// </summary>
    public void GetListOnlineCorpus(Action<List<OnlineCorpus>> callBack)
    {

        actionUrl = "/api/corpus";
        method = "GET";

        this.callBack = (request) =>
        {
            if (request.isNetworkError) 
            {
                CheckInternetConnexion();
                Debug.Log(request.error);
                callBack(null);
            }
            else if (request.isHttpError)
            {
                CheckInternetConnexion();
                Debug.Log(request.error);
                callBack(null);
            }
            else
            {
                ListOnlineCorpus listOnline = JsonUtility.FromJson<ApiServices.ListOnlineCorpus>(request.downloadHandler.text);
                
                // The ?. passes null instead of throwing when no object was parsed.
                callBack(listOnline?.corpus);
            }

        };

        StartCoroutine("ProcessRequest");

    }
    public void downloadCorpus(int idCorpus, Action<byte[]> callBack)
    {
        actionUrl = "/api/corpus/download/" + idCorpus;
        method = "GET";

        this.callBack = (request) =>
        {
            if (request.isNetworkError || request.isHttpError)
            {
                CheckInternetConnexion();
                Debug.Log(request.error);
                callBack(null);
            }
            else
            {

                // Passes the raw archive bytes on; null from the error branch above tells the
                // caller the download failed.
                callBack(request.downloadHandler.data);
            }
            
        };
        StartCoroutine("ProcessRequest");
    }
    IEnumerator ProcessRequest()
    {
        // A local copy is kept so that a later request that assigns a new callBack before this one
        // completes does not take over this response.
        Action<UnityWebRequest> requestCallBack = callBack;
        switch (method)
        {
            // A method other than GET or POST sends nothing and never calls the callback.
            case "GET":
                using (UnityWebRequest request = UnityWebRequest.Get(baseUrl + actionUrl))
                {
                    // StartCoroutine runs this method synchronously up to the first yield, so the
                    // URL is built from the field values at the moment the coroutine is started.
                    yield return request.SendWebRequest();

                    // The callback runs inside the using block, and the request is disposed right
                    // after it, so response data must be read synchronously.
                    requestCallBack(request);
                    // The reset runs after the callback; a request started from inside the
                    // callback has already read its URL, so clearing the field here does not
                    // affect it.
                    actionUrl = "";
                    form = new WWWForm();
                }
                break;
            case "POST":
                using (UnityWebRequest request = UnityWebRequest.Post(baseUrl + actionUrl, form))
                {
                    yield return request.SendWebRequest();
                    requestCallBack(request);

                    actionUrl = "";
                    form = new WWWForm();
                }
                break;
        }
    }
}
