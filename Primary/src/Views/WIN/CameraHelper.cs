using AForge.Controls;
using AForge.Video.DirectShow;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Primary.Views.WIN
{
    /// <summary>
    /// The camera of VideoCaptureWindow: lists the video devices, runs the chosen one in the
    /// window's player and saves the current frame as a picture.
    /// </summary>
    public static class CameraHelper
    {
        private static FilterInfoCollection _cameraDevices;
        private static VideoCaptureDevice _device;

        /// <summary>Whether the running camera is shown in SourcePlayer.</summary>
        public static bool IsDisplay { get; set; }

        /// <summary>The player that runs the camera and holds its current frame.</summary>
        public static VideoSourcePlayer SourcePlayer { get; set; }

        public static FilterInfoCollection CameraDevices
        {
            get
            {
                if (_cameraDevices == null)
                    UpdateCameraDevices();
                return _cameraDevices;
            }
        }

        public static void UpdateCameraDevices()
        {
            _cameraDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
        }

        /// <summary>Opens the camera at the index of CameraDevices and starts it in SourcePlayer.</summary>
        public static void SetCameraDevice(int index)
        {
            CloseDevice();
            _device = new VideoCaptureDevice(CameraDevices[index].MonikerString);
            SourcePlayer.VideoSource = _device;
            SourcePlayer.Visible = IsDisplay;
            SourcePlayer.Start();
        }

        /// <summary>
        /// Saves the current frame as a JPEG in the folder (made if missing) under the file name,
        /// or under the time when the name is null, and returns the file's full path; null when no
        /// frame has come yet.
        /// </summary>
        public static string CaptureImage(string filePath, string fileName)
        {
            if (SourcePlayer == null)
                return null;
            using (Bitmap frame = SourcePlayer.GetCurrentVideoFrame())
            {
                if (frame == null)
                    return null;
                Directory.CreateDirectory(filePath);
                if (string.IsNullOrEmpty(fileName))
                    fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                string path = Path.GetFullPath(Path.Combine(filePath, fileName + ".jpg"));
                frame.Save(path, ImageFormat.Jpeg);
                return path;
            }
        }

        public static void CloseDevice()
        {
            if (SourcePlayer != null)
            {
                SourcePlayer.SignalToStop();
                SourcePlayer.WaitForStop();
            }
            _device = null;
        }
    }
}
