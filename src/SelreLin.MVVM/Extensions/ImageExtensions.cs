/*
 * Converts between encoded image bytes, GDI+ images, WPF bitmap sources and Base64 PNG text.
 * Failures are logged at verbose level and turned into null, except that ToBase64 always produces
 * output by falling back to a one-pixel white image. GetBitmapSource releases the native bitmap
 * handle it creates through the gdi32 import.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows;
using Serilog;
using System.Runtime.InteropServices;

namespace SelreLin.MVVM.Extensions
{
    public static class ImageExtensions
    {
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        public static Image? ToImage(this byte[] imageBytes)
        {
            try
            {
                if (imageBytes == null)
                    return null;

                // The stream is left open because the returned Image reads from it.
                var ms = new MemoryStream(imageBytes);
                return Image.FromStream(ms);
            }
            catch (Exception ex)
            {
                Log.Verbose(ex, "Could not create image from bytes");
                return null;
            }
        }

        public static Image ReduceSize(this Image image, int maxHeight)
        {
            // The height is capped but never raised, so smaller images keep their size.
            var height = Math.Min(image.Height, maxHeight);
            // Integer math keeps the aspect ratio: 400x300 with a maximum of 100 becomes 133x100.
            var width = image.Width * height / image.Height;
            return new Bitmap(image, new System.Drawing.Size(width, height));
        }

        public static byte[]? ToBytes(this Image image)
        {
            try
            {
                if (image == null)
                    return null;

                using var ms = new MemoryStream();
                // The image is always encoded as PNG, whatever its source format was.
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
            catch
            {
                return null;
            }
        }

        public static BitmapSource? GetBitmapSource(this byte[]? imageBytes, Image? image)
        {
            try
            {
                // Returns null when either argument is null, although only the image is converted.
                if (imageBytes == null || image == null)
                    return null;

                // A non-Bitmap image is copied into a new Bitmap so that GetHbitmap can be called.
                Bitmap bmp = image as Bitmap ?? new Bitmap(image);

                // Transparent becomes the background colour used for the handle's pixels.
                IntPtr hBitmap = bmp.GetHbitmap(System.Drawing.Color.Transparent);
                try
                {
                    BitmapSource bmpSrc = Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        new Int32Rect(0, 0, bmp.Width, bmp.Height),
                        null);

                    return bmpSrc;
                }
                finally
                {
                    // Runs whether or not creation succeeds, freeing the native handle so it does
                    // not stay allocated.
                    DeleteObject(hBitmap);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose(ex, "Create bitmap source");
            }
            return null;
        }

        public static string ToBase64(this byte[]? imageBytes)
        {
            Image? img = null;

            try
            {
                // Null or empty bytes skip decoding. Decoding failures are only logged, which
                // leaves img null for the fallback below.
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    try
                    {
                        var ms = new MemoryStream(imageBytes);
                        img = Image.FromStream(ms);
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(ex, "Could not create image from bytes");
                    }
                }

                // Unreadable or missing data still produces valid Base64, namely a 1x1 white PNG.
                img ??= CreateSolidImage(Brushes.White);

                using var ms2 = new MemoryStream();
                img.Save(ms2, ImageFormat.Png);
                return Convert.ToBase64String(ms2.ToArray());
            }
            finally
            {
                // Both the decoded image and the fallback image are disposed once encoding
                // finishes or throws.
                if (img != null)
                {
                    try
                    {
                        img.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(ex, "Could not dispose image");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 1x1 bitmap filled with the given brush. The caller owns the result and must
        /// dispose it.
        /// </summary>
        private static System.Drawing.Image CreateSolidImage(System.Drawing.Brush brush)
        {
            Bitmap image = new(1, 1);
            using var g = System.Drawing.Graphics.FromImage(image);
            System.Drawing.Rectangle rect = new(0, 0, 1, 1);
            g.FillRectangle(brush, rect);
            return image;
        }
    }
}
