/*
 * Builds images for tests and reads a message box's text. Colour draws QR codes onto a white
 * 24-bit bitmap. Gray(Bitmap) turns any bitmap into an 8-bit indexed gray copy through an external
 * conversion routine. Gray(size, codes) chains the two and disposes the colour bitmap in between.
 * MessageText joins the values of every private string field of a form with "|".
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PictureFormatTransformCaller;
using ZXing;
using ZXing.QrCode;

namespace CameraLevel.Tests
{
    /// <summary>White images holding QR codes (text "X,Y") centred at given points.</summary>
    static class QrImages
    {
        /// <summary>
        /// Each code is a 120x120 QR with no quiet zone. It is drawn unscaled with its top-left
        /// corner at the centre minus half the bitmap the writer returned, so centre (100,100) puts
        /// the corner at (40,40). Any part that falls outside the image is clipped.
        /// </summary>
        public static Bitmap Colour(Size size, params (string text, Point centre)[] codes)
        {
            Bitmap bmp = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 120, Height = 120, Margin = 0 }
            };
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                foreach (var code in codes)
                    using (Bitmap qr = writer.Write(code.text))
                        g.DrawImageUnscaled(qr, code.centre.X - qr.Width / 2, code.centre.Y - qr.Height / 2);
            }
            return bmp;
        }

        public static Bitmap Gray(Size size, params (string text, Point centre)[] codes)
        {
            using (Bitmap colour = Colour(size, codes))
                return Gray(colour);
        }

        /// <summary>An 8-bit gray copy of any image.</summary>
        public static Bitmap Gray(Bitmap image)
        {
            Size size = image.Size;
            // The clone fixes the source at 3 bytes per pixel, so the conversion always reads the
            // same layout whatever format the input has.
            using (Bitmap colour = image.Clone(new Rectangle(Point.Empty, size), PixelFormat.Format24bppRgb))
            {
                Bitmap gray = new Bitmap(size.Width, size.Height, PixelFormat.Format8bppIndexed);
                ColorPalette palette = gray.Palette;
                // Palette index i is gray level i, so a pixel byte of 200 reads back as RGB
                // (200,200,200).
                for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
                gray.Palette = palette;
                Rectangle all = new Rectangle(Point.Empty, size);
                // Both bitmaps stay locked over the whole image while the conversion writes
                // straight from one buffer into the other.
                BitmapData dst = gray.LockBits(all, ImageLockMode.WriteOnly, gray.PixelFormat);
                BitmapData src = colour.LockBits(all, ImageLockMode.ReadOnly, colour.PixelFormat);
                PictureFormatTransform.Instance.DIB_To_Gray8(true, src.Scan0, dst.Scan0, size.Width, size.Height);
                // The bits are unlocked before returning. The caller owns the returned gray bitmap
                // and the clone is disposed.
                colour.UnlockBits(src);
                gray.UnlockBits(dst);
                return gray;
            }
        }

        /// <summary>The text a message box shows (Mono keeps it in a private string field).</summary>
        public static string MessageText(Form box) =>
            string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
    }
}
