// Plain stand-in for AForge.Controls.VideoSourcePlayer (AForge.NET is not served by NuGet): a
// WinForms control that runs a video source, keeps and paints its latest frame, and hands out a
// copy of it.
using System.Drawing;
using System.Windows.Forms;
using AForge.Video;

namespace AForge.Controls
{
    public class VideoSourcePlayer : Control
    {
        private IVideoSource videoSource;
        private Bitmap currentFrame;
        private readonly object sync = new object();

        public VideoSourcePlayer()
        {
            DoubleBuffered = true;
        }

        public IVideoSource VideoSource
        {
            get { return videoSource; }
            set
            {
                if (videoSource != null)
                {
                    videoSource.NewFrame -= OnNewFrame;
                    videoSource.SignalToStop();
                }
                videoSource = value;
                if (videoSource != null)
                    videoSource.NewFrame += OnNewFrame;
            }
        }

        public bool IsRunning
        {
            get { return videoSource != null && videoSource.IsRunning; }
        }

        public void Start()
        {
            if (videoSource != null)
                videoSource.Start();
        }

        public void SignalToStop()
        {
            if (videoSource != null)
                videoSource.SignalToStop();
        }

        public void WaitForStop()
        {
            if (videoSource != null)
                videoSource.WaitForStop();
        }

        public void Stop()
        {
            if (videoSource != null)
                videoSource.Stop();
        }

        /// <summary>A copy of the latest frame, or null before the first one.</summary>
        public Bitmap GetCurrentVideoFrame()
        {
            lock (sync)
                return currentFrame == null ? null : (Bitmap)currentFrame.Clone();
        }

        private void OnNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            lock (sync)
            {
                if (currentFrame != null)
                    currentFrame.Dispose();
                currentFrame = (Bitmap)eventArgs.Frame.Clone();
            }
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)Invalidate);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (sync)
            {
                if (currentFrame != null)
                    e.Graphics.DrawImage(currentFrame, ClientRectangle);
                else
                    e.Graphics.Clear(Color.Black);
            }
            base.OnPaint(e);
        }
    }
}
