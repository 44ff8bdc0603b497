/*
 * Pixel format conversions used by the camera callers. "DIB" is 24-bit BGR; "Gray8" is one byte a
 * pixel. bAligned says that every row of both buffers is padded to a multiple of four bytes, as in
 * a locked Bitmap; otherwise rows are packed. The camera callers also need Bayer and YUV 4:2:2
 * to DIB, 10/12-bit gray widened to 16 bits, R/B swap, flips and average gray; the enums carry the
 * names each caller uses.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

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
    
        /// <summary>Colour of the top-left 2x2 cell, e.g. GB = G B / R G.</summary>
        public enum BayerType
        {
            baGB = 0, baGR = 1, baRG = 2, baBG = 3,
            BayerGB = 0, BayerGR = 1, BayerRG = 2, BayerBG = 3,
            eBayerGB = 0, eBayerGR = 1, eBayerRG = 2, eBayerBG = 3
        }

        public enum YUV422_Type
        {
            yut_UYVY = 0, yut_YUYV = 1,
            UYVY = 0, YUYV = 1,
            eUYVY = 0, eYUYV = 1
        }

        private static byte[] gammaTable(float fGamma, float fGain)
        {
            byte[] ach = new byte[256];
            double dExp = fGamma > 0 ? 1.0 / fGamma : 1.0;
            for (int i = 0; i < 256; i++)
            {
                double v = Math.Min(1.0, i * fGain / 255.0);
                ach[i] = (byte)Math.Round(255.0 * Math.Pow(v, dExp));
            }
            return ach;
        }

        /// <summary>
        /// Demosaics 8-bit Bayer data into 24-bit BGR: each pixel takes R and B from its 2x2 cell
        /// and the mean of the cell's two greens, then the white balance gain and gamma of its
        /// channel. bFlipY writes the rows bottom-up.
        /// </summary>
        public unsafe void BayerToColor24(BayerType enType, bool bFlipY, IntPtr pSrc, int nSrcLine, IntPtr pDst, int nDstLine,
            int nWidth, int nHeight, float fGammaR, float fGammaG, float fGammaB, float fWbR = 1, float fWbG = 1, float fWbB = 1)
        {
            byte[] achR = gammaTable(fGammaR, fWbR), achG = gammaTable(fGammaG, fWbG), achB = gammaTable(fGammaB, fWbB);
            // position of R within the 2x2 cell: (row, column)
            int nRy = (enType == BayerType.baGB || enType == BayerType.baBG) ? 1 : 0;
            int nRx = (enType == BayerType.baGR || enType == BayerType.baBG) ? 1 : 0;
            for (int y = 0; y < nHeight; y++)
            {
                int y0 = Math.Min(y & ~1, nHeight - 2);
                byte* pD = (byte*)pDst + (long)(bFlipY ? nHeight - 1 - y : y) * nDstLine;
                for (int x = 0; x < nWidth; x++, pD += 3)
                {
                    int x0 = Math.Min(x & ~1, nWidth - 2);
                    byte* pCell = (byte*)pSrc + (long)y0 * nSrcLine + x0;
                    int r = pCell[nRy * nSrcLine + nRx];
                    int b = pCell[(1 - nRy) * nSrcLine + 1 - nRx];
                    int g = (pCell[nRy * nSrcLine + 1 - nRx] + pCell[(1 - nRy) * nSrcLine + nRx] + 1) / 2;
                    pD[0] = achB[b];
                    pD[1] = achG[g];
                    pD[2] = achR[r];
                }
            }
        }

        /// <summary>Packed YUV 4:2:2 (two pixels in four bytes) to aligned 24-bit BGR (BT.601).</summary>
        public unsafe void YUV422Packed_To_DIB(YUV422_Type enType, IntPtr pSrc, IntPtr pDst, int nWidth, int nHeight)
        {
            int nDstLine = lineBytes(nWidth * 3, true);
            int nY0 = enType == YUV422_Type.yut_UYVY ? 1 : 0, nU = enType == YUV422_Type.yut_UYVY ? 0 : 1;
            for (int y = 0; y < nHeight; y++)
            {
                byte* pS = (byte*)pSrc + (long)y * nWidth * 2;
                byte* pD = (byte*)pDst + (long)y * nDstLine;
                for (int x = 0; x < nWidth; x++, pD += 3)
                {
                    byte* pPair = pS + (x & ~1) * 2;
                    int Y = pPair[nY0 + (x & 1) * 2], U = pPair[nU] - 128, V = pPair[nU + 2] - 128;
                    pD[0] = clamp(Y + 1.772 * U);
                    pD[1] = clamp(Y - 0.344 * U - 0.714 * V);
                    pD[2] = clamp(Y + 1.402 * V);
                }
            }
        }

        private static byte clamp(double v)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(v)));
        }

        /// <summary>Widens 10-bit gray in 16-bit words (rows nLine bytes apart) to the full 16-bit range, in place.</summary>
        public void Gray10_To_Gray16(IntPtr pData, int nLine, int nWidth, int nHeight)
        {
            shiftGray16(pData, nLine, nWidth, nHeight, 6);
        }

        public void Gray12_To_Gray16(IntPtr pData, int nLine, int nWidth, int nHeight)
        {
            shiftGray16(pData, nLine, nWidth, nHeight, 4);
        }

        private unsafe void shiftGray16(IntPtr pData, int nLine, int nWidth, int nHeight, int nShift)
        {
            for (int y = 0; y < nHeight; y++)
            {
                ushort* p = (ushort*)((byte*)pData + (long)y * nLine);
                for (int x = 0; x < nWidth; x++)
                {
                    p[x] = (ushort)(p[x] << nShift);
                }
            }
        }

        /// <summary>Swaps the first and third byte of each pixel of an aligned 24-bit image (RGB to BGR), in place.</summary>
        public unsafe void Exg_RB(IntPtr pData, int nWidth, int nHeight)
        {
            int nLine = lineBytes(nWidth * 3, true);
            for (int y = 0; y < nHeight; y++)
            {
                byte* p = (byte*)pData + (long)y * nLine;
                for (int x = 0; x < nWidth; x++, p += 3)
                {
                    byte t = p[0];
                    p[0] = p[2];
                    p[2] = t;
                }
            }
        }

        /// <summary>Packed 8-bit gray rows to rows padded to four bytes.</summary>
        public unsafe void Gray8_To_Gray8Aligned(IntPtr pSrc, IntPtr pDst, int nWidth, int nHeight)
        {
            int nDstLine = lineBytes(nWidth, true);
            for (int y = 0; y < nHeight; y++)
            {
                Buffer.MemoryCopy((byte*)pSrc + (long)y * nWidth, (byte*)pDst + (long)y * nDstLine, nWidth, nWidth);
            }
        }

        public void FlipBmp(ref Bitmap pcBmp, bool bFlipH, bool bFlipV)
        {
            if (bFlipH && bFlipV)
            {
                pcBmp.RotateFlip(RotateFlipType.RotateNoneFlipXY);
            }
            else if (bFlipH)
            {
                pcBmp.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            else if (bFlipV)
            {
                pcBmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
        }

        /// <summary>Mean gray of an 8-bit image; false for any other format.</summary>
        public bool AverageGray8(Bitmap pcBmp, out int nGray)
        {
            return averageGray(pcBmp, PixelFormat.Format8bppIndexed, 1, out nGray);
        }

        public bool AverageGray16(Bitmap pcBmp, out int nGray)
        {
            return averageGray(pcBmp, PixelFormat.Format16bppGrayScale, 2, out nGray);
        }

        private unsafe bool averageGray(Bitmap pcBmp, PixelFormat enFormat, int nBytes, out int nGray)
        {
            nGray = 0;
            if (pcBmp == null || pcBmp.PixelFormat != enFormat || pcBmp.Width * pcBmp.Height == 0)
            {
                return false;
            }
            BitmapData pcData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadOnly, enFormat);
            long nSum = 0;
            for (int y = 0; y < pcData.Height; y++)
            {
                byte* p = (byte*)pcData.Scan0 + (long)y * pcData.Stride;
                for (int x = 0; x < pcData.Width; x++)
                {
                    nSum += nBytes == 1 ? p[x] : ((ushort*)p)[x];
                }
            }
            pcBmp.UnlockBits(pcData);
            nGray = (int)(nSum / ((long)pcBmp.Width * pcBmp.Height));
            return true;
        }
    }
}
