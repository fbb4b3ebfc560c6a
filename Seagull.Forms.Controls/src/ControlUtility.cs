/*
 * Provides static helpers for WinForms controls. BeginDraw and EndDraw pause and resume a
 * control's repainting through the Win32 WM_SETREDRAW message. The face helpers build on each
 * other: the rectangle overload runs the detector and keeps the tallest face, AdjustFaceRectangle
 * grows that box by percentage margins, and the image overload crops the bitmap to the grown box.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using Intel.OpenCV;
using Leadtools;
using Leadtools.Drawing;
using Leadtools.ImageProcessing;

namespace Seagull.Forms.Controls
{
    public class ControlUtility
    {
        #region WinAPI

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// With this message, wParam 0 stops the window from repainting and wParam 1 lets it
        /// repaint again.
        /// </summary>
        const int WM_SETREDRAW = 0xB;

        #endregion

        #region Public Methods

        public static void BeginDraw(Control control)
        {
            // Reading Handle creates the window handle if it does not exist yet, so the message
            // has a target.
            if (control != null && control.Handle != IntPtr.Zero)
            {
                SendMessage(control.Handle, WM_SETREDRAW, 0, 0);
            }
        }

        public static void EndDraw(Control control)
        {
            if (control != null && control.Handle != IntPtr.Zero)
            {
                SendMessage(control.Handle, WM_SETREDRAW, 1, 0);
            }

            // Re-enabling redraw does not repaint by itself, so Refresh repaints the control at
            // once with everything changed while drawing was off.
            control.Refresh();
        }

        public static bool DetectFace(System.Drawing.Bitmap bitmap, int leftMargin, int rightMargin, int topMargin, int bottomMargin, out Rectangle faceRectangle, out Image faceImage)
        {
            // Defaults to the input bitmap, so a caller gets the uncropped image back when no face
            // is found.
            faceImage = bitmap;
            if (DetectFace(bitmap, leftMargin, rightMargin, topMargin, bottomMargin, out faceRectangle))
            {
                // The crop goes through LEADTOOLS: the bitmap is converted to a RasterImage,
                // cropped in place, and converted back to a new Image.
                RasterImage raster = new RasterImage(RasterImageConverter.ConvertFromImage(bitmap, ConvertFromImageOptions.None));
                CropCommand cropCommand = new CropCommand(new LeadRect(faceRectangle.Left, faceRectangle.Top, faceRectangle.Width, faceRectangle.Height));
                cropCommand.Run(raster);
                faceImage = RasterImageConverter.ConvertToImage(raster, ConvertToImageOptions.None);
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool DetectFace(System.Drawing.Bitmap bitmap, int leftMargin, int rightMargin, int topMargin, int bottomMargin, out Rectangle rectangle)
        {
            FaceDetector  faceDetector = new FaceDetector();

            Rectangle[] rectangleArray;

            if (bitmap != null && faceDetector.Detect(bitmap, out rectangleArray) > 0)
            {
                int index = 0;
                // A single detection needs no search, so index 0 stands.
                if (rectangleArray.Length > 1)
                {
                    for (int i = 1; i < rectangleArray.Length; i++)
                    {
                        // The comparison is strict, so among equally tall faces the earliest one
                        // stays chosen.
                        if (rectangleArray[index].Height < rectangleArray[i].Height)
                            index = i;
                    }
                }

                rectangle = AdjustFaceRectangle(rectangleArray[index], leftMargin, rightMargin, topMargin, bottomMargin);
                return true;
            }
            else
            {
                // Both a null bitmap and a detection count of zero end here with an empty
                // rectangle.
                rectangle = new Rectangle();
                return false;
            }
        }

        /// <summary>
        /// Margins are percentages of the face width, with integer division. For example, a face at
        /// (50,40) of size 100x120 with margins 10, 10, 20 and 30 gives X=40, Width=120, Y=20 and
        /// Height=170.
        /// </summary>
        public static Rectangle AdjustFaceRectangle(Rectangle faceRectangle, int leftMargin, int rightMargin, int topMargin, int bottomMargin)
        {
            int leftMarginPixels = faceRectangle.Width * leftMargin / 100;
            int rightMarginPixels = faceRectangle.Width * rightMargin / 100;

            // The top and bottom margins are also scaled by Width, not Height, so a change to the
            // face's height does not change them.
            int topMarginPixels = faceRectangle.Width * topMargin / 100;
            int bottomMarginPixels = faceRectangle.Width * bottomMargin / 100;

            // Rectangle is a value type, so these edits change only the local copy that is
            // returned.
            faceRectangle.X -= leftMarginPixels;
            faceRectangle.Width += (leftMarginPixels + rightMarginPixels);

            faceRectangle.Y -= topMarginPixels;
            faceRectangle.Height += (topMarginPixels + bottomMarginPixels);

            return faceRectangle;
        }
        #endregion
    }
}
