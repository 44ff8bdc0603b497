/*
 * Drives one camera through the SDK's callback capture model and hands frames out as 8-bit
 * grayscale Bitmaps. initExt finds the device by serial number, opens it, sets mono8 ISP output
 * and registers ImageCaptureCallback. storeParam then pushes Params to the camera, and loadParam
 * reads back what the camera accepted, including the frame size in m_nWidth/m_nHeight. Each
 * callback copies the processed frame into padded native rows and signals m_pcImgEvent;
 * fetchImageExt waits on that event and copies the newest frame into the caller's Bitmap. Three
 * native buffers guarded by m_pcLockerForBmp pass frames between the two threads by pointer swaps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SysaLix.Definer;
using SysaLix.Log;
using PictureFormatTransformCaller;
using static MVSDK.MvApi;

namespace SysaLix.MindVisionCaller
{
    /// <summary>
    /// Camera backend built on CameraCaller; the base class drives
    /// initExt/startEx/stopEx/fetchImageExt/uninitExt, and this class fills them with SDK calls.
    /// </summary>
    class MindVisionCam : CameraCaller
    {
        /// <summary>
        /// SDK camera handle; 0 means no open camera, which uninitExt checks before calling into
        /// the SDK.
        /// </summary>
        int m_hCamera;

#pragma warning disable CS0108
        /// <summary>
        /// Capability block read once in initExt; storeParam clamps gain, exposure and ROI against
        /// it, and loadParam walks its media type table.
        /// </summary>
        public MVSDK.tSdkCameraCapbility tCameraCapability;
#pragma warning restore CS0108
        protected IntPtr m_iCaptureCallbackCtx;
        protected IntPtr m_ImageBuffer;
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable for the garbage
        /// collector while the SDK can still call it.
        /// </summary>
        protected MVSDK.CAMERA_SNAP_PROC m_CaptureCallback;

        protected MVSDK.tSdkFrameHead m_tFrameHead;

        /// <summary>
        /// Plain native byte copy used for row copies in the callback and the frame copy in
        /// fetchImageExt.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        //event
        AutoResetEvent m_pcImgEvent = new AutoResetEvent(false);
        //bmp
        object m_pcLockerForBmp = new object();
        /// <summary>
        /// Buffer holding the newest complete frame; the callback and fetchImageExt only swap it
        /// under m_pcLockerForBmp.
        /// </summary>
        IntPtr m_pcCurBmp = IntPtr.Zero;
        /// <summary>
        /// Time the last frame reached the callback; fetchImageExt stores it in the returned
        /// Bitmap's Tag.
        /// </summary>
        DateTime m_GrabTime = DateTime.Now;

        /// <summary>
        /// Write buffer filled by the callback before it is swapped into m_pcCurBmp.
        /// </summary>
        IntPtr m_pcCurBmpTmp = IntPtr.Zero;
        /// <summary>
        /// Read buffer that fetchImageExt swaps out of m_pcCurBmp and copies from; the callback
        /// never writes into it.
        /// </summary>
        IntPtr m_pcCurBmpTmp1 = IntPtr.Zero;
        PixelFormat m_pcCurFmt = PixelFormat.Format8bppIndexed;
        /// <summary>
        /// Byte size of each of the three buffers; 0 forces the next callback to allocate them.
        /// </summary>
        int m_nCurBmpLen = 0;

        public MindVisionCam(String strID)
        {
            m_strID = strID;
        }

        /// <summary>
        /// GigE address control is not offered by this backend; both GigE methods report failure.
        /// </summary>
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

        /// <summary>
        /// Opens the camera matching m_strID and prepares capture; returns false with LastError set
        /// if no device matches or opening fails.
        /// </summary>
        protected override bool initExt()
        {
            try
            {
                MVSDK.CameraSdkStatus status;

                MVSDK.tSdkCameraDevInfo tCameraDevInfo = new MVSDK.tSdkCameraDevInfo();
                MVSDK.CAMERA_SNAP_PROC pCaptureCallback = null;
                //获取设备信息
                MVSDK.tSdkCameraDevInfo[] tCameraDevInfoList;
                bool bFindCamera = false;

                // If enumeration fails, bFindCamera stays false and the method returns false
                // below.
                if ((status = MVSDK.MvApi.CameraEnumerateDevice(out tCameraDevInfoList)) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                    for (uint i = 0; i < tCameraDevInfoList.Length; i++)
                    {
                        MVSDK.tSdkCameraDevInfo tCameraDevInfoTmp = tCameraDevInfoList[i];
                        string strSN = System.Text.Encoding.UTF8.GetString(tCameraDevInfoTmp.acSn);
                        // Match is by substring and the first hit wins: an ID of "12" would select
                        // a device whose serial is "A123" if it is listed first.
                        if (strSN.Contains(m_strID))
                        {
                            tCameraDevInfo = tCameraDevInfoTmp;
                            bFindCamera = true;
                            break;
                        }
                    }
                }

                if (!bFindCamera)
                {
                    CameraCaller.LastError = "未找到相机";
                    return false;
                }

                //初始化相机                
                status = MVSDK.MvApi.CameraInit(ref tCameraDevInfo, -1, -1, ref m_hCamera);
                // The handle is reset to 0 so uninitExt does not try to close a camera that never
                // opened.
                if (status != MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                    m_hCamera = 0;
                    CameraCaller.LastError = "打开相机失败,检查相机接线是否松开.";
                    return false;
                }

                //获取相机特性描述
                status = MVSDK.MvApi.CameraGetCapability(m_hCamera, out tCameraCapability);
                // Sized for the largest 24-bit frame plus slack, e.g. 2448 x 2048 x 3 + 1024 =
                // 15,041,536 bytes, so any ROI fits; the callback writes processed frames here.
                m_ImageBuffer = Marshal.AllocHGlobal(this.tCameraCapability.sResolutionRange.iWidthMax * this.tCameraCapability.sResolutionRange.iHeightMax * 3 + 1024);

                if (status == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                    m_nWidth = (uint)this.tCameraCapability.sResolutionRange.iWidthMax;
                    m_nHeight = (uint)this.tCameraCapability.sResolutionRange.iHeightMax;
                    // 黑白和彩色相机都输出8位灰度, 回调只拷贝8位灰度图
                    MVSDK.MvApi.CameraSetIspOutFormat(m_hCamera, (uint)MVSDK.emSdkFrameFormat.CAMERA_MEDIA_TYPE_MONO8);

                    // 设置抓图回调函数
                    m_CaptureCallback = new MVSDK.CAMERA_SNAP_PROC(ImageCaptureCallback);
                    // After this call frames arrive on an SDK thread through ImageCaptureCallback.
                    MVSDK.MvApi.CameraSetCallbackFunction(m_hCamera, m_CaptureCallback, m_iCaptureCallbackCtx, ref pCaptureCallback);

                }
                // Applies Params to the camera and reads back the real resolution, which sets the
                // frame size the callback and fetchImageExt use.
                updateCameraSetting();
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on the SDK's thread once per frame: processes the raw frame into m_ImageBuffer,
        /// repacks it into 4-byte-aligned rows, publishes it and wakes a waiting fetchImageExt.
        /// </summary>
        public unsafe void ImageCaptureCallback(int hCamera, IntPtr pFrameBuffer, ref MVSDK.tSdkFrameHead pFrameHead, IntPtr pContext)
        {
            //ISP处理图像，在ISP裸实现中，颜色格式为BGR 24 Bits, 图像是不显示的 
            MVSDK.MvApi.CameraImageProcess(hCamera, pFrameBuffer, m_ImageBuffer, ref pFrameHead);

            //裸实现叠加抓图
            MVSDK.MvApi.CameraImageOverlay(hCamera, m_ImageBuffer, ref pFrameHead);

            //把图像缓冲区的数据显示到句柄窗口
            MVSDK.MvApi.CameraDisplayRGB24(hCamera, m_ImageBuffer, ref pFrameHead);

            m_tFrameHead = pFrameHead;
            m_pcCurFmt = PixelFormat.Format8bppIndexed;
            m_GrabTime = DateTime.Now;
            // Rounds the width up to a multiple of 4 to match an 8bpp Bitmap stride: width 1281
            // gives (1284 >> 2) << 2 = 1284, width 1280 stays 1280.
            int tmpLen = (int)(m_nWidth + 3) >> 2 << 2;
            // Buffers only grow; a smaller ROI keeps the larger allocation, and all three are
            // replaced together so they always share m_nCurBmpLen.
            if (tmpLen * m_nHeight > m_nCurBmpLen)
            {
                lock (m_pcLockerForBmp)
                {
                    if (m_pcCurBmp != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(m_pcCurBmp);
                        Marshal.FreeHGlobal(m_pcCurBmpTmp);
                        Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                    }
                    m_nCurBmpLen = tmpLen * (int)m_nHeight;
                    m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                    m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                    m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                }
            }

            byte* byBuffer = (byte*)m_ImageBuffer.ToPointer();
            // m_pcCurBmpTmp is only written by this thread, so it is filled outside the lock.
            // After the swap below it becomes m_pcCurBmp.
            // Each packed row of width bytes goes into its padded row of tmpLen bytes.
            for (int y = 0; y < m_nHeight; y++)
                memcpy(m_pcCurBmpTmp + y * tmpLen, new IntPtr(byBuffer + y * m_nWidth), m_nWidth);

            lock (m_pcLockerForBmp)
            {
                IntPtr p = m_pcCurBmpTmp;
                m_pcCurBmpTmp = m_pcCurBmp;
                m_pcCurBmp = p;
            }
            // Auto-reset event, so one fetchImageExt wait is released per signal even if several
            // frames arrived.
            m_pcImgEvent.Set();
        }

        /// <summary>
        /// Releases the frame buffers first, then closes the camera if one is open.
        /// </summary>
        protected override void uninitExt()
        {
            lock (m_pcLockerForBmp)
            {
                if (m_pcCurBmp != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_pcCurBmp);
                    Marshal.FreeHGlobal(m_pcCurBmpTmp);
                    Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                }
                m_pcCurBmp = IntPtr.Zero;
                m_pcCurBmpTmp = IntPtr.Zero;
                m_pcCurBmpTmp1 = IntPtr.Zero;
                m_nCurBmpLen = 0;
            }

            // Without an open camera there is nothing to stop, and m_ImageBuffer is left as is.
            if (m_hCamera == 0)
                return;
            try
            {
                stop();
                //相机反初始化。释放资源。
                MVSDK.MvApi.CameraUnInit(m_hCamera);
                m_hCamera = 0;
                // Freed only after CameraUnInit, since until then the callback may still write
                // into this buffer.
                Marshal.FreeHGlobal(m_ImageBuffer);
                m_ImageBuffer = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
        }

        /// <summary>
        /// Starts streaming; fails with LastError when the camera is not initialised.
        /// </summary>
        protected override bool startEx()
        {
            if (!Inited)
            {
                LastError = "相机未初始化";
                return false;
            }

            try
            {
                // On failure the user also gets a message box, and the method returns false.
                if (MVSDK.MvApi.CameraPlay(m_hCamera) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                }
                else
                {
                    MessageBox.Show("运行相机失败！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return true;
        }

        /// <summary>
        /// Stops streaming; reports success when the camera was never initialised.
        /// </summary>
        protected override bool stopEx()
        {
            if (!Inited)
                return true;
            try
            {
                MVSDK.MvApi.CameraStop(m_hCamera);
                // Clears a frame signalled before the stop so the next fetch after a restart does
                // not return an old frame at once.
                m_pcImgEvent.Reset();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return true;
        }

        /// <summary>
        /// Fires one software trigger; returns false when not started or when the SDK call fails.
        /// </summary>
        public override bool trigger()
        {
            if (!Started)
                return false;

            try
            {
                // Reset before triggering so the following fetch waits for the frame this trigger
                // produces rather than one already signalled.
                m_pcImgEvent.Reset();
                if (MVSDK.MvApi.CameraSoftTrigger(m_hCamera) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// GPIO is not offered by this backend; all three GPIO methods return false.
        /// </summary>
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

        /// <summary>
        /// Waits up to nFetchTimeOutMS for a frame and copies it into pcBmp, reusing the caller's
        /// Bitmap when its size and format still match.
        /// </summary>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            if (m_nWidth <= 0 || m_nHeight == 0)
            {
                LastError = "相机分辨率不能为0";
                return false;
            }

            bool bRet = true;
            // The event is set once per callback, so each successful wait consumes one published
            // frame.
            if (m_pcImgEvent.WaitOne((int)nFetchTimeOutMS))
            {
                if (pcBmp != null)
                {
                    // A Bitmap of another size or format is disposed and replaced, so the caller's
                    // reference may change.
                    if (!(pcBmp.Width == m_nWidth && pcBmp.Height == m_nHeight)
                        || pcBmp.PixelFormat != m_pcCurFmt)
                    {
                        pcBmp.Dispose();
                        pcBmp = null;
                    }
                }

                if (pcBmp == null)
                {
                    // The grayscale palette maps index i to RGB(i, i, i), so raw 8-bit values
                    // display as gray levels.
                    pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, m_pcCurFmt);
                    if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        ColorPalette p = pcBmp.Palette;
                        for (int i = 0; i < p.Entries.Length; i++)
                        {
                            p.Entries[i] = Color.FromArgb(i, i, i);
                        }
                        pcBmp.Palette = p;
                    }
                }
                BitmapData bmpData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // The newest frame is taken into m_pcCurBmpTmp1, which the callback never writes,
                // and copied under the same lock, so a callback regrowing the buffers cannot free
                // it meanwhile. m_pcCurBmp now holds the previous read
                // buffer until the callback swaps in a new frame.
                lock (m_pcLockerForBmp)
                {
                    IntPtr p = m_pcCurBmp;
                    m_pcCurBmp = m_pcCurBmpTmp1;
                    m_pcCurBmpTmp1 = p;
                    memcpy(bmpData.Scan0, m_pcCurBmpTmp1, (uint)(bmpData.Stride * bmpData.Height));
                }
                pcBmp.UnlockBits(bmpData);
                // Flipping runs on the managed Bitmap after the copy, leaving the native buffers
                // in camera orientation.
                if (Params.m_bFlipH || Params.m_bFlipV)
                {
                    PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
                }
                // Counts successful fetches, not camera frames; frames that arrive between fetches
                // are skipped.
                nFrameIndex++;
                pcBmp.Tag = m_GrabTime;
            }
            else
            {
                LastError = "取图超时";
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Opens the settings dialog, starting the camera temporarily if needed, and restores the
        /// previous camera state afterwards.
        /// </summary>
        public override void showConfigWindow()
        {
            bool bStarted = Started;

            if (!bStarted)
            {
                init();
                if (!Inited)
                {
                    MessageBox.Show(LastError);
                    return;
                }
                start(null, 1000);
                if (!Started)
                {
                    MessageBox.Show(LastError);
                    uninit();
                    return;
                }
            }

            // Snapshot of the current parameters so Cancel can restore them; the dialog edits
            // Params directly.
            CameraParams pcParamCache = new CameraParams();
            pcParamCache.m_afGamma[0] = Params.m_afGamma[0];
            pcParamCache.m_afGamma[1] = Params.m_afGamma[1];
            pcParamCache.m_afGamma[2] = Params.m_afGamma[2];
            pcParamCache.m_afWhiteBalance[0] = Params.m_afWhiteBalance[0];
            pcParamCache.m_afWhiteBalance[1] = Params.m_afWhiteBalance[1];
            pcParamCache.m_afWhiteBalance[2] = Params.m_afWhiteBalance[2];
            pcParamCache.m_bTrigger = Params.m_bTrigger;
            pcParamCache.m_nExposureUs = Params.m_nExposureUs;
            pcParamCache.m_fGain = Params.m_fGain;
            pcParamCache.m_fBlackLevel = Params.m_fBlackLevel;
            pcParamCache.m_nTriggerDelayUs = Params.m_nTriggerDelayUs;
            pcParamCache.m_strPixFmt = Params.m_strPixFmt;
            pcParamCache.m_strTriggerSource = Params.m_strTriggerSource;
            pcParamCache.m_strWhiteBalanceAuto = Params.m_strWhiteBalanceAuto;
            pcParamCache.m_nBinningHer = Params.m_nBinningHer;
            pcParamCache.m_nBinningVer = Params.m_nBinningVer;


            frmConfig pcFrmConfig = new frmConfig(this);
            // OK persists the edited parameters under this camera's ID.
            if (pcFrmConfig.ShowDialog() == DialogResult.OK)
            {
                StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
            else
            {
                // On Cancel the snapshot is copied back and pushed to the camera with storeParam.
                Params.m_afGamma[0] = pcParamCache.m_afGamma[0];
                Params.m_afGamma[1] = pcParamCache.m_afGamma[1];
                Params.m_afGamma[2] = pcParamCache.m_afGamma[2];
                Params.m_afWhiteBalance[0] = pcParamCache.m_afWhiteBalance[0];
                Params.m_afWhiteBalance[1] = pcParamCache.m_afWhiteBalance[1];
                Params.m_afWhiteBalance[2] = pcParamCache.m_afWhiteBalance[2];
                Params.m_bTrigger = pcParamCache.m_bTrigger;
                Params.m_nExposureUs = pcParamCache.m_nExposureUs;
                Params.m_fGain = pcParamCache.m_fGain;
                Params.m_fBlackLevel = pcParamCache.m_fBlackLevel;
                Params.m_nTriggerDelayUs = pcParamCache.m_nTriggerDelayUs;
                Params.m_strPixFmt = pcParamCache.m_strPixFmt;
                Params.m_strTriggerSource = pcParamCache.m_strTriggerSource;
                Params.m_strWhiteBalanceAuto = pcParamCache.m_strWhiteBalanceAuto;
                Params.m_nBinningHer = pcParamCache.m_nBinningHer;
                Params.m_nBinningVer = pcParamCache.m_nBinningVer;


                storeParam();
            }
            // A camera that was running before stays running; one started only for the dialog is
            // stopped and uninitialised.
            if (bStarted)
            {
                start(null, 1000);
            }
            else
            {
                stop();
                uninit();
            }

            // Rectification is switched on only when the Rectify instance for this ID holds a
            // rectify string.
            if (SysaLix.Rectify.Rectify.getInstance(string2int(ID)).HaveRectifyString)
                m_bRectify = true;
            else
                m_bRectify = false;
        }

        /// <summary>
        /// Persists Params under this camera's ID without touching the camera.
        /// </summary>
        public override void saveSetting()
        {
            SysaLix.Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
        }

        /// <summary>
        /// These three lists are not offered by this backend and return null.
        /// </summary>
        public override string[] getFormatSupported()
        {
            return null;
        }
        public override string[] getTriggerSourceSupported()
        {
            return null;
        }
        public override string[] getWhiteBalanceModeSupported()
        {
            return null;
        }
        /// <summary>
        /// Reapplies Params to the camera; storeParam also reads back the accepted values.
        /// </summary>
        public override void updateCameraSetting()
        {
            storeParam();
        }

        //保存参数到相机
        public void storeParam()
        {

            // Only "Line0" selects hardware trigger; "Software" and any other value select
            // software trigger.
            switch (Params.m_strTriggerSource)
            {
                case "Software":
                    MVSDK.MvApi.CameraSetTriggerMode(m_hCamera, (int)MVSDK.emSdkSnapMode.SOFT_TRIGGER);
                    break;
                case "Line0":
                    MVSDK.MvApi.CameraSetTriggerMode(m_hCamera, (int)MVSDK.emSdkSnapMode.HARD_TRIGGER);
                    break;
                default:
                    MVSDK.MvApi.CameraSetTriggerMode(m_hCamera, (int)MVSDK.emSdkSnapMode.SOFT_TRIGGER);
                    break;
            }
            MVSDK.MvApi.CameraSetTriggerDelayTime(m_hCamera, (uint)Params.m_nTriggerDelayUs);

            MVSDK.tSdkExpose mtSdkExpose = this.tCameraCapability.sExposeDesc;

            // The cast truncates toward zero before clamping: a gain of 3.9 becomes 3, then is
            // raised to uiAnalogGainMin if below it.
            uint nAnalogGain = (uint)Params.m_fGain;
            if (nAnalogGain < mtSdkExpose.uiAnalogGainMin)
                nAnalogGain = mtSdkExpose.uiAnalogGainMin;
            if (nAnalogGain > mtSdkExpose.uiAnalogGainMax)
                nAnalogGain = mtSdkExpose.uiAnalogGainMax;
            MVSDK.MvApi.CameraSetAnalogGain(m_hCamera, (int)nAnalogGain);
            // Exposure is set only if auto exposure could be switched off; otherwise the camera
            // keeps its own exposure.
            if (MVSDK.MvApi.CameraSetAeState(m_hCamera, 0) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                MVSDK.tSdkExpose tExpose = this.tCameraCapability.sExposeDesc;
                //曝光时间 设置范围为 pCameraInfo->sExposeDesc.uiExposeTimeMin 到 pCameraInfo->sExposeDesc.uiExposeTimeMax
                double uSecExposureTime = Params.m_nExposureUs;
                if (uSecExposureTime < tExpose.uiExposeTimeMin)
                    uSecExposureTime = tExpose.uiExposeTimeMin;
                if (uSecExposureTime > tExpose.uiExposeTimeMax)
                    uSecExposureTime = tExpose.uiExposeTimeMax;
                MVSDK.MvApi.CameraSetExposureTime(m_hCamera, uSecExposureTime);
            }
            // An empty or non-positive ROI means full sensor; otherwise each ROI field is clamped
            // into the capability range.
            MVSDK.tSdkResolutionRange tResolutionRange = this.tCameraCapability.sResolutionRange;
            //写入参数后加载参数
            if (Params.m_pcROI.Width <= 0 || Params.m_pcROI.Height <= 0)
            {
                MVSDK.tSdkImageResolution tSdkImageResolution = new MVSDK.tSdkImageResolution()
                {
                    iWidth = tResolutionRange.iWidthMax,
                    iHeight = tResolutionRange.iHeightMax,
                    iHOffsetFOV = 0,
                    iVOffsetFOV = 0
                };
                MVSDK.MvApi.CameraSetImageResolution(m_hCamera, ref tSdkImageResolution);
            }
            else
            {
                // With a 640 minimum and 2448 maximum width, a width of 100 becomes 640 and 5000
                // becomes 2448; offsets are only kept within the full sensor size.
                if (Params.m_pcROI.Width < tResolutionRange.iWidthMin)
                    Params.m_pcROI.Width = tResolutionRange.iWidthMin;
                if (Params.m_pcROI.Width > tResolutionRange.iWidthMax)
                    Params.m_pcROI.Width = tResolutionRange.iWidthMax;
                if (Params.m_pcROI.Height < tResolutionRange.iHeightMin)
                    Params.m_pcROI.Height = tResolutionRange.iHeightMin;
                if (Params.m_pcROI.Height > tResolutionRange.iHeightMax)
                    Params.m_pcROI.Height = tResolutionRange.iHeightMax;
                if (Params.m_pcROI.X < 0)
                    Params.m_pcROI.X = 0;
                if (Params.m_pcROI.X > tResolutionRange.iWidthMax)
                    Params.m_pcROI.X = tResolutionRange.iWidthMax;
                if (Params.m_pcROI.Y < 0)
                    Params.m_pcROI.Y = 0;
                if (Params.m_pcROI.Y > tResolutionRange.iHeightMax)
                    Params.m_pcROI.Y = tResolutionRange.iHeightMax;


                MVSDK.tSdkImageResolution tSdkImageResolution = new MVSDK.tSdkImageResolution()
                {
                    iIndex = 0xff,                    //自定义分辨率模式
                    iWidth = Params.m_pcROI.Width,                 //预览分辨率的宽度
                    iHeight = Params.m_pcROI.Height,                //预览分辨率的高度
                    iWidthFOV = Params.m_pcROI.Width,              //预览分辨率对应传感器上的裁剪宽度  
                    iHeightFOV = Params.m_pcROI.Height,             //预览分辨率对应传感器上的裁剪高度
                    iHOffsetFOV = Params.m_pcROI.X,              //预览分辨率对应传感器上的裁剪起始列
                    iVOffsetFOV = Params.m_pcROI.Y               //预览分辨率对应传感器上的裁剪起始行
                };
                MVSDK.MvApi.CameraSetImageResolution(m_hCamera, ref tSdkImageResolution);

            }
            // Reading back replaces Params with what the camera accepted and updates
            // m_nWidth/m_nHeight for the next frames.
            loadParam();

        }
        /// <summary>
        /// Refreshes Params and the frame size from the camera; each field is updated only when its
        /// SDK read succeeds.
        /// </summary>
        public void loadParam()
        {

            int piMediaType = 0;
            if (MVSDK.MvApi.CameraGetMediaType(m_hCamera, ref piMediaType) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {

                int offset = 0;
                // The media type table is a native array, walked by adding one struct size per
                // entry until iMediaTypdeDesc entries are read.
                for (int i = 0; i < this.tCameraCapability.iMediaTypdeDesc; i++)
                {
                    MVSDK.tSdkMediaType tMediaType = (MVSDK.tSdkMediaType)(Marshal.PtrToStructure(IntPtr.Add(this.tCameraCapability.pMediaTypeDesc, offset), typeof(MVSDK.tSdkMediaType)));
                    offset += Marshal.SizeOf(tMediaType);
                    if (tMediaType.iIndex == piMediaType)
                    {
                        // The current format's description bytes become the pixel format string,
                        // decoded as ASCII.
                        Params.m_strPixFmt = System.Text.Encoding.ASCII.GetString(tMediaType.acDescription);
                    }
                }

            }

            //硬触发信号源
            int piModeSel = 0;
            if (MVSDK.MvApi.CameraGetTriggerMode(m_hCamera, ref piModeSel) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // Any mode other than hardware trigger is reported as "Software", mirroring
                // storeParam's mapping.
                switch (piModeSel)
                {
                    case (int)MVSDK.emSdkSnapMode.SOFT_TRIGGER:
                        Params.m_strTriggerSource = "Software";
                        break;
                    case (int)MVSDK.emSdkSnapMode.HARD_TRIGGER:
                        Params.m_strTriggerSource = "Line0";//暂时只支持HardTrigger 信号源，RIS模式
                        break;
                    default:
                        Params.m_strTriggerSource = "Software";
                        break;
                }
            }

            //触发延时us
            UInt32 delayTimeUs = 0;
            if (MVSDK.MvApi.CameraGetTriggerDelayTime(m_hCamera, ref delayTimeUs) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                Params.m_nTriggerDelayUs = (int)delayTimeUs;
            }

            //曝光多少us，最小值为 pCameraInfo->sExposeDesc.uiExposeTimeMin
            double uSecExposureTime = 0;
            if (MVSDK.MvApi.CameraGetExposureTime(m_hCamera, ref uSecExposureTime) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                Params.m_nExposureUs = (int)uSecExposureTime;
            }

            //获得模拟增益
            int analogGain = 0;
            if (MVSDK.MvApi.CameraGetAnalogGain(m_hCamera, ref analogGain) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // The integer gain is stored back as float, so a fractional gain set earlier reads
                // back as its truncated value.
                Params.m_fGain = analogGain;
            }

            MVSDK.tSdkImageResolution sImageSizeParam;
            if (MVSDK.MvApi.CameraGetImageResolution(m_hCamera, out sImageSizeParam) == MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // The accepted ROI size becomes the frame size for the callback buffers and for
                // fetchImageExt's Bitmap check.
                Params.m_pcROI.Width = sImageSizeParam.iWidth;
                m_nWidth = (uint)Params.m_pcROI.Width;
                Params.m_pcROI.Height = sImageSizeParam.iHeight;
                m_nHeight = (uint)Params.m_pcROI.Height;
                Params.m_pcROI.X = sImageSizeParam.iHOffsetFOV;
                Params.m_pcROI.Y = sImageSizeParam.iVOffsetFOV;
            }

        }



        /// <summary>
        /// Sets the rectification flag directly, outside the dialog path.
        /// </summary>
        public void setRectifyFlag(bool bVal)
        {
            m_bRectify = bVal;
        }
    }
}
