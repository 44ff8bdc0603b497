/*
 * The processing side of IndependentLaser3DCam: the threads startEx starts beside the capture
 * threads. Each takes captured frames in order, finds the laser line in every column
 * (countAltitude, with the threshold 20 and no mirroring that the calibration in frmConfig uses),
 * looks each found point up in its camera's calibration maps (X and height in mm, one float a
 * pixel), and queues one line of heights, m_nColNum columns of m_fMMPerPixHer mm, -1 where nothing
 * was seen, for fetchImageExt. The frame then goes back to its camera's idle list.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace IndependentLaser3DCamCaller
{
    partial class IndependentLaser3DCam
    {
        void PicProcessor(object nPos)
        {
            while (!m_bStop)
            {
                BmpInfo pcBmpInfo = popPrepared();
                if (pcBmpInfo == null)
                {
                    m_pcSemaphore.WaitOne(100);
                    continue;
                }
                LineInfo pcLine = null;
                lock (m_pcLockerForIdleLine)
                {
                    if (m_lstIdleLine.Count > 0)
                    {
                        pcLine = m_lstIdleLine[0];
                        m_lstIdleLine.RemoveAt(0);
                    }
                }
                pcLine = pcLine ?? new LineInfo();
                pcLine.cam_pos = pcBmpInfo.cam_pos;
                pcLine.line_pos = pcBmpInfo.line_pos;
                countLine(pcBmpInfo.bmp, pcBmpInfo.cam_pos, pcLine);
                pushIdle(pcBmpInfo);
                bool bFetching;
                lock (m_pcLockerForPreparedLine)
                {
                    // a line finished after its fetch has ended belongs to no image
                    bFetching = m_pcStartEvent.WaitOne(0);
                    if (bFetching)
                        m_lstPreparedLine.Add(pcLine);
                }
                if (!bFetching)
                {
                    lock (m_pcLockerForIdleLine)
                        m_lstIdleLine.Add(pcLine);
                    continue;
                }
                try
                {
                    m_pcSemaphoreLine.Release();
                }
                catch (Exception)
                {
                }
            }
        }

        void countLine(Bitmap pcBmp, int nCam, LineInfo pcLine)
        {
            if (pcLine.data.Length != Params.m_nColNum)
            {
                pcLine.data = new float[Params.m_nColNum];
            }
            for (int i = 0; i < pcLine.data.Length; i++)
            {
                pcLine.data[i] = -1;
            }
            if (pcBmp == null || pcBmp.PixelFormat != PixelFormat.Format8bppIndexed || nCam >= m_lstMapX.Count)
            {
                return;
            }
            int nWidth = pcBmp.Width, nHeight = pcBmp.Height;
            byte[] achGray = new byte[nWidth * nHeight];
            BitmapData pcData = pcBmp.LockBits(new Rectangle(0, 0, nWidth, nHeight), ImageLockMode.ReadOnly, pcBmp.PixelFormat);
            for (int y = 0; y < nHeight; y++)
            {
                Marshal.Copy(pcData.Scan0 + y * pcData.Stride, achGray, y * nWidth, nWidth);
            }
            pcBmp.UnlockBits(pcData);
            float[] afAltitude = new float[nWidth];
            GCHandle hGray = GCHandle.Alloc(achGray, GCHandleType.Pinned), hAltitude = GCHandle.Alloc(afAltitude, GCHandleType.Pinned);
            int nFound = countAltitudeDll(hGray.AddrOfPinnedObject(), nWidth, nHeight, Params.m_nLaserWidthPix, 20, hAltitude.AddrOfPinnedObject(), 0);
            hGray.Free();
            hAltitude.Free();
            Size pcMapSize = m_lstMapSize[nCam];
            for (int x = 0; nFound > 0 && x < nWidth && x < pcMapSize.Width; x++)
            {
                int nRow = (int)Math.Round(afAltitude[x]);
                if (afAltitude[x] < 0 || nRow >= pcMapSize.Height)
                {
                    continue;
                }
                float fX = m_lstMapX[nCam][nRow * pcMapSize.Width + x], fZ = m_lstMapY[nCam][nRow * pcMapSize.Width + x];
                int nCol = (int)(fX / Params.m_fMMPerPixHer);
                if (nCol >= 0 && nCol < pcLine.data.Length && fZ > pcLine.data[nCol])
                {
                    pcLine.data[nCol] = fZ;
                }
            }
        }
    }
}
