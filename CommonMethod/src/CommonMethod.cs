/*
 * Static helpers append timestamped lines to a per-day log file, build clock-based strings, read
 * and write UTF-8 text, and convert, copy and unpack GDI+ bitmaps through LockBits and raw
 * pointers. Masks and images are handled as flat arrays in row-major order, where pixel (w, h)
 * sits at h * width + w. GetGrayData produces arrays in that layout, and the PictureProcess
 * routines index them the same way, so they can be applied to its output. DIB2Gray gives its 8bpp
 * bitmap a gray ramp palette; SaveBmp8 writes one into the palette before saving. A
 * rectangle round-trips through an underscore-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
namespace CommonMethod
{   
    /// <summary>
    /// Writes log lines serialized through one static lock, so calls from several threads do not
    /// interleave inside the file.
    /// </summary>
    public class MyLogger
    {
        /// <summary>
        /// Built from the startup folder when the class is first used; it always ends with a
        /// backslash, so file names can be appended directly.
        /// </summary>
        public static string LOG_BASE_PATH = Application.StartupPath + @"\Log\"; // the path for all the log files
        /// <summary>
        /// Boxed object shared by every call as the lock target; its value plays no part.
        /// </summary>
        public static Object locknum = 0;
        public static void Log(string str)   // log msg
        {
            lock(locknum)
            {
                //------------------------------------------------
                // log path
                if (!Directory.Exists(LOG_BASE_PATH)) { Directory.CreateDirectory(LOG_BASE_PATH); }
                // One file per calendar day, named year.month.day with no zero padding, so the
                // third month appears as ".3." rather than ".03.".
                String tempStr;
                tempStr = DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day.ToString();
                String filePath;
                filePath = LOG_BASE_PATH + tempStr + @".txt";
                //------------------------------------------------
                // content
                String content;
                // Line prefix down to milliseconds, again unpadded, followed by a colon and the
                // message.
                content = DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day.ToString() + "."
                    + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + "." + DateTime.Now.Millisecond.ToString();
                //------------------------------------------------
                // write
                FileStream fs = new FileStream(filePath, FileMode.Append);
                // FileMode.Append creates the file on the first write of the day. Encoding.Default
                // is the system ANSI code page on .NET Framework.
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.WriteLine(content + ":  " + str);
                sw.Close();
                fs.Close();
            }
        }
    }
    /// <summary>
    /// Pixel routines over flat int or byte masks that are width * height long and row-major; none
    /// check that the array is that long.
    /// </summary>
    public class PictureProcess
    {
        // get border
        public static List<int> getBorder(int[] fixedArea, int nWidth, int nHeight, int areaValue)
        {
            // Holds flattened (w, h) pairs in column-major order, because w is the outer loop. For
            // a 3x3 mask where only the centre holds areaValue, the centre's four neighbours all
            // differ, so the result is [1, 1]. A mask that holds areaValue everywhere gives an
            // empty list.
            List<int> ret = new List<int>();
            // up down left right
            int[,] direction = new int[,] { { 0, 1 }, { -1, 0 }, { 1, 0 }, { 0, -1 } };
            for (int w = 0; w < nWidth; w++)
            {
                for (int h = 0; h < nHeight; h++)
                {
                    // background
                    if (fixedArea[h * nWidth + w] != areaValue)
                    {
                        continue;
                    }
                    else
                    {
                        bool flag = false;
                        for (int i = 0; i < 4; i++)
                        {
                            int w2 = w + direction[i, 0];
                            int h2 = h + direction[i, 1];
                            // A neighbour outside the image is skipped, not counted as different,
                            // so a region pixel on the image edge is a border only if one of its
                            // in-image neighbours differs.
                            if (w2 >= 0 && w2 < nWidth && h2 >= 0 && h2 < nHeight)
                            {
                                if (fixedArea[h2 * nWidth + w2] != areaValue)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        }
                        if (flag)
                        {
                            ret.Add(w);
                            ret.Add(h);
                        }
                    }
                }
            }
            return ret;
        }
        //stack, flagArea, nWidth, nHeight, nX, nY, findVal, replaceVal
        public static void flagArea(int[] pnStack, int[] pnFlag, int nWidth, int nHeight, int nX, int nY, int findVal, int replaceVal)
        {
            if (nWidth <= 0 || nHeight <= 0)
            {
                return;
            }

            // The seed is not bounds-checked, and it is marked with replaceVal whether or not it
            // holds findVal.
            int nIndex = nWidth * nY + nX;
            int nStackPt = 0;

            pnStack[nStackPt++] = nX;
            pnStack[nStackPt++] = nY;

            int val = pnFlag[nIndex];
            pnFlag[nIndex] = replaceVal;

            int x, y;

            //条件
            int[,] direction = new int[,] { { 0, 1 }, { -1, 0 }, { 1, 0 }, { 0, -1 } };

            // Pairs are popped y first, then x, the reverse of the order they were pushed. The
            // fill is depth-first.
            while (nStackPt >= 2)
            {
                y = pnStack[--nStackPt];
                x = pnStack[--nStackPt];

                int x2 = 0;
                int y2 = 0;
                //上下左右
                for (int i = 0; i < 4; i++)
                {
                    x2 = x + direction[i, 0];
                    y2 = y + direction[i, 1];
                    if (x2 >= 0 && x2 < nWidth
                        && y2 >= 0 && y2 < nHeight)
                    {
                        nIndex = nWidth * y2 + x2;
                        // A pixel is marked as it is pushed, so it cannot match again and be
                        // pushed twice, as long as replaceVal differs from findVal. pnStack then
                        // needs at most two ints per findVal pixel, plus two for the seed.
                        if (pnFlag[nIndex] == findVal)
                        {
                            pnStack[nStackPt++] = x2;
                            pnStack[nStackPt++] = y2;
                            pnFlag[nIndex] = replaceVal;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grows the positive pixels by one 4-connected step per pass, for `times` passes. Zero
        /// pixels touching a positive neighbour become 1, and negative pixels never change. For a
        /// 5x1 row 0 0 1 0 0 and times 2, the first pass gives 0 1 1 1 0 and the second gives 1 1 1
        /// 1 1.
        /// </summary>
        public static void toExpand(int[] picData, int times, int width, int height)
        {
            List<int> tmpData = new List<int>();
            for (int t = 0; t < times; t++)
            {
                // The indices found in a pass are only written after the whole scan. This keeps a
                // pixel set to 1 in this pass from spreading further in the same pass, which would
                // otherwise make growth depend on scan direction.
                tmpData.Clear();
                for (int h = 0; h < height; h++)
                {
                    int tmp = width * h;
                    for (int w = 0; w < width; w++)
                    {
                        int i = tmp + w;
                        if (picData[i] == 0)
                        {
                            //up down left right
                            int _w = 0;
                            int _h = 0;
                            for (int num = 0; num < 4; num++)
                            {
                                switch (num)
                                {
                                    case 0:
                                        //left
                                        _w = (short)(w - 1);
                                        _h = h;
                                        break;
                                    case 1:
                                        //up
                                        _w = w;
                                        _h = (short)(h + 1);
                                        break;
                                    case 2:
                                        //right
                                        _w = (short)(w + 1);
                                        _h = h;
                                        break;
                                    case 3:
                                        //down
                                        _w = w;
                                        _h = (short)(h - 1);
                                        break;
                                    default:
                                        break;
                                }
                                // Neighbours outside the image are ignored, so the edge of the
                                // image never causes growth.
                                if (_w >= 0 && _w < width
                                    && _h >= 0 && _h < height)
                                {
                                    int _i = width * _h + _w;
                                    if (picData[_i] > 0)
                                    {
                                        tmpData.Add(i);
                                        // One positive neighbour is enough, so the search stops
                                        // there and the index is added once.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                for (int n = 0; n < tmpData.Count; n++)
                {
                    picData[tmpData[n]] = 1;
                }
            }
        }

        /// <summary>
        /// Same pass structure as toExpand: each pass finds positive pixels that have a zero
        /// 4-neighbour, records them, then writes 0 at the recorded indices after the scan.
        /// </summary>
        public static void toMono(int[] picData, int width, int height, int times)
        {
            List<int> tmpData = new List<int>();
            for (int t = 0; t < times; t++)
            {
                tmpData.Clear();
                for (int h = 0; h < height; h++)
                {
                    int tmp = width * h;
                    for (int w = 0; w < width; w++)
                    {
                        int i = tmp + w;
                        if (picData[i] > 0)
                        {
                            //up down left right
                            int _w = 0;
                            int _h = 0;
                            // Neighbours are tried left, h + 1, right, h - 1. The first zero
                            // one in bounds ends the search for that pixel.
                            for (int num = 0; num < 4; num++)
                            {
                                switch (num)
                                {
                                    case 0:
                                        //left
                                        _w = (short)(w - 1);
                                        _h = h;
                                        break;
                                    case 1:
                                        //up
                                        _w = w;
                                        _h = (short)(h + 1);
                                        break;
                                    case 2:
                                        //right
                                        _w = (short)(w + 1);
                                        _h = h;
                                        break;
                                    case 3:
                                        //down
                                        _w = w;
                                        _h = (short)(h - 1);
                                        break;
                                    default:
                                        break;
                                }
                                if (_w >= 0 && _w < width
                                    && _h >= 0 && _h < height)
                                {
                                    int _i = width * _h + _w;
                                    if (picData[_i] == 0)
                                    {
                                        tmpData.Add(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                for (int n = 0; n < tmpData.Count; n++)
                {
                    picData[tmpData[n]] = 0;
                }
            }
        }
        /// <summary>
        /// Byte-array overload with the same scan. A byte is never negative, so the test below
        /// means any nonzero pixel.
        /// </summary>
        public static void toMono(byte[] picData, int width, int height, int times)
        {
            List<int> tmpData = new List<int>();
            for (int t = 0; t < times; t++)
            {
                tmpData.Clear();
                for (int h = 0; h < height; h++)
                {
                    int tmp = width * h;
                    for (int w = 0; w < width; w++)
                    {
                        int i = tmp + w;
                        if (picData[i] > 0)
                        {
                            //up down left right
                            int _w = 0;
                            int _h = 0;
                            for (int num = 0; num < 4; num++)
                            {
                                switch (num)
                                {
                                    case 0:
                                        //left
                                        _w = (short)(w - 1);
                                        _h = h;
                                        break;
                                    case 1:
                                        //up
                                        _w = w;
                                        _h = (short)(h + 1);
                                        break;
                                    case 2:
                                        //right
                                        _w = (short)(w + 1);
                                        _h = h;
                                        break;
                                    case 3:
                                        //down
                                        _w = w;
                                        _h = (short)(h - 1);
                                        break;
                                    default:
                                        break;
                                }
                                if (_w >= 0 && _w < width
                                    && _h >= 0 && _h < height)
                                {
                                    int _i = width * _h + _w;
                                    if (picData[_i] == 0)
                                    {
                                        tmpData.Add(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                for (int n = 0; n < tmpData.Count; n++)
                {
                    picData[tmpData[n]] = 0;
                }
            }
        }
    }
    /// <summary>
    /// Bitmap conversion and copying, clock strings, and text and image file helpers. The unsafe
    /// methods require the assembly to be compiled with unsafe code allowed.
    /// </summary>
    public class SingleMethod
    {
        //绑定cpu
        [DllImport("kernel32.dll")]
        private static extern IntPtr SetThreadAffinityMask(IntPtr hThread, IntPtr dwThreadAffinityMask);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        /// <summary>
        /// Binds the kernel32 RtlMoveMemory export, which copies Length bytes from Source to
        /// Destination. CopyImage uses it for a whole locked pixel buffer.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);
        /// <summary>
        /// Same unpadded dotted format as the log line prefix, so the length varies with the clock.
        /// </summary>
        public static string GetTimeFullStr()
        {
            string ret;
            ret = DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Day.ToString() + "." + DateTime.Now.Hour.ToString() + "." + DateTime.Now.Minute.ToString() + "." + DateTime.Now.Second.ToString() + "." + DateTime.Now.Millisecond.ToString();
            return ret;
        }
        /// <summary>
        /// All the fields run together with no separator or padding, so the result is only digits
        /// and its length varies.
        /// </summary>
        public static string GetTimeFloderStr()
        {
            string ret;
            ret = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString();
            return ret;
        }
        /// <summary>
        /// A missing file returns an empty string, so callers cannot tell a missing file from an
        /// empty one. The reader honours a byte-order mark if one is present.
        /// </summary>
        public static string ReadTxt(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return "";
            }
            string ret = "";
            StreamReader sr = new StreamReader(filePath, Encoding.UTF8);
            ret = sr.ReadToEnd();
            sr.Close();
            return ret;
        }

        /// <summary>
        /// Creates the parent folder if needed, then overwrites the file, because append is false.
        /// Encoding.UTF8 writes a byte-order mark at the start.
        /// </summary>
        public static void SaveTxt(string filePath, string strContent)
        {
            if (!Directory.Exists(Path.GetDirectoryName(filePath))) { Directory.CreateDirectory(Path.GetDirectoryName(filePath)); }
            StreamWriter sw = new StreamWriter(filePath, false, Encoding.UTF8);
            sw.Write(strContent);
            sw.Flush();
            sw.Close();
        }
        /// <summary>
        /// Returns null unless the input is 24bpp. Otherwise it returns a new 8bpp bitmap with one
        /// byte per pixel and a gray palette, entry i being (i, i, i).
        /// </summary>
        public static unsafe Bitmap DIB2Gray(Bitmap pcBmp)
        {
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                return null;
            Bitmap pcBmp8 = new Bitmap(pcBmp.Width, pcBmp.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            System.Drawing.Imaging.ColorPalette cp = pcBmp8.Palette;
            for (int i = 0; i < cp.Entries.Length; i++) cp.Entries[i] = Color.FromArgb(i, i, i);
            pcBmp8.Palette = cp;
            System.Drawing.Imaging.BitmapData srcbmpdata = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            System.Drawing.Imaging.BitmapData destbmpdata = pcBmp8.LockBits(new Rectangle(0, 0, pcBmp8.Width, pcBmp8.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp8.PixelFormat);
            IntPtr srcPtr = srcbmpdata.Scan0;
            IntPtr destPtr = destbmpdata.Scan0;
            byte* pcSrc = (byte*)srcPtr;
            byte* pcDest = (byte*)destPtr;
            // Both buffers are addressed by row * Stride, because GDI+ pads every row to a
            // multiple of 4 bytes. For a width of 5, the source stride is 16 rather than 15, and
            // the destination stride is 8 rather than 5.
            for (int row = 0; row < pcBmp.Height; row++)
            {
                for (int col = 0; col < pcBmp.Width; col++)
                {
                    // A 24bpp pixel lies in memory as three bytes, stored blue, green, red.
                    byte b = pcSrc[row * srcbmpdata.Stride + col * 3];
                    byte g = pcSrc[row * srcbmpdata.Stride + col * 3 + 1];
                    byte r = pcSrc[row * srcbmpdata.Stride + col * 3 + 2];
                    // The three weights sum to 1, so the weighted value stays within 0 to 255. The
                    // cast to byte truncates any fraction.
                    pcDest[row * destbmpdata.Stride + col] = (byte)(b * 0.114f + g * 0.587f + r * 0.299f);
                }
            }
            pcBmp8.UnlockBits(destbmpdata);
            pcBmp.UnlockBits(srcbmpdata);
            return pcBmp8;
        }

        //copy image 24bpp or 8bpp
        public static Bitmap CopyImage(Bitmap pcBmp)
        {
            // The copy has the same size and pixel format, so both buffers have the same stride
            // and one block copy covers every row with its padding. The palette is not copied.
            Bitmap pcBmp1 = new Bitmap(pcBmp.Width, pcBmp.Height, pcBmp.PixelFormat);
            System.Drawing.Imaging.BitmapData srcbmpdata = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            System.Drawing.Imaging.BitmapData destbmpdata = pcBmp1.LockBits(new Rectangle(0, 0, pcBmp1.Width, pcBmp1.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp1.PixelFormat);
            IntPtr destPtr;
            IntPtr srcPtr;
            srcPtr = srcbmpdata.Scan0;
            destPtr = destbmpdata.Scan0;
            CopyMemory(destPtr, srcPtr, srcbmpdata.Stride * srcbmpdata.Height);
            pcBmp1.UnlockBits(destbmpdata);
            pcBmp.UnlockBits(srcbmpdata);
            return pcBmp1;
        }
        //get Image 8bpp
        public static unsafe int[] GetGrayData(Bitmap pcBmp)
        {
            // Only 8bpp indexed input is accepted; any other format returns null.
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                return null;
            }
            int[] data = new int[pcBmp.Width * pcBmp.Height];
            System.Drawing.Imaging.BitmapData bmpData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr bmpPtr = bmpData.Scan0;
            byte* pcGraydata = (byte*)bmpPtr;
            for (int row = 0; row < pcBmp.Height; row++)
            {
                for (int col = 0; col < pcBmp.Width; col++)
                {
                    byte gray = pcGraydata[row * bmpData.Stride + col];
                    // Each palette index is widened to int, and the row padding is dropped: the
                    // output is exactly width * height values in row-major order.
                    data[row * pcBmp.Width + col] = gray;
                }
            }
            pcBmp.UnlockBits(bmpData);
            return data;
        }
        //8bpp to 24 bpp
        public static unsafe Bitmap Gray2DIB(Bitmap pcBmp)
        {
            // Expands an 8bpp image to 24bpp by writing each index three times, as blue, green and
            // red. The palette is not consulted, and non-8bpp input returns null.
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                return null;
            }
            Bitmap pcBmp24 = new Bitmap(pcBmp.Width, pcBmp.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData srcbmpdata = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            System.Drawing.Imaging.BitmapData destbmpdata = pcBmp24.LockBits(new Rectangle(0, 0, pcBmp24.Width, pcBmp24.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp24.PixelFormat);
            IntPtr srcPtr = srcbmpdata.Scan0;
            IntPtr destPtr = destbmpdata.Scan0;
            byte* pcSrc = (byte*)srcPtr;
            byte* pcDest = (byte*)destPtr;
            for (int row = 0; row < pcBmp.Height; row++)
            {
                for (int col = 0; col < pcBmp.Width; col++)
                {
                    byte gray = pcSrc[row * srcbmpdata.Stride + col];
                    *pcDest++ = gray;
                    *pcDest++ = gray;
                    *pcDest++ = gray;
                }
                // The write pointer moves sequentially through the row, so it has to skip the row
                // padding. For a width of 5, that is 16 - 15 = 1 byte.
                pcDest += destbmpdata.Stride - destbmpdata.Width * 3;
            }
            pcBmp24.UnlockBits(destbmpdata);
            pcBmp.UnlockBits(srcbmpdata);
            return pcBmp24;
        }

        //read file drity 
        public static Image GetImage(string fileName)
        {
            // Image.FromFile keeps the file open until the image is disposed. Copying the image
            // into a new Bitmap and disposing the original releases the file, so it can be
            // overwritten or deleted while the copy stays in use.
            Image tmpImg = Image.FromFile(fileName);
            Image ret = new Bitmap(tmpImg);
            tmpImg.Dispose();
            return ret;
        }

        /// <summary>
        /// Disposes the bitmap passed in, so the caller must use only the returned copy afterwards.
        /// </summary>
        public static Image GetImage(Bitmap bmp)
        {
            Image tmpImg = bmp;
            Image ret = new Bitmap(tmpImg);
            tmpImg.Dispose();
            return ret;
        }
        /// <summary>
        /// Changes the caller's bitmap: every palette entry i becomes the gray colour (i, i, i), so
        /// each pixel index is saved as that gray level.
        /// </summary>
        public static void SaveBmp8(Bitmap bmp8, string filePath)
        {
            System.Drawing.Imaging.ColorPalette cp = bmp8.Palette;
            for (int i = 0; i < cp.Entries.Length; i++)
            {
                cp.Entries[i] = Color.FromArgb(i, i, i);
            }
            // The Palette property hands out a copy, so the edited palette only takes effect once
            // it is assigned back.
            bmp8.Palette = cp;
            if (!Directory.Exists(Path.GetDirectoryName(filePath))) { Directory.CreateDirectory(Path.GetDirectoryName(filePath)); }
            bmp8.Save(filePath, System.Drawing.Imaging.ImageFormat.Bmp);
        }
    }
    public class StringMethod
    {
        /// <summary>
        /// X, Y, Width and Height joined by underscores; a rectangle at (10, 20) of size 30x40
        /// gives "10_20_30_40". A negative value keeps its minus sign, which still splits cleanly.
        /// </summary>
        public static string RectToString(Rectangle rect)
        {
            string ret = "";
            ret = ret + rect.X.ToString() + "_" + rect.Y.ToString() + "_" + rect.Width.ToString() + "_" + rect.Height.ToString();
            return ret;
        }

        /// <summary>
        /// Reverses RectToString. An empty string, or one that does not split into exactly four
        /// parts, returns an all-zero rectangle. A part that is not an integer makes
        /// Convert.ToInt32 throw a FormatException.
        /// </summary>
        public static Rectangle StringToRect(string str)
        {
            Rectangle ret = new Rectangle();
            if (str != "")
            {
                string[] s = str.Split('_');
                if (s.Length == 4)
                {
                    ret.X = Convert.ToInt32(s[0]);
                    ret.Y = Convert.ToInt32(s[1]);
                    ret.Width = Convert.ToInt32(s[2]);
                    ret.Height = Convert.ToInt32(s[3]);
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the text between the first occurrence of the head tag and the first occurrence
        /// of the tail tag. If either tag is missing, or the tail comes first, it returns an empty
        /// string.
        /// </summary>
        public static string GetBody(string str, string strHeadTag, string strTailTag)
        {
            string ret = "";
            int headIndex = str.IndexOf(strHeadTag);
            int tailIndex = str.IndexOf(strTailTag);
            if (headIndex < tailIndex && headIndex >= 0 && tailIndex < str.Length)
            {
                // For "a<b>xy</b>", the head is at 1 and the tail at 6, so the substring starts at
                // 1 + 3 = 4 with length 6 - 1 - 3 = 2, giving "xy".
                ret = str.Substring(headIndex + strHeadTag.Length, tailIndex - headIndex - strHeadTag.Length);
            }
            return ret;
        }
    }
}
