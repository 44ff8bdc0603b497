/*
 * The Basler or Spinnaker camera over the plain device stand-in (stubs/SimCamera): Mono8 frames as 8-bit gray
 * bitmaps, flipped as set; exposure, gain, trigger and ROI go to the device.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Definer;
using PictureFormatTransformCaller;

#if SPINNAKER
namespace SpinnakerCaller
#else
namespace BaslerCameraCaller
#endif
{
    class SimCam : CameraCaller
    {
        private SimCamera.Device m_pcDev;

        public SimCam(string strID)
        {
            m_strID = strID;
        }

        protected override bool initExt()
        {
            m_pcDev = SimCamera.Device.Open(Brand, m_strID);
            if (m_pcDev == null)
            {
                LastError = "未找到相机 " + m_strID;
                return false;
            }
            updateCameraSetting();
            return true;
        }

        protected override void uninitExt()
        {
            m_pcDev = null;
        }

        protected override bool startEx()
        {
            m_pcDev.Start();
            return true;
        }

        protected override bool stopEx()
        {
            m_pcDev.Stop();
            return true;
        }

        public override bool trigger()
        {
            if (Params.m_bTrigger && !m_pcDev.Trigger())
            {
                LastError = "触发失败";
                return false;
            }
            return true;
        }

        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            byte[] achFrame = m_pcDev.Grab((int)nFetchTimeOutMS);
            if (achFrame == null)
            {
                LastError = "取图超时";
                return false;
            }
            if (pcBmp == null || pcBmp.Width != m_nWidth || pcBmp.Height != m_nHeight || pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                pcBmp?.Dispose();
                pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, PixelFormat.Format8bppIndexed);
                ColorPalette pcPalette = pcBmp.Palette;
                for (int i = 0; i < pcPalette.Entries.Length; i++)
                {
                    pcPalette.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPalette;
            }
            BitmapData pcData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.WriteOnly, pcBmp.PixelFormat);
            for (int y = 0; y < pcBmp.Height; y++)
            {
                Marshal.Copy(achFrame, y * pcBmp.Width, pcData.Scan0 + y * pcData.Stride, pcBmp.Width);
            }
            pcBmp.UnlockBits(pcData);
            if (Params.m_bFlipH || Params.m_bFlipV)
            {
                PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
            }
            nFrameIndex++;
            pcBmp.Tag = DateTime.Now;
            return true;
        }

        public override void showConfigWindow()
        {
            // If the camera was not running, it is opened and started only for the dialog (init
            // loads the saved settings), and it is stopped and uninitialised again afterwards.
            bool bStart = Started;
            if (!bStart && !start(null))
            {
                System.Windows.Forms.MessageBox.Show(LastError);
                return;
            }
            frmConfig pcForm = new frmConfig(this);
            if (pcForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                saveSetting();
            }
            if (!bStart)
            {
                stop();
                uninit();
            }
        }

        public override void saveSetting()
        {
            StaticDefine.setCameraSetting(m_strID, Params.toString());
        }

        /// <summary>Sends the parameters to the open device and reads back the ROI it took.</summary>
        public override void updateCameraSetting()
        {
            if (m_pcDev == null)
            {
                return;
            }
            m_pcDev.ExposureUs = Params.m_nExposureUs;
            m_pcDev.Gain = Params.m_fGain;
            m_pcDev.TriggerMode = Params.m_bTrigger;
            m_pcDev.SetRoi(Params.m_pcROI);
            Params.m_pcROI = m_pcDev.Roi;
            m_nWidth = (uint)m_pcDev.Roi.Width;
            m_nHeight = (uint)m_pcDev.Roi.Height;
        }

        public override string[] getFormatSupported()
        {
            return new[] { "Mono8" };
        }

        public override string[] getTriggerSourceSupported()
        {
            return new[] { "Software" };
        }

        public override string[] getWhiteBalanceModeSupported()
        {
            return new string[0];
        }

        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {
            return false;
        }

        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            strAddress = strSubNet = strDefaultGateWay = "";
            return false;
        }

        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            return false;
        }

        public override bool getGPIOInput(int nPos, ref bool bTrue)
        {
            return false;
        }

        public override bool getGPIOOutput(int nPos, ref bool bTrue)
        {
            return false;
        }
    }
}
