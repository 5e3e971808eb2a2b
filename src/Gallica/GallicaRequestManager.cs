/*
 * Queries a catalogue SRU endpoint and downloads the matching Gallica images. The Serializable
 * classes mirror the searchRetrieveResponse XML so XmlSerializer can fill them, and IIIFData
 * receives the size read from an IIIF info.json. One GallicaRequestManager instance hosts every
 * coroutine. SendRequest fetches and parses one page of records, FindGallicaThumbnail downloads a
 * thumbnail for each usable record, and GetIIIFTexture fetches a full image by ark. Results return
 * through callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace PELVOTIX.Gallica
{
    [Serializable]
    [XmlRoot("searchRetrieveResponse", Namespace = "http://www.loc.gov/zing/srw/")]
    public class SRUResult
    {
        /// <summary>
        /// Filled from the SRU namespace; records and diagnostics map their wrapper elements and
        /// stay null when those elements are absent.
        /// </summary>
        public int numberOfRecords;
        [XmlArray("records")]
        [XmlArrayItem("record", typeof(SRURecord))]
        public SRURecord[] records;
        [XmlArray("diagnostics")]
        [XmlArrayItem("diagnostic", typeof(SRUDiagnostic))]
        public SRUDiagnostic[] diagnostics;
    }

    [Serializable]
    [XmlRoot("record")]
    public class SRURecord
    {
        /// <summary>
        /// GetRecordArkId compares recordPacking with "xml" before reading any datafield.
        /// </summary>
        public string recordSchema;
        public string recordPacking;
        public string recordIdentifier;
        public RecordData recordData;
    }

    [Serializable]
    [XmlRoot("diagnostic")]
    public class SRUDiagnostic
    {
        public string uri;
        public string details;
        public string message;
    }

    [Serializable]
    [XmlRoot("recordData")]
    public class RecordData
    {
        /// <summary>
        /// The inner record is read from the marcxchange namespace, so the namespace must match the
        /// response for this field to be filled.
        /// </summary>
        [XmlElement(ElementName = "record", Type = typeof(Record), Namespace = "info:lc/xmlns/marcxchange-v2")]
        public Record record;
        [XmlArray("diagnostics")]
        [XmlArrayItem("diagnostic", typeof(Diagnostic))]
        public Diagnostic[] diagnostics;
    }

    [Serializable]
    [XmlRoot("record", Namespace = "info:lc/xmlns/marcxchange-v2")]
    public class Record
    {
        [XmlAttribute(AttributeName = "id")]
        public string id;
        [XmlElement(ElementName = "datafield", Type = typeof(Datafield))]
        public Datafield[] datafield;
    }

    [Serializable]
    [XmlRoot("datafield")]
    public class Datafield
    {
        /// <summary>
        /// The tag is declared int, so a non-numeric tag attribute makes deserialization throw,
        /// which ReceiveData reports as a parsing failure.
        /// </summary>
        [XmlAttribute(AttributeName = "tag")]
        public int tag;
        [XmlAttribute(AttributeName = "ind1")]
        public string ind1;
        [XmlAttribute(AttributeName = "ind2")]
        public string ind2;
        [XmlElement(ElementName = "subfield")]
        public Subfield[] subfield;
    }

    [Serializable]
    [XmlRoot("subfield")]
    public class Subfield
    {
        [XmlText]
        public string content;
        [XmlAttribute(AttributeName = "code")]
        public string code;
    }

    [Serializable]
    [XmlRoot("diagnostic", Namespace = "http://www.loc.gov/zing/srw/diagnostic/")]
    public class Diagnostic
    {
        [XmlAttribute(AttributeName = "uri")]
        public string uri;
        [XmlAttribute(AttributeName = "message")]
        public string message;
    }

    [Serializable]
    public class IIIFData
    {
        /// <summary>
        /// JsonUtility fills width and height from info.json; fields missing from the JSON stay 0.
        /// </summary>
        public int width;
        public int height;
        public string profile = "";
    }
    public class GallicaRequestManager : MonoBehaviour
    {
        public static GallicaRequestManager Instance { get; private set; }

        /// <summary>
        /// Records per page; it sets both maximumRecords and the startRecord offset in SendRequest.
        /// </summary>
        [SerializeField] private int requestSize = 10;
        public int RequestSize => requestSize;
        [SerializeField] private string catalogueUrl = "http://catalogue.bnf.fr/api/SRU";
        [SerializeField] private string iiifUrl = "https://gallica.bnf.fr/iiif/";
        
        
        private void Awake()
        {
            // The first instance becomes the shared Instance; later ones destroy only this
            // component, not their GameObject. Every static method goes through Instance, so one
            // must have woken before any is called.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
        }
        
        public static void SendRequest(string Request, Action<SRUResult, int> callback, int page = 1)
        {

            // The escaped search text is wrapped in URL-encoded double quotes (%22).
            string request = "%22" + WWW.EscapeURL(Request) + "%22";

            // startRecord is 1-based: with requestSize 10, page 1 starts at record 1 and page 3 at
            // record 21.
            int startRecord = Instance.requestSize * (page - 1) + 1;

            string url = Instance.catalogueUrl + "?version=1.2&operation=searchRetrieve&query=bib.anywhere%20all%20" + request + "%20and%20bib.doctype%20all%20%22i%22%20and%20bib.digitized%20all%20%22freeAccess%22&recordSchema=unimarcxchange&maximumRecords=" + Instance.requestSize.ToString() + "&startRecord=" + startRecord.ToString();

            Instance.StartCoroutine(ReceiveData(url, callback, page));
        }
        
        static IEnumerator ReceiveData(string url, Action<SRUResult, int> callback, int page)
        {
            WWW request = new WWW(url);

            yield return request;

            // A transport error is only logged; the empty-body check below decides whether to give
            // up.
            if (request.error != null)
            {
                Debug.Log("error: " + request.error);
            }

            var data = request.text;
            if (data == "")
            {
                Debug.LogError("no connection");
                // A null result with page -1 tells the caller that the request failed.
                callback(null, -1);
                yield break;
            }



            SRUResult res = null;
            try
            {
                // Any exception from deserialization, such as malformed XML, is caught and
                // reported through the same null, -1 callback.
                res = ParseXmlResult(data);
            }
            catch
            {
                Debug.LogError("Xml parsing failed");
                callback(null, -1);
                yield break;
            }

            callback(res, page);
        }

        static private SRUResult ParseXmlResult(string data)
        {
            var serializer = new XmlSerializer(typeof(SRUResult));

            StringReader reader = new StringReader(data);
            // DTD processing is ignored and no resolver is set, so the reader skips DTDs and
            // fetches no external resources.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XmlReader xmlReader = XmlReader.Create(reader, settings);

            SRUResult result = serializer.Deserialize(xmlReader) as SRUResult;

            xmlReader.Close();
            reader.Close();

            return result;
        }
        
        /// <summary>
        /// Pulls display data from one record's datafields and returns true only when a 856 field
        /// supplied an image URL. A record not packed as xml, or without record data, yields empty
        /// strings and false.
        /// </summary>
        private static bool GetRecordArkId(SRURecord record, out string imageUrl, out string author, out string title, out string ark)
        {
            imageUrl = "";
            author = "";
            title = "";
            
            ark = "";
            if (record.recordPacking == "xml")
            {
                if (record.recordData != null && record.recordData.record != null)
                {

                    foreach (Datafield dataField in record.recordData.record.datafield)
                    {
                        switch (dataField.tag)
                        {
                            case 856:

                                if (dataField.subfield.Length > 0)
                                {
                                    // The first subfield becomes the image URL, and the ark is its
                                    // last three '/'-separated segments: for "x/y/a/b/c" it is
                                    // "a/b/c". The URL must therefore have at least three
                                    // segments.
                                    imageUrl = dataField.subfield[0].content;
                                    string[] split = imageUrl.Split('/');
                                    ark = split[split.Length - 3] + "/" + split[split.Length - 2] + "/" + split[split.Length - 1];
                                }

                                break; 
                            case 700:
                                string lastName = "";
                                string firstName = "";
                                string date = "";
                                foreach (Subfield subfield in dataField.subfield)
                                {
                                    if (subfield.code == "a")
                                    {
                                        lastName = subfield.content;
                                    }
                                    else if (subfield.code == "b")
                                    {
                                        firstName = subfield.content;
                                    }
                                    else if (subfield.code == "f")
                                    {
                                        date = subfield.content;
                                    }
                                }

                                // Missing subfields stay empty, so with only a="A" and f="F" the
                                // author reads "A,  (F)". A later 700 field replaces an earlier
                                // one.
                                author = lastName + ", " + firstName + " (" + date + ")";
                                break; 
                            case 200:
                                // The last subfield with code a becomes the title; other codes are
                                // ignored.
                                foreach (Subfield subfield in dataField.subfield)
                                {
                                    switch (subfield.code)
                                    {
                                        case "a":
                                            title = subfield.content;
                                            break;
                                    }
                                }
                            break;
                        }
                    }
                }
            }
            return imageUrl != "";
        }
        
        public static void GetIIIFTexture(string ark, Action<Texture2D> callback)
        {
            Instance.StartCoroutine(GetTextureFromIIIF(ark, callback));
        }

        private static IEnumerator GetTextureFromIIIF(string ark, Action<Texture2D> callback)
        {
            int height = 0;
            int width = 0;
            // Only the first view (f1) of the ark is used, and its info.json supplies the image's
            // pixel size.
            string infoUrlSuffix = ark + "/f1/info.json";
            
            string iiifBaseUrl = Instance.iiifUrl;
           
            string infoUrl =  iiifBaseUrl + infoUrlSuffix;
            UnityEngine.Networking.UnityWebRequest infoRequest = UnityEngine.Networking.UnityWebRequest.Get(infoUrl);
            
            yield return infoRequest.SendWebRequest();

            // Network and HTTP errors stop here; only a successful body goes on to JSON parsing.
            if (infoRequest.isNetworkError || infoRequest.isHttpError)
            {
                Debug.LogError("image data request failed: " + infoRequest.error);
                callback(null);
                yield break;
            }
            
            IIIFData data = JsonUtility.FromJson<IIIFData>(infoRequest.downloadHandler.text);

            height = data.height;
            width = data.width;

            // The region 0,0,width,height covers the whole image at full size with no rotation;
            // for 2000 by 3000 pixels the path ends in /f1/0,0,2000,3000/full/0/native.jpg.
            string imageUrl = iiifBaseUrl + ark + "/f1/0,0," + width + "," + height + "/full/0/native.jpg";



            UnityEngine.Networking.UnityWebRequest imageRequest = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(imageUrl);

            yield return imageRequest.SendWebRequest();

            if (imageRequest.isNetworkError)
            {
                Debug.LogError("image request failed: " + imageRequest.error);
                callback(null);
                yield break;
            }

            callback(((UnityEngine.Networking.DownloadHandlerTexture)imageRequest.downloadHandler).texture);
           

            yield return null;
        }


        #region TRT
        /// <summary>
        /// Chooses the path suffix appended after /f1/ when GetTexturesFromRes downloads a record's
        /// image.
        /// </summary>
        public enum Resolution {HIGH, MED, LOW, THUMBNAIL}
        
        /// <summary>
        /// Downloads one image per usable record, strictly one after another, then calls back once
        /// with the page number. Each entry is an object array in the fixed order texture, file
        /// name, title, author, base URL ending in /f1, ark, so callers must read it by index. A
        /// record whose request fails or yields no texture is left out.
        /// </summary>
        IEnumerator GetTexturesFromRes(SRUResult result, Action<List<object[]>, int> callback, int page, Resolution resolution = Resolution.THUMBNAIL)
        {
            string urlSuffix = "";
            switch (resolution)
            {
                
                case Resolution.HIGH:
                    urlSuffix = "highres";
                    break;
                case Resolution.MED:
                    urlSuffix = "medres";
                    break;
                case Resolution.LOW:
                    urlSuffix = "lowres";
                    break;
                case Resolution.THUMBNAIL:
                    urlSuffix = "thumbnail";
                    break;
            }
            
            var textures = new List<object[]>();

            if (result.records != null)
            {
                foreach (SRURecord record in result.records)
                {
                    string urlTmp = "";
                    string author = "";
                    string title = "";
                    string ark = "";
                    bool recordVerification = false;
                    recordVerification = GetRecordArkId(record, out urlTmp, out author, out title, out ark);

                    // In a Unity coroutine, yielding the bool, like the yield null at the end of
                    // the loop, only waits one frame.
                    yield return recordVerification;
                    if (recordVerification)
                    {
                        // The URL is built with forward slashes on every platform.
                        string altPath = urlTmp + "/f1/" + urlSuffix;
                        UnityEngine.Networking.UnityWebRequest imageRequest = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(altPath);
                        string[] altSplit = urlTmp.Split('/');
                        // The texture name is the last segment of the record's image URL.
                        string textureName = altSplit[altSplit.Length - 1];

                        yield return imageRequest.SendWebRequest();

                        if (imageRequest.isNetworkError || imageRequest.isHttpError)
                        {
                            Debug.Log(imageRequest.error + " at " + altPath);
                        }
                        else
                        {
                            if(((UnityEngine.Networking.DownloadHandlerTexture)imageRequest.downloadHandler).texture != null)
                            {
                                Texture2D texture = ((UnityEngine.Networking.DownloadHandlerTexture)imageRequest.downloadHandler).texture;
                                textures.Add(new object[] { texture, textureName, title, author, urlTmp + "/f1", ark});
                                
                            }
                        }
                    }
                    yield return null;
                }
            }

            // The callback also runs with an empty list when the result holds no records.
            callback(textures, page);

        }
        
        /// <summary>
        /// The result must not be null, because the coroutine reads result.records before its first
        /// yield; the null result that SendRequest passes on failure must not be forwarded here.
        /// </summary>
        public static void FindGallicaThumbnail(SRUResult result, Action<List<object[]>, int> callback, int page)
        {
            Instance.StartCoroutine(Instance.GetTexturesFromRes(result, callback, page, Resolution.THUMBNAIL));
        }
        #endregion

        
    }

}
