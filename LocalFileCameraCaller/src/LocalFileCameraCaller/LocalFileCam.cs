/*
 * Implements a camera that plays back a list of image files. The constructor loads its parameters
 * from the per-ID settings file, and startEx rewinds to the first file. Each fetchImageExt call
 * loads the file at the current position, converts it to the configured pixel format and advances.
 * In trigger mode, each fetch first waits on a semaphore that trigger releases. The config dialog
 * edits the parameters, and showConfigWindow or saveSetting writes them back, while the network
 * and GPIO members return fixed results.
 */
using System;
using Definer;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using PictureFormatTransformCaller;

namespace LocalFileCameraCaller
{
    class LocalFileCam : CameraCaller
    {
        /// <summary>
        /// Index of the next file to deliver. It advances only after a successful load.
        /// </summary>
        int m_nCurPos = 0;
        public LocalFileCam(string strID)
        {
            m_strID = strID;
            Params.fromString(StaticDefine.getCameraSetting(m_strID));
        }

        protected override bool initExt()
        {
            return true;
        }
        protected override void uninitExt()
        {
        }

        /// <summary>
        /// Rewinding here makes every start replay the list from its first file.
        /// </summary>
        protected override bool startEx()
        {
            m_nCurPos = 0;
            return true;
        }

        protected override bool stopEx()
        {
            return true;
        }

        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {
            return false;
        }

        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";
            return false;
        }
        void OnConnectLoss(object sender, EventArgs e)
        {
            uninit();
        }
        /// <summary>
        /// Counts pending triggers, at most three. A fourth Release before any fetch throws, and
        /// the catch drops that trigger.
        /// </summary>
        Semaphore m_pcSemaphore = new Semaphore(0, 3);
        public override bool trigger()
        {
            // Outside trigger mode the call does nothing but still reports success.
            if (Params.m_bTrigger)
            {
                try
                {
                    m_pcSemaphore.Release();
                }
                catch (Exception)
                {
                }
            }
            return true;
        }

        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            bool bOK = false;
            // Example: with three files and looping on, the fourth fetch finds position 3, resets
            // it to 0 and delivers the first file again. With looping off, the position stays at 3
            // and every later fetch fails.
            if (m_nCurPos >= Params.m_astrBmps.Length)
            {
                if (Params.m_bLoop)
                {
                    m_nCurPos = 0;
                }
            }
            if (Params.m_bTrigger)
            {
                // A trigger timeout returns at once, without the sleep used for other failures. A
                // trigger taken while the list is exhausted still yields no frame.
                if (!m_pcSemaphore.WaitOne((int)nFetchTimeOutMS))
                {
                    return false;
                }
            }
            if (m_nCurPos >= 0 && m_nCurPos < Params.m_astrBmps.Length)
            {
                string strFile = Params.m_astrBmps[m_nCurPos];
                try
                {
                    // An absent or unreadable file throws here. The catch records the message in
                    // LastError, and the fetch fails without advancing.
                    Bitmap bmp = new Bitmap(strFile);
                    if (Params.m_bGrayOrDIB)
                    {
                        //make sure image is gray8
                        if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
                        {
                            // The caller's bitmap is reused only when it is already 8-bit indexed
                            // and the same size; otherwise it is disposed and a new one is made.
                            if (pcBmp != null)
                            {
                                if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed ||
                                    pcBmp.Width != bmp.Width ||
                                    pcBmp.Height != bmp.Height)
                                {
                                    pcBmp.Dispose();
                                    pcBmp = null;
                                }
                            }
                            if (pcBmp == null)
                            {
                                pcBmp = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format8bppIndexed);
                                ColorPalette palette = pcBmp.Palette;
                                // Each palette entry i is set to grey level i, so indexed pixel
                                // values read as intensities.
                                for (int i = 0; i < palette.Entries.Length; i++)
                                {
                                    palette.Entries[i] = Color.FromArgb(i, i, i);
                                }
                                pcBmp.Palette = palette;
                            }
                            // Other formats, such as 32-bit images, are first cloned to 24-bit so
                            // the conversion reads from a 24-bit buffer.
                            if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                            {
                                Bitmap tmp = bmp;
                                bmp = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format24bppRgb);
                                tmp.Dispose();
                            }

                            // Both bitmaps are locked so their raw scan buffers can be passed to
                            // the conversion, and both are unlocked before the source is disposed.
                            BitmapData pcData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                            BitmapData pcTemp = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                            PictureFormatTransform.Instance.DIB_To_Gray8(true, pcTemp.Scan0, pcData.Scan0, bmp.Width, bmp.Height);
                            pcBmp.UnlockBits(pcData);
                            bmp.UnlockBits(pcTemp);
                            bmp.Dispose();
                        }
                        else
                        {
                            // An 8-bit source is delivered as loaded and the previous bitmap is
                            // disposed, so a callback that returned false must not keep using it.
                            if (pcBmp != null)
                            {
                                pcBmp.Dispose();
                            }
                            pcBmp = bmp;
                        }
                    }
                    else
                    {
                        //remake sure image is DIB
                        if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                        {
                            // An 8-bit source is expanded into a reused or new 24-bit bitmap of
                            // the same size. Any other non-24-bit format is cloned to 24-bit.
                            if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
                            {
                                if (pcBmp != null)
                                {
                                    if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb ||
                                        pcBmp.Width != bmp.Width ||
                                        pcBmp.Height != bmp.Height)
                                    {
                                        pcBmp.Dispose();
                                        pcBmp = null;
                                    }
                                }
                                if (pcBmp == null)
                                {
                                    pcBmp = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);
                                }

                                BitmapData pcData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                                BitmapData pcTemp = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                                PictureFormatTransform.Instance.Gray8_To_DIB(true, pcTemp.Scan0, pcData.Scan0, bmp.Width, bmp.Height);
                                pcBmp.UnlockBits(pcData);
                                bmp.UnlockBits(pcTemp);
                                bmp.Dispose();
                                bOK = true;
                            }
                            else
                            {
                                if (pcBmp != null)
                                {
                                    pcBmp.Dispose();
                                }
                                pcBmp = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format24bppRgb);
                                bmp.Dispose();
                            }
                        }
                        else
                        {
                            if (pcBmp != null)
                            {
                                pcBmp.Dispose();
                            }
                            pcBmp = bmp;
                        }
                    }
                    bOK = true;
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                }
            }
            if (bOK)
            {
                m_nCurPos++;
            }
            else
            {
                // Sleeping on failure keeps a fetch loop from spinning. For example, an exhausted
                // list with a 1000 ms timeout yields one failed fetch per second.
                Thread.Sleep((int)nFetchTimeOutMS);
            }
            return bOK;
        }

        /// <summary>
        /// The dialog writes into Params only when OK is pressed. Saving after OK stores the edited
        /// values, and Cancel leaves both memory and file unchanged.
        /// </summary>
        public override void showConfigWindow()
        {
            frmConfig frm = new frmConfig(this);
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
        }
        public override void saveSetting()
        {
            StaticDefine.setCameraSetting(m_strID, Params.toString());
        }
        public override void updateCameraSetting()
        {
            storeParam();
        }

        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            return true;
        }

        public override bool getGPIOInput(int nPos, ref bool bTrue)                                 
        {
            return true;
        }

        public override bool getGPIOOutput(int nPos, ref bool bTrue)
        {
            return true;
        }
        public void loadParam()
        {
        }
        public void storeParam()
        {
        }
    }
}
