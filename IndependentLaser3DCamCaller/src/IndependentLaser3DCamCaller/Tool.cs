/*
 * Converts a 16-bit grayscale bitmap to an 8-bit indexed one for display. A native routine
 * converts the pixels, and a gray palette is set afterward.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace IndependentLaser3DCamCaller
{
    public class Tool
    {
        [DllImport("Laser3DArithm.dll", EntryPoint = "Gray16ToGray8", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void Gray16ToGray8Dll(IntPtr puchGray16, IntPtr puchGray8, Int32 nStride16, Int32 nStride8, Int32 nWidth, Int32 nHeight);
        public static Bitmap Gray16ToGray8(Bitmap pcBmp)
        {
            // Any other pixel format returns null instead of being converted.
            if (pcBmp.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                return null;
            }
            Bitmap bmp = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
            BitmapData d16 = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData d8 = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            // Both strides are passed because the rows of each bitmap can carry different padding.
            Gray16ToGray8Dll(d16.Scan0, d8.Scan0, d16.Stride, d8.Stride, d8.Width, d8.Height);
            pcBmp.UnlockBits(d16);
            bmp.UnlockBits(d8);
            // Palette returns a copy, so it is edited and then assigned back. The ramp maps index
            // i to gray level i; for example, 128 maps to RGB(128,128,128).
            ColorPalette palette = bmp.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            bmp.Palette = palette;
            return bmp;
        }
    }
}
