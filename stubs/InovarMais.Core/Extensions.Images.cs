// Stands in for the maker's InovarMais.Core library (class InovarMais.Core.Extensions.Images):
// resizing an uploaded image.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace InovarMais.Core.Extensions
{
    public static class Images
    {
        /// <summary>
        /// The image in the stream (read again from its start) resized to width; height 0 keeps the
        /// proportions. A JPEG stays JPEG, anything else comes out as PNG.
        /// </summary>
        public static byte[] ResizeAs(this Stream stream, int width, int height = 0)
        {
            if (stream.CanSeek) stream.Position = 0;
            using (var source = Image.FromStream(stream))
            {
                int w = width > 0 ? width : source.Width;
                int h = height > 0 ? height : System.Math.Max(1, (int)System.Math.Round((double)source.Height * w / source.Width));
                bool jpeg = source.RawFormat.Equals(ImageFormat.Jpeg);
                using (var bitmap = new Bitmap(w, h))
                using (var output = new MemoryStream())
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        if (jpeg) g.Clear(Color.White);
                        g.DrawImage(source, 0, 0, w, h);
                    }
                    bitmap.Save(output, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                    return output.ToArray();
                }
            }
        }
    }
}
