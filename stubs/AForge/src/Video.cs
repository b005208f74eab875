// Plain stand-in for AForge.Video (AForge.NET is not served by NuGet): the video source contract
// and its new-frame event, as the camera code uses them.
using System;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; private set; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;

        bool IsRunning { get; }

        void Start();

        void SignalToStop();

        void WaitForStop();

        void Stop();
    }
}
