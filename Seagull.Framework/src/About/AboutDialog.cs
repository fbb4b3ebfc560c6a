using System;
using System.Drawing.Imaging;

namespace Seagull.Framework.About
{
    public static class AboutDialog
    {
        /// <summary>Writes the product logo of the About box to the file as PNG; false when it cannot be written.</summary>
        public static bool ExtractLogoImage(string path)
        {
            try
            {
                Properties.Resources.About.Save(path, ImageFormat.Png);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
