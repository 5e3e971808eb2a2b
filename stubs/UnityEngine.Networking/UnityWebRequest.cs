// Stand-in for Unity's UnityEngine.Networking web requests and WWW, written from what src/ calls:
// real HTTP through HttpClient (started by SendWebRequest in a Task), local paths and file:// read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly string url;
        readonly string method;
        readonly WWWForm form;
        Task task;

        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => task != null && task.IsCompleted;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        UnityWebRequest(string url, string method, WWWForm form, DownloadHandler handler)
        {
            this.url = url;
            this.method = method;
            this.form = form;
            downloadHandler = handler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", null, new DownloadHandlerBuffer());
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST", formData, new DownloadHandlerBuffer());
        }

        internal static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET", null, new DownloadHandlerTexture());
        }

        // Requests take real time: while one is in flight, Player.Step keeps each frame to its real length.
        internal static int InFlight;

        /// <summary>
        /// A second call starts the request again on a new task and counts it in InFlight again,
        /// whereas Unity throws an InvalidOperationException for a request that was already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            System.Threading.Interlocked.Increment(ref InFlight);
            task = Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run()
        {
            try
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.IsFile)
                {
                    string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                    if (!File.Exists(path))
                        throw new FileNotFoundException("Cannot open " + url);
                    downloadHandler.data = await File.ReadAllBytesAsync(path);
                    responseCode = 200;
                    return;
                }
                using var message = new HttpRequestMessage(new HttpMethod(method), uri);
                if (form != null)
                    message.Content = form.ToContent();
                using HttpResponseMessage response = await client.SendAsync(message);
                responseCode = (long)response.StatusCode;
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                if (responseCode >= 400)
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref InFlight);
            }
        }

        /// <summary>
        /// Empty, so nothing is released, unlike Unity's Dispose, which frees the request's native
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public override bool isDone => request.isDone;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return UnityWebRequest.GetTexture(uri);
        }
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;

        // Decoded on first use, on the main thread; null when the body is not an image.
        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null && data.Length > 0)
                {
                    var tex = new Texture2D(2, 2);
                    if (tex.LoadImage(data))
                        decoded = tex;
                }
                return decoded;
            }
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly string boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");
        readonly List<(string field, byte[] data, string fileName, string mime)> parts = new List<(string, byte[], string, string)>();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            parts.Add((fieldName, contents, fileName, mimeType));
        }

        // multipart/form-data body, written by hand so that any mime string passes as given.
        internal HttpContent ToContent()
        {
            var body = new MemoryStream();
            void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
            foreach (var part in parts)
            {
                Write("--" + boundary + "\r\n");
                Write("Content-Disposition: form-data; name=\"" + part.field + "\"; filename=\"" + part.fileName + "\"\r\n");
                Write("Content-Type: " + (part.mime ?? "application/octet-stream") + "\r\n\r\n");
                body.Write(part.data, 0, part.data.Length);
                Write("\r\n");
            }
            Write("--" + boundary + "--\r\n");
            var content = new ByteArrayContent(body.ToArray());
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            return content;
        }
    }

    // A WWW is yielded by coroutines: it waits until its request is done.
    public class WWW : CustomYieldInstruction
    {
        readonly Networking.UnityWebRequest request;

        public WWW(string url)
        {
            request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public override bool keepWaiting => !request.isDone;
        public string error => request.isDone ? request.error : null;
        public string text => request.isDone ? request.downloadHandler.text : "";

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }
}
