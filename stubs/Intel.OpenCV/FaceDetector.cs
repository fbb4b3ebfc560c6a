// Stand-in for the Intel OpenCV face detector wrapper: a Haar cascade face detection through OpenCvSharp4
// (cascade from Debian's opencv-data, or the file named by the OPENCV_FACE_CASCADE environment variable).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using OpenCvSharp;

namespace Intel.OpenCV
{
    public class FaceDetector
    {
        private static readonly string[] CascadePaths =
        {
            Environment.GetEnvironmentVariable("OPENCV_FACE_CASCADE") ?? string.Empty,
            "/usr/share/opencv4/haarcascades/haarcascade_frontalface_default.xml",
            "/usr/share/opencv/haarcascades/haarcascade_frontalface_default.xml"
        };

        /// <summary>Returns the number of faces found; their rectangles are in pixels of the bitmap.</summary>
        public int Detect(Bitmap bitmap, out System.Drawing.Rectangle[] faces)
        {
            string cascadePath = CascadePaths.FirstOrDefault(File.Exists);
            if (cascadePath == null)
                throw new FileNotFoundException("No face cascade file was found.");
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                using (Mat image = Mat.FromImageData(stream.ToArray(), ImreadModes.Grayscale))
                using (var classifier = new CascadeClassifier(cascadePath))
                {
                    faces = classifier.DetectMultiScale(image)
                        .Select(r => new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height)).ToArray();
                }
            }
            return faces.Length;
        }
    }
}
