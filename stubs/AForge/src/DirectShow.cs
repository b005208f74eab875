// Plain stand-in for AForge.Video.DirectShow (AForge.NET is not served by NuGet). A device: there
// is no DirectShow here, so the video-input category lists one stand-in camera, and its capture
// device produces plain grey frames stamped with the time, a few per second, so the capture code
// runs end to end and saves real images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; private set; }

        public string MonikerString { get; private set; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public const string StandInMoniker = "stand-in:camera:0";

        public FilterInfoCollection(Guid category)
        {
            if (category == FilterCategory.VideoInputDevice)
                Add(new FilterInfo("Stand-in camera", StandInMoniker));
        }
    }

    public class VideoCaptureDevice : IVideoSource
    {
        private Timer timer;
        private readonly object sync = new object();

        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
        }

        public string Source { get; private set; }

        public event NewFrameEventHandler NewFrame;

        public bool IsRunning
        {
            get { lock (sync) return timer != null; }
        }

        public void Start()
        {
            lock (sync)
            {
                if (timer != null)
                    return;
                timer = new Timer(state => Produce(), null, 0, 200);
            }
        }

        private void Produce()
        {
            var handler = NewFrame;
            if (handler == null)
                return;
            using (var frame = new Bitmap(320, 240))
            {
                using (var g = Graphics.FromImage(frame))
                using (var font = new Font(FontFamily.GenericSansSerif, 12))
                {
                    g.Clear(Color.Gray);
                    g.DrawString(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), font, Brushes.White, 8, 8);
                }
                handler(this, new NewFrameEventArgs(frame));
            }
        }

        public void SignalToStop()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        public void WaitForStop()
        {
            SignalToStop();
        }

        public void Stop()
        {
            SignalToStop();
        }
    }
}
