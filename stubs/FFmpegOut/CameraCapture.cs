// Stand-in for the FFmpegOut package (CameraCapture, FrameRateController), written from what src/ calls:
// the camera's frames are piped to Debian's ffmpeg, which writes an H.264 MP4.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace FFmpegOut
{
    public sealed class CameraCapture : MonoBehaviour
    {
        FrameGrabber grabber;
        FFmpegPipe pipe;
        float startTime, frameRate;
        int frameCount;

        // The output file; callers may wrap it in quotes.
        public string Path { get; set; }

        void LateUpdate()
        {
            if (grabber == null)
            {
                Camera camera = GetComponent<Camera>();
                RenderTexture target = camera != null ? camera.targetTexture : null;
                grabber = new FrameGrabber(camera, target != null ? target.width : Screen.width, target != null ? target.height : Screen.height);
            }
            if (pipe == null)
            {
                FrameRateController rate = GetComponent<FrameRateController>();
                frameRate = rate != null ? rate.frameRate : 30;
                pipe = new FFmpegPipe(Path.Trim('"'), grabber.width, grabber.height, frameRate);
                startTime = Time.time;
                frameCount = 0;
            }
            // Frames follow game time at the video's frame rate: dropped when the game runs faster, repeated when slower.
            byte[] frame = null;
            for (; frameCount <= (Time.time - startTime) * frameRate; frameCount++)
                pipe.Push(frame ??= grabber.Grab());
        }

        void OnDisable()
        {
            pipe?.Close();
            pipe = null;
            grabber = null;
        }
    }

    /// <summary>
    /// This stub's controller only holds the rate that CameraCapture reads for the video. Unlike
    /// FFmpegOut's controller, which adjusts the game's frame timing, it changes no engine setting.
    /// </summary>
    public sealed class FrameRateController : MonoBehaviour
    {
        public float frameRate = 30;
    }

    // Renders a camera into its own render texture and reads back the RGBA bytes (row 0 at the bottom).
    internal sealed class FrameGrabber
    {
        readonly Camera camera;
        readonly RenderTexture target;
        readonly Texture2D readback;
        internal readonly int width, height;

        internal FrameGrabber(Camera camera, int width, int height)
        {
            this.camera = camera;
            this.width = Math.Max(2, width);
            this.height = Math.Max(2, height);
            target = new RenderTexture(this.width, this.height, 24);
            readback = new Texture2D(this.width, this.height, TextureFormat.RGBA32, false);
        }

        internal byte[] Grab()
        {
            if (camera != null)
            {
                RenderTexture previousTarget = camera.targetTexture, previousActive = RenderTexture.active;
                camera.targetTexture = target;
                camera.Render();
                RenderTexture.active = target;
                readback.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                RenderTexture.active = previousActive;
                camera.targetTexture = previousTarget;
            }
            Color32[] pixels = readback.GetPixels32();
            var bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                bytes[i * 4] = pixels[i].r;
                bytes[i * 4 + 1] = pixels[i].g;
                bytes[i * 4 + 2] = pixels[i].b;
                bytes[i * 4 + 3] = pixels[i].a;
            }
            return bytes;
        }
    }

    // One ffmpeg process: raw RGBA frames on its standard input, an H.264 yuv420p MP4 out.
    internal sealed class FFmpegPipe
    {
        readonly Process process;
        readonly string path;

        internal FFmpegPipe(string path, int width, int height, float frameRate)
        {
            this.path = path;
            // The stub runs whatever "ffmpeg" the system path finds, while the FFmpegOut package
            // starts the ffmpeg binary it ships under StreamingAssets.
            var info = new ProcessStartInfo("ffmpeg") { RedirectStandardInput = true, UseShellExecute = false };
            foreach (string arg in new[] { "-y", "-loglevel", "error", "-f", "rawvideo", "-pix_fmt", "rgba",
                "-s", width + "x" + height, "-r", frameRate.ToString(System.Globalization.CultureInfo.InvariantCulture), "-i", "-",
                "-vf", "vflip,pad=ceil(iw/2)*2:ceil(ih/2)*2", "-c:v", "libx264", "-pix_fmt", "yuv420p", path })
                info.ArgumentList.Add(arg);
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
                process = Process.Start(info);
            }
            catch (Exception e)
            {
                Debug.LogError("ffmpeg could not start: " + e.Message);
            }
        }

        internal void Push(byte[] rgba)
        {
            if (process != null && !process.HasExited)
                process.StandardInput.BaseStream.Write(rgba, 0, rgba.Length);
        }

        internal void Close()
        {
            if (process == null)
                return;
            process.StandardInput.Close();
            process.WaitForExit();
            Debug.Log(process.ExitCode == 0 ? "video written: " + path : "ffmpeg failed (" + process.ExitCode + "): " + path);
            process.Dispose();
        }
    }

    // Calls back once a frame, after Update, for recorders that are not components themselves.
    internal sealed class FramePump : MonoBehaviour
    {
        internal Action onFrame;

        void LateUpdate()
        {
            onFrame?.Invoke();
        }

        internal static FramePump Create(Action onFrame)
        {
            var go = new GameObject("FramePump");
            Object.DontDestroyOnLoad(go);
            FramePump pump = go.AddComponent<FramePump>();
            pump.onFrame = onFrame;
            return pump;
        }
    }
}
