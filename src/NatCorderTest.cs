/*
 * Records the main camera to MP4 at 1920x1080 while the Inspector flag record is on. When the flag
 * turns off, the recorder is finalised, its output path is stored in path, and a new recorder and
 * clock are prepared for the next take.
 */
using NatSuite.Recorders;
using NatSuite.Recorders.Clocks;
using NatSuite.Recorders.Inputs;
using UnityEngine;
using UnityEngine.Rendering;

public class NatCorderTest : MonoBehaviour
{
    MP4Recorder recorder;
    CameraInput cameraInput;
    FixedIntervalClock clock;
    public bool record;
    bool isRecording;
    public string path;
    void Start()
    {
        // The first recorder is created here; after FinishWriting it cannot be reused for another take.
        recorder = new MP4Recorder(1920, 1080, 60);
        // Frames are timestamped at fixed 1/60 s steps rather than by real time.
        clock = new FixedIntervalClock(60);
        
    }
    void Update()
    {
        if(record == true && isRecording == false)
        {
            Debug.Log("Start Recording");
            
            cameraInput = new CameraInput(recorder, clock, Camera.main);
            isRecording = true;
        }
        else if(record == false && isRecording == true)
        {
            Debug.Log("Stop Recording");
            isRecording = false;
            cameraInput.Dispose();
            // GetVideoPath calls FinishWriting on the current recorder before its first await, so
            // replacing recorder on the next line does not affect this take.
            GetVideoPath();
            recorder = new MP4Recorder(1920, 1080, 60);
            clock = new FixedIntervalClock(60);
        }
           
    }

    async void GetVideoPath()
    {
       
        Debug.Log("Start Awaiting");
        // path stays unchanged until writing completes, a few frames after recording stops.
        path = await recorder.FinishWriting();
        Debug.Log("Stop Awaiting");
        Debug.Log(path);
    }
}
