/*
 * Uses SkiaSharp to cap an image's width or to read its width. Both public methods rewind the
 * stream and copy all of it into memory, so the stream must be seekable. ResizeToMaxWidth always
 * re-encodes a decodable image as JPEG at quality 85, even when no shrinking is needed. Input it
 * cannot decode comes back as the original bytes. GetWidth reads the width through a codec without
 * decoding the pixels and returns 0 when the format is not recognised.
 */
using System.IO;
using SkiaSharp;

namespace Dradetix.Helpers
{
    public static class ImageHelper
    {
        public static byte[] ResizeToMaxWidth(Stream input, int maxWidth)
        {
            input.Position = 0;

            byte[] imageBytes;
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                imageBytes = ms.ToArray();
            }

            using (SKData skData = SKData.CreateCopy(imageBytes))
            using (SKBitmap original = SKBitmap.Decode(skData))
            {
                if (original == null)
                    return imageBytes;

                // Height scales by the same ratio and is truncated by the int cast, for example
                // 2000×1500 with maxWidth 800 gives 800×600.
                int newWidth = original.Width <= maxWidth ? original.Width : maxWidth;
                int newHeight = newWidth == original.Width
                    ? original.Height
                    : (int)(original.Height * ((double)newWidth / original.Width));

                using (SKBitmap resized = original.Resize(new SKImageInfo(newWidth, newHeight), SKFilterQuality.High))
                using (SKImage image = SKImage.FromBitmap(resized))
                using (SKData encoded = image.Encode(SKEncodedImageFormat.Jpeg, 85))
                {
                    return SKDataToBytes(encoded);
                }
            }
        }

        public static int GetWidth(Stream input)
        {
            input.Position = 0;

            byte[] imageBytes;
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                imageBytes = ms.ToArray();
            }

            using (SKData skData = SKData.CreateCopy(imageBytes))
            using (SKCodec codec = SKCodec.Create(skData))
            {
                return codec?.Info.Width ?? 0;
            }
        }

        /// <summary>
        /// Copies the native encoded buffer into a managed array; the size is narrowed to int.
        /// </summary>
        private static byte[] SKDataToBytes(SKData data)
        {
            var size = (int)data.Size;
            var bytes = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(data.Data, bytes, 0, size);
            return bytes;
        }
    }
}
