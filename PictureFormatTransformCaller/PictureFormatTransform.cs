/*
 * Pixel format conversions used by the camera callers. "DIB" is 24-bit BGR; "Gray8" is one byte a
 * pixel. bAligned says that every row of both buffers is padded to a multiple of four bytes, as in
 * a locked Bitmap; otherwise rows are packed.
 */
using System;

namespace PictureFormatTransformCaller
{
    public class PictureFormatTransform
    {
        private static readonly PictureFormatTransform s_pcInstance = new PictureFormatTransform();
        private PictureFormatTransform() { }
        public static PictureFormatTransform Instance
        {
            get { return s_pcInstance; }
        }

        private static int lineBytes(int nBytes, bool bAligned)
        {
            return bAligned ? (nBytes + 3) & ~3 : nBytes;
        }

        public unsafe void DIB_To_Gray8(bool bAligned, IntPtr pSrc, IntPtr pDst, int nWidth, int nHeight)
        {
            int nSrcLine = lineBytes(nWidth * 3, bAligned);
            int nDstLine = lineBytes(nWidth, bAligned);
            for (int y = 0; y < nHeight; y++)
            {
                byte* pS = (byte*)pSrc + (long)y * nSrcLine;
                byte* pD = (byte*)pDst + (long)y * nDstLine;
                for (int x = 0; x < nWidth; x++, pS += 3)
                {
                    pD[x] = (byte)((pS[0] * 114 + pS[1] * 587 + pS[2] * 299 + 500) / 1000);
                }
            }
        }

        public unsafe void Gray8_To_DIB(bool bAligned, IntPtr pSrc, IntPtr pDst, int nWidth, int nHeight)
        {
            int nSrcLine = lineBytes(nWidth, bAligned);
            int nDstLine = lineBytes(nWidth * 3, bAligned);
            for (int y = 0; y < nHeight; y++)
            {
                byte* pS = (byte*)pSrc + (long)y * nSrcLine;
                byte* pD = (byte*)pDst + (long)y * nDstLine;
                for (int x = 0; x < nWidth; x++, pD += 3)
                {
                    pD[0] = pD[1] = pD[2] = pS[x];
                }
            }
        }
    }
}
