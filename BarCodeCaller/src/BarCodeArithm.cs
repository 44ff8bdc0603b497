/*
 * Reads barcodes from 8-bit indexed bitmaps by handing locked pixel memory to native routines in
 * BarCode.dll and copying back an ANSI text result. Each public method checks the pixel format,
 * locks the bitmap, gives native code a 10240-byte result buffer, converts it to a string, then
 * frees the buffer and unlocks the bitmap. LastError is shared static state and is set only when
 * the pixel format check fails.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace BarCodeCaller
{
    public class BarCodeArithm
    {
        /// <summary>
        /// Converts a stride-padded image into a tightly packed buffer of width times height bytes.
        /// </summary>
        [DllImport("BarCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GrayAligned2Gray")]
        protected static extern void GrayAligned2GrayDll(IntPtr puchGrayAligned, IntPtr puchGray, int nWidth, int nHeight);

        [DllImport("BarCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Gray2GrayAligned")]
        protected static extern void Gray2GrayAlignedDll(IntPtr puchGray, IntPtr puchGrayAligned, int nWidth, int nHeight);

        /// <summary>
        /// Takes a stride, so the native decoder can read padded rows directly.
        /// </summary>
        [DllImport("BarCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "scan")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool scanDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bMultiCode, [MarshalAs(UnmanagedType.I1)] bool bTryHard, IntPtr szFormat, IntPtr szBuff, int nBuffLen);

        /// <summary>
        /// Takes no stride and expects rows packed back to back.
        /// </summary>
        [DllImport("BarCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "scanDPM")]
        private static extern void scanDPMDll(IntPtr puchGray, int nWidth, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bFast, [MarshalAs(UnmanagedType.I1)] bool bSingle, IntPtr puchBuff, int nBuffLen);

        [DllImport("ntdll.dll", EntryPoint = "memset")]
        protected static extern IntPtr memset(IntPtr _Dst, int _Val, uint _Size);

        [DllImport("ntdll.dll", EntryPoint = "memcpy")]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        public static string LastError { get; set; }

        public static bool scan(Bitmap Gray8, bool MultiCode, bool TryHard, string Format, out string Result)
        {
            Result = "";
            // Only 8bpp indexed images are accepted, since native code reads one byte per pixel.
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片不是8位灰度图片";
                return false;
            }
            BitmapData pcData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite,
                Gray8.PixelFormat);
            IntPtr pResult = Marshal.AllocHGlobal(10240);
            // An empty Format is passed as a null pointer instead of an empty string.
            if (Format.Length > 0)
            {
                IntPtr pFormat = Marshal.StringToHGlobalAnsi(Format);
                scanDll(pcData.Scan0, pcData.Width, pcData.Stride, pcData.Height, MultiCode, TryHard, pFormat, pResult, 10240);
                Marshal.FreeHGlobal(pFormat);
            }
            else
                scanDll(pcData.Scan0, pcData.Width, pcData.Stride, pcData.Height, MultiCode, TryHard, IntPtr.Zero, pResult, 10240);
            // Reads up to the first zero byte that the native call wrote into the buffer.
            Result = Marshal.PtrToStringAnsi(pResult);
            Marshal.FreeHGlobal(pResult);
            Gray8.UnlockBits(pcData);
            return true;
        }

        public static bool scanDPM(Bitmap Gray8, bool MultiCode, bool bFast, out string Result)
        {
            Result = "";
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片不是8位灰度图片";
                return false;
            }
            BitmapData pcData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite,
                Gray8.PixelFormat);
            IntPtr pResult = Marshal.AllocHGlobal(10240);
            #region 解决32字节对齐问题
            IntPtr pGray=pcData.Scan0;
            // GDI+ pads 8bpp rows to a multiple of 4 bytes, so a width of 101 gives a stride of
            // 104. Those rows are copied into a 101-byte-per-row buffer before scanning.
            if (pcData.Width != pcData.Stride)
            {
                pGray = Marshal.AllocHGlobal(pcData.Width * pcData.Height);
                GrayAligned2GrayDll(pcData.Scan0, pGray, pcData.Width, pcData.Height);
            }
            #endregion
            // MultiCode is inverted because the native flag requests a single code.
            scanDPMDll(pGray, pcData.Width, pcData.Height, bFast, !MultiCode, pResult, 10240);
            // The compacted copy exists only when the stride differs from the width, so it is
            // freed only in that case.
            if (pcData.Width != pcData.Stride)
            {
                Marshal.FreeHGlobal(pGray);
            }
            Result = Marshal.PtrToStringAnsi(pResult);
            Marshal.FreeHGlobal(pResult);
            Gray8.UnlockBits(pcData);
            return true;
        }
    }
}
