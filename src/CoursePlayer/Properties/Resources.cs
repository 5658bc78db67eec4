/*
 * Loads embedded image resources by file name under the "CoursePlayer.Resources." manifest prefix.
 * A new Bitmap is returned on every property access.
 */
using System.Drawing;

namespace CoursePlayer.Properties
{
    /// <summary>
    /// 程序内嵌的图片资源（Resources 目录下的图片文件）
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap _16_kaeru
        {
            get { return GetBitmap("16_kaeru.png"); }
        }

        private static Bitmap GetBitmap(string fileName)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("CoursePlayer.Resources." + fileName))
            using (var image = Image.FromStream(stream))
            {
                // GDI+ needs the source stream to stay open for the life of an Image created from
                // it, so the image is copied into a new Bitmap that outlives the disposed stream.
                return new Bitmap(image);
            }
        }
    }
}
