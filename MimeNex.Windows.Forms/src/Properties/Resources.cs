using System.Drawing;
using System.IO;

namespace MimeNex.Windows.Properties
{
    /// <summary>
    /// The images embedded in the library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Gets the company logo shown in the about dialog. Each call gives a new image.
        /// </summary>
        internal static Bitmap CompanyLogo
        {
            get { return GetBitmap("CompanyLogo.png"); }
        }

        private static Bitmap GetBitmap(string name)
        {
            // GDI+ needs the stream of an image for as long as the image lives, so the image is
            // copied and the stream closed.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources).Namespace + "." + name))
            using (Image image = Image.FromStream(stream))
                return new Bitmap(image);
        }
    }
}
