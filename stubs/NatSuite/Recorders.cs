// Stand-in for NatSuite's NatCorder recorders, written from what src/NatCorderTest.cs calls: frames go to ffmpeg.
using System;
using System.IO;
using System.Threading.Tasks;
using FFmpegOut;
using UnityEngine;

namespace NatSuite.Recorders
{
    public class MP4Recorder
    {
        internal readonly int width, height;
        readonly float frameRate;
        readonly string path = Path.Combine(Path.GetTempPath(), "recording_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".mp4");
        FFmpegPipe pipe;

        public MP4Recorder(int width, int height, float frameRate)
        {
            this.width = width;
            this.height = height;
            this.frameRate = frameRate;
        }

        internal void CommitFrame(byte[] rgba)
        {
            pipe ??= new FFmpegPipe(path, width, height, frameRate);
            pipe.Push(rgba);
        }

        public Task<string> FinishWriting()
        {
            pipe?.Close();
            pipe = null;
            return Task.FromResult(path);
        }
    }
}

namespace NatSuite.Recorders.Clocks
{
    public class FixedIntervalClock
    {
        /// <summary>
        /// The frame rate is ignored: the stub stamps no frames, and CameraInput commits one on
        /// every LateUpdate, whereas NatCorder's clock times frames at fixed intervals.
        /// </summary>
        public FixedIntervalClock(float framerate)
        {
        }
    }
}

namespace NatSuite.Recorders.Inputs
{
    using NatSuite.Recorders.Clocks;

    public class CameraInput : IDisposable
    {
        readonly FramePump pump;

        public CameraInput(MP4Recorder recorder, FixedIntervalClock clock, Camera camera)
        {
            var grabber = new FrameGrabber(camera, recorder.width, recorder.height);
            pump = FramePump.Create(() => recorder.CommitFrame(grabber.Grab()));
        }

        public void Dispose()
        {
            if (pump != null)
                UnityEngine.Object.Destroy(pump.gameObject);
        }
    }
}
