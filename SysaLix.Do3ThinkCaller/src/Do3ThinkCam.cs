/*
 * Drives a camera through the DVPCamera native API for the CameraCaller framework. initExt finds
 * the camera whose serial number matches the ID and opens it. storeParam and loadParam push the
 * Params settings to the device and read back what it accepted. startEx registers OnImageGrabbed
 * as the stream callback, which copies each frame into padded rows in unmanaged memory;
 * fetchImageExt waits for its signal and copies the newest frame into a Bitmap, with three equally
 * sized buffers rotating under one lock so the callback can write while a reader copies.
 * showConfigWindow opens a settings dialog, starting the camera for it if needed and restoring the
 * old settings on cancel.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Windows.Forms;
using System.Reflection;

using SysaLix.Rectify;
using Definer;
using SysaLix.MultiLanguage;
using PictureFormatTransformCaller;

using DVPCameraType;
using static DVPCameraType.DVPCamera;

namespace SysaLix.Do3ThinkCaller
{

    /// <summary>
    /// The frame size m_nWidth by m_nHeight is taken from the camera ROI; every incoming frame must
    /// match it, and every bitmap handed out has it.
    /// </summary>
    class Do3ThinkCam:CameraCaller 
    {
        /// <summary>
        /// Supplies the texts assigned to LastError and shown in message boxes, looked up by keys
        /// such as Do3ThinkCam.ErrOpenFail with an inline default text.
        /// </summary>
        private static LanguageManager languageManager = MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// Holds the callback delegate in a field so it stays reachable while the native library
        /// keeps a pointer to it; a delegate referenced only from native code could be collected by
        /// the garbage collector.
        /// </summary>
        private dvpStreamCallback _proc;
        private IntPtr _intProc;

        /// <summary>
        /// Binds the C runtime memcpy exported by ntdll, which copies _Size bytes from src to dest
        /// and returns dest; as with the standard memcpy, the two ranges must not overlap.
        /// </summary>
        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
        protected extern static IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        /// <summary>
        /// Sets the base-class rectify flag; showConfigWindow overwrites it later from the rectify
        /// data for this camera ID.
        /// </summary>
        public void setRectifyFlag(bool bVal)
        {
            m_bRectify = bVal;
        }
        /// <summary>
        /// Native camera handle, where 0 means no camera is open; the supported-list methods return
        /// empty arrays while it is 0.
        /// </summary>
        public uint _handle = 0;

        /// <summary>
        /// Auto-reset signal: OnImageGrabbed sets it after each stored frame and fetchImageExt
        /// waits on it and consumes it. trigger and stopEx reset it so that an older frame cannot
        /// satisfy the next wait.
        /// </summary>
        private AutoResetEvent m_pcImgEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards reallocation and the pointer swaps of the three frame buffers; the row copies
        /// themselves run outside it.
        /// </summary>
        private object m_pcLockerForBmp = new object();

        /// <summary>
        /// Newest complete frame; the callback swaps its finished buffer in here and fetchImageExt
        /// swaps it out.
        /// </summary>
        private IntPtr m_pcCurBmp = IntPtr.Zero;
        /// <summary>
        /// Set for each frame of the expected size as it arrives, and handed out as the bitmap Tag
        /// by fetchImageExt.
        /// </summary>
        private DateTime m_GrabTime = DateTime.Now;
        /// <summary>
        /// Buffer the callback writes the incoming frame into before swapping it with m_pcCurBmp.
        /// </summary>
        private IntPtr m_pcCurBmpTmp = IntPtr.Zero;

        /// <summary>
        /// Buffer fetchImageExt copies from after taking the newest frame out of m_pcCurBmp.
        /// </summary>
        private IntPtr m_pcCurBmpTmp1 = IntPtr.Zero;

        /// <summary>
        /// GDI+ pixel format of the last frame handled; fetchImageExt uses it to decide whether the
        /// caller's bitmap can be reused.
        /// </summary>
        private PixelFormat m_pcCurFmt = PixelFormat.Format8bppIndexed;

        /// <summary>
        /// Byte size shared by all three buffers; it grows when a frame needs more and is reset to
        /// 0 in uninitExt.
        /// </summary>
        private int m_nCurBmpLen = 0;

        /// <summary>
        /// The ID is the serial number that initExt compares against the enumerated cameras.
        /// </summary>
        public Do3ThinkCam(String strID)
        {
            m_strID = strID;
        }

        /// <summary>
        /// Asks the library whether the handle refers to a valid camera; any status other than OK
        /// counts as invalid.
        /// </summary>
        public bool IsValidHandle(uint handle)
        {
            bool bVal = false;
            dvpStatus status = dvpIsValid(handle, ref bVal);
            if (status == dvpStatus.DVP_STATUS_OK)
            {
                return bVal;
            }

            return false;
        }

        /// <summary>
        /// With no valid handle, this refreshes the device list and opens the camera whose serial
        /// number equals m_strID, by its friendly name. It then reads the ROI as the frame size and
        /// pushes the stored settings. With a valid handle it instead stops a running stream,
        /// closes the camera, clears the handle and still returns true.
        /// </summary>
        protected override bool initExt()
        {
            dvpStatus status;
            dvpCameraInfo pcCameraInfo = new dvpCameraInfo();
            bool bGet = false;
            if (!IsValidHandle(_handle))
            {
                uint nCount = 0;
                dvpCameraInfo pcInfo = new dvpCameraInfo();
                // dvpRefresh reports how many cameras exist; each index below that count is
                // queried with dvpEnum, and indexes whose query fails are skipped.
                status = dvpRefresh(ref nCount);
                if (status == dvpStatus.DVP_STATUS_OK)
                {
                    for (uint i = 0; i < nCount; i++)
                    {
                        status = dvpEnum(i, ref pcInfo);
                        if (status == dvpStatus.DVP_STATUS_OK)
                        {
                            if (m_strID.CompareTo(pcInfo.SerialNumber) == 0)
                            {
                                pcCameraInfo = pcInfo;
                                bGet = true;
                                break;
                            }
                        }
                    }
                }


                // Reached both when the refresh fails and when no serial number matches.
                if (!bGet)
                {
                    LastError = languageManager.GetValueOrDefault("Do3ThinkCam.ErrNoCamera", "未找到相机");
                    return false;
                }

                status = dvpOpenByName(pcCameraInfo.FriendlyName, dvpOpenMode.OPEN_NORMAL, ref _handle);
                if (status != dvpStatus.DVP_STATUS_OK)
                {
                    // Cleared so that later calls see no open camera.
                    _handle = 0;
                    LastError = languageManager.GetValueOrDefault("Do3ThinkCam.ErrOpenFail", "打开相机失败,检查相机接线是否松开.");
                    return false;
                }

                // The frame size starts as the current ROI; if the read fails, the previous size
                // is kept.
                dvpRegion pcRect = new dvpRegion();
                status = dvpGetRoi(_handle, ref pcRect);
                if (status == dvpStatus.DVP_STATUS_OK)
                {
                    m_nWidth = (uint)pcRect.W;
                    m_nHeight = (uint)pcRect.H;
                }

                // Applies Params to the device and reads the result back, which may change
                // m_nWidth and m_nHeight again.
                updateCameraSetting();
            }
            else
            {
                // The stream is stopped first if it is running, then the camera is closed.
                dvpStreamState pcState = dvpStreamState.STATE_STOPED;
                status = dvpGetStreamState(_handle, ref pcState);
                if (pcState == dvpStreamState.STATE_STARTED)
                {
                    status = dvpStop(_handle);
                }

                status = dvpClose(_handle);
                _handle = 0;
            }

            return true;
        }

        /// <summary>
        /// Frees the three frame buffers under the same lock that the swaps use, and zeros the
        /// pointers and the length so the next frame allocates them again. The buffers are
        /// allocated together, so checking m_pcCurBmp stands for all three.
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

            // The buffers are released even when no camera is open; only the device part needs a
            // handle.
            if (_handle == 0) return;
            try
            {
                stop();
                dvpClose(_handle);
                _handle = 0;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
        }

        /// <summary>
        /// Requires init to have succeeded. Registers OnImageGrabbed for frames delivered on the
        /// library's frame thread, with no context pointer, then starts streaming. A failed start
        /// shows a message box and returns false.
        /// </summary>
        protected override bool startEx()
        {
            if (!Inited)
            {
                LastError = languageManager.GetValueOrDefault("Do3ThinkCam.ErrInit", "相机未初始化");
                return false;
            }

            try
            {
                _proc = OnImageGrabbed;
                _intProc = Marshal.GetFunctionPointerForDelegate(_proc);
                dvpRegisterStreamCallback(_handle, _proc, dvpStreamEvent.STREAM_EVENT_FRAME_THREAD, IntPtr.Zero);

                if (dvpStart(_handle) != dvpStatus.DVP_STATUS_OK)
                {
                    MessageBox.Show(languageManager.GetValueOrDefault("Do3ThinkCam.ErrRun", "运行相机失败！"));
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
        /// Runs on the library's frame thread for each frame. Frames whose size differs from
        /// m_nWidth by m_nHeight, or whose format is neither mono nor RGB24, are dropped with
        /// LastError set. An accepted frame is copied row by row into m_pcCurBmpTmp, swapped into
        /// m_pcCurBmp, and the event is signalled. Every path returns 0.
        /// </summary>
        unsafe int OnImageGrabbed(uint handle, dvpStreamEvent _event, IntPtr pcontext, ref dvpFrame refframe, IntPtr pbuffer)
        {
            if (m_nWidth != refframe.iWidth || m_nHeight != refframe.iHeight)
            {
                LastError = string.Format("帧中图像大小({0},{1})和所设图像大小({2},{3})不符.", refframe.iWidth, refframe.iHeight, m_nWidth, m_nHeight);
                return 0;
            }

            // The format defaults to 8bpp before each frame; an unhandled frame format is dropped
            // with LastError set, like a frame of the wrong size.
            m_pcCurFmt = PixelFormat.Format8bppIndexed;
            m_GrabTime = DateTime.Now;
            switch (refframe.format)
            {
                case dvpImageFormat.FORMAT_MONO:
                    {
                        // Rows are padded to a multiple of 4 bytes to match the stride GDI+ uses:
                        // width 1281 gives 1284 >> 2 << 2 = 1284, while width 1280 stays 1280.
                        int nlen = (int)(((m_nWidth + 3) >> 2 << 2));
                        // Buffers are reallocated only when the padded frame needs more bytes than
                        // they hold, and smaller frames reuse them; the product is computed as
                        // long for this comparison.
                        if (((long)nlen * m_nHeight) > m_nCurBmpLen)
                        {
                            lock (m_pcLockerForBmp)
                            {
                                // All three buffers are replaced together so they keep one common
                                // length; their earlier contents are discarded.
                                if (m_pcCurBmp != IntPtr.Zero)
                                {
                                    Marshal.FreeHGlobal(m_pcCurBmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                                }
                                m_nCurBmpLen = nlen * (int)m_nHeight;
                                m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                            }
                        }
                        byte* pcBuf = (byte*)pbuffer.ToPointer();
                        // Each unpadded row of width bytes goes into its padded row of nlen bytes.
                        for (int y = 0; y < m_nHeight; y++)
                            memcpy(m_pcCurBmpTmp + y * nlen, new IntPtr(pcBuf + y * m_nWidth), m_nWidth);
                    }
                    break;
                case dvpImageFormat.FORMAT_RGB24:
                    {
                        m_pcCurFmt = PixelFormat.Format24bppRgb;
                        // RGB24 rows take 3 bytes per pixel, padded to a multiple of 4: width 1281
                        // gives 3843 bytes, rounded up to 3844.
                        int nlen = (int)(((m_nWidth * 3) + 3) >> 2 << 2);
                        if ((long)nlen * m_nHeight > m_nCurBmpLen)
                        {
                            lock (m_pcLockerForBmp)
                            {
                                if (m_pcCurBmp != IntPtr.Zero)
                                {
                                    Marshal.FreeHGlobal(m_pcCurBmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                                }

                                m_nCurBmpLen = (int)(nlen * m_nHeight);
                                m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                            }
                        }

                        byte* pcBuf = (byte*)pbuffer.ToPointer();
                        // Source rows are packed at width times 3 bytes; each one goes into its
                        // padded destination row.
                        for (int y = 0; y < m_nHeight; y++)
                            memcpy(m_pcCurBmpTmp + y * nlen, new IntPtr(pcBuf + y * m_nWidth * 3), m_nWidth * 3);
                    }
                    break;
                default:
                    LastError = "不支持的像素格式.";
                    return 0;
            }
            // Publishes the frame: the buffer just written becomes m_pcCurBmp, and the former
            // newest frame becomes the next write target. If no fetch happened in between, that
            // older frame is overwritten by the next one.
            lock (m_pcLockerForBmp)
            {
                IntPtr pcTmp = m_pcCurBmpTmp; m_pcCurBmpTmp = m_pcCurBmp; m_pcCurBmp = pcTmp;
            }

            m_pcImgEvent.Set();
            return 0;
        }

        /// <summary>
        /// Does nothing when the camera is not initialised. Otherwise it stops the stream and
        /// clears any pending frame signal, so the next fetch waits for a frame that arrives after
        /// a restart.
        /// </summary>
        protected override bool stopEx()
        {
            if (!Inited) return true;
            try
            {
                dvpStop(_handle);
                m_pcImgEvent.Reset();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return true;
        }

        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {
            IPAddress pcAddr = IPAddress.Parse(strAddress);
            uint nAddr = (uint)((ulong)IPAddress.NetworkToHostOrder(pcAddr.Address) >> 32);
            return false;
        }

        /// <summary>
        /// Reports no network settings: all three outputs are empty strings and the result is
        /// false.
        /// </summary>
        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";
            return false;
        }

        /// <summary>
        /// 掉线处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnConnectLoss(object sender, EventArgs e)
        {
            // Releases the buffers and closes the camera through uninit.
            uninit();
        }

        public override bool trigger()
        {
            // Works only while streaming. The pending signal is cleared before the software
            // trigger fires, so a following fetch waits for a frame signalled after this call.
            // Returns true only when the library accepts the trigger.
            if (!Started) return false;
            try
            {
                m_pcImgEvent.Reset();
                if (dvpTriggerFire(_handle) == dvpStatus.DVP_STATUS_OK)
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
        /// 获得图片
        /// </summary>
        /// <param name="pcBmp">位图，为空或格式不符时重新创建</param>
        /// <param name="nFetchTimeOutMS">取图超时毫秒数</param>
        /// <returns>成功返回真</returns>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            // m_nWidth is unsigned, so its test only catches 0.
            if (m_nWidth <= 0 || m_nHeight == 0)
            {
                LastError = languageManager.GetValueOrDefault("Do3ThinkCam.ErrNo0", "相机分辨率不能为0");
                return false;
            }
            bool bVal = true;
            // Blocks for up to the timeout; the auto-reset event lets one waiter consume each
            // frame signal.
            if (m_pcImgEvent.WaitOne((int)nFetchTimeOutMS))
            {
                if (pcBmp != null)
                {
                    // An existing bitmap is reused only when its size and pixel format match the
                    // current frame; otherwise it is disposed and replaced, which is why pcBmp is
                    // passed by ref.
                    if (pcBmp.Width != m_nWidth || pcBmp.Height != m_nHeight || pcBmp.PixelFormat != m_pcCurFmt)
                    {
                        pcBmp.Dispose();
                        pcBmp = null;
                    }
                }
                if (pcBmp == null)
                {
                    pcBmp = new Bitmap((int)(m_nWidth), (int)(m_nHeight), m_pcCurFmt);
                    // New 8bpp bitmaps get a grey ramp palette, with entry i mapped to RGB(i,i,i),
                    // so the mono bytes show as grey levels.
                    if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        ColorPalette pal = pcBmp.Palette;
                        for (int i = 0; i < pal.Entries.Length; i++)
                        {
                            pal.Entries[i] = Color.FromArgb(i, i, i);
                        }

                        pcBmp.Palette = pal;
                    }
                }
                // Locked in the bitmap's own format; its Stride is the 4-byte-aligned row length
                // that the callback also used, for example 1284 for an 8bpp width of 1281.
                BitmapData bitmapData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);

                lock (m_pcLockerForBmp)
                {
                    // Moves the newest frame into m_pcCurBmpTmp1 and leaves the previous read
                    // buffer in m_pcCurBmp. The copy below therefore reads a buffer the callback
                    // only reaches after a later fetch swaps it back.
                    IntPtr pcTmp = m_pcCurBmp; m_pcCurBmp = m_pcCurBmpTmp1; m_pcCurBmpTmp1 = pcTmp;
                }
                // Copies Stride times Height bytes, the whole padded image, in one call.
                IntPtr pcAddr = memcpy(bitmapData.Scan0, m_pcCurBmpTmp1, (uint)(bitmapData.Stride * bitmapData.Height));
                pcBmp.UnlockBits(bitmapData);

                // Flips are applied to the bitmap after copying, and only when either Params flag
                // is set.
                if (Params.m_bFlipH || Params.m_bFlipV)
                {
                    PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
                }
                // The caller's frame counter advances once per successful fetch, and the Tag
                // carries the frame's arrival time as a DateTime.
                nFrameIndex++;
                pcBmp.Tag = m_GrabTime;
            }
            else
            {
                LastError = languageManager.GetValueOrDefault("Do3ThinkCam.ErrOver", "取图超时");
                bVal = false;
            }
            return bVal;
        }

        public override void saveSetting()
        {
            // Persists the current Params as a string under this camera's ID.
            StaticDefine.setCameraSetting(m_strID, Params.toString());
        }

        public override void showConfigWindow()
        {
            // A camera that is not streaming is initialised and started for the dialog, and any
            // failure shows LastError. Params is copied field by field before the dialog opens. OK
            // saves Params; any other result copies the snapshot back and pushes it to the device
            // with storeParam. Afterwards a camera that was running is started again, one that was
            // not is stopped and released, and the rectify flag is set by whether rectify data
            // exists for the numeric form of the ID.
            bool bStarted = Started;
            if (!bStarted)
            {
                init(); if (!Inited)
                {
                    MessageBox.Show(LastError);
                    return;
                }

                start(null, 1000); if (!Started)
                {
                    MessageBox.Show(LastError);
                    uninit(); return;
                }
            }
            CameraParams pcParam = new CameraParams();
            //相机参数

            pcParam.m_afGamma[0] = Params.m_afGamma[0];
            pcParam.m_afGamma[1] = Params.m_afGamma[1];
            pcParam.m_afGamma[2] = Params.m_afGamma[2];

            pcParam.m_afWhiteBalance[0] = Params.m_afWhiteBalance[0];
            pcParam.m_afWhiteBalance[1] = Params.m_afWhiteBalance[1];
            pcParam.m_afWhiteBalance[2] = Params.m_afWhiteBalance[2];

            pcParam.m_bTrigger = Params.m_bTrigger;

            pcParam.m_nExposureUs = Params.m_nExposureUs;
            pcParam.m_fGain = Params.m_fGain;
            pcParam.m_fBlackLevel = Params.m_fBlackLevel;
            pcParam.m_nTriggerDelayUs = Params.m_nTriggerDelayUs;
            pcParam.m_strPixFmt = Params.m_strPixFmt;
            pcParam.m_strTriggerSource = Params.m_strTriggerSource;
            pcParam.m_strWhiteBalanceAuto = Params.m_strWhiteBalanceAuto;

            pcParam.m_nBinningHer = Params.m_nBinningHer;
            pcParam.m_nBinningVer = Params.m_nBinningVer;

            frmConfig pcFrm = new frmConfig(this);
            if (pcFrm.ShowDialog() == DialogResult.OK)
            {
                StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
            else
            {
                Params.m_afGamma[0] = pcParam.m_afGamma[0];
                Params.m_afGamma[1] = pcParam.m_afGamma[1];
                Params.m_afGamma[2] = pcParam.m_afGamma[2];

                Params.m_afWhiteBalance[0] = pcParam.m_afWhiteBalance[0];
                Params.m_afWhiteBalance[1] = pcParam.m_afWhiteBalance[1];
                Params.m_afWhiteBalance[2] = pcParam.m_afWhiteBalance[2];

                Params.m_bTrigger = pcParam.m_bTrigger;

                Params.m_nExposureUs = pcParam.m_nExposureUs;
                Params.m_fGain = pcParam.m_fGain;
                Params.m_fBlackLevel = pcParam.m_fBlackLevel;
                Params.m_nTriggerDelayUs = pcParam.m_nTriggerDelayUs;
                Params.m_strPixFmt = pcParam.m_strPixFmt;
                Params.m_strTriggerSource = pcParam.m_strTriggerSource;
                Params.m_strWhiteBalanceAuto = pcParam.m_strWhiteBalanceAuto;
                Params.m_nBinningHer = pcParam.m_nBinningHer;
                Params.m_nBinningVer = pcParam.m_nBinningVer;
                storeParam();
            }

            if (bStarted)
            {
                start(null, 1000);
            }
            else
            {
                stop();
                uninit();
            }
            if (Rectify.Rectify.getInstance(string2int(ID)).HaveRectifyString)
                m_bRectify = true;
            else
                m_bRectify = false;
        }

        /// <summary>
        /// getFormatSupported
        /// </summary>
        public override string[] getFormatSupported()
        {
            // Lists every name of dvpStreamFormat without querying the device; storeParam parses
            // these same names back with Enum.Parse.
            if (_handle == 0) return new string[] { };
            System.Collections.Generic.List<string> pcArray = new System.Collections.Generic.List<string>();
            pcArray.AddRange(Enum.GetNames(typeof(dvpStreamFormat)));
            return pcArray.ToArray();
        }

        /// <summary>
        /// getTriggerSourceSupported
        /// </summary>
        public override string[] getTriggerSourceSupported()
        {
            if (_handle == 0) return new string[] { };
            System.Collections.Generic.List<string> pcArray = new System.Collections.Generic.List<string>();
            // The TRIGGER_SOURCE_ prefix is removed here, as in loadParam, and storeParam adds it
            // back before parsing.
            pcArray.AddRange(Array.ConvertAll(Enum.GetNames(typeof(dvpTriggerSource)), strName => strName.Replace("TRIGGER_SOURCE_", "")));
            return pcArray.ToArray();
        }

        /// <summary>
        /// getWhiteBalanceModeSupported
        /// </summary>
        public override string[] getWhiteBalanceModeSupported()
        {
            if (_handle == 0) return new string[] { };
            System.Collections.Generic.List<string> pcArray = new System.Collections.Generic.List<string>();
            // The names are the dvpAwbOperation values that storeParam parses from
            // m_strWhiteBalanceAuto.
            pcArray.AddRange(Enum.GetNames(typeof(dvpAwbOperation)));
            return pcArray.ToArray();
        }

        public override void updateCameraSetting()
        {
            // Applying settings runs storeParam, which ends by reading everything back with
            // loadParam.
            storeParam();
        }

        /// <summary>
        /// Set GPIO Output
        /// </summary>
        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            // setGPIOOutput and the two GPIO readers below return true without touching the
            // camera, and the readers leave bTrue unchanged.
            return true;
        }

        /// <summary>
        /// Get GPIO Input Value
        /// </summary>
        public override bool getGPIOInput(int nPos, ref bool bTrue)
        {
            return true;
        }

        /// <summary>
        /// Get GPIO Output Value
        /// </summary>
        public override bool getGPIOOutput(int nPos, ref bool bTrue)
        {
            return true;
        }

        #region 设置相机参数
        
        /// <summary>
        /// Reads the device's current settings into Params and sets m_nWidth and m_nHeight from the
        /// ROI, so frames arriving afterwards are checked against that size. Each value is copied
        /// only when its query succeeds; otherwise the old Params value stays.
        /// </summary>
        public void loadParam()
        {
            dvpStreamFormat format = dvpStreamFormat.FORMAT_INVALID;
            if (dvpGetTargetFormat(_handle, ref format) == dvpStatus.DVP_STATUS_OK)
            {
                Params.m_strPixFmt = Enum.GetName(typeof(dvpStreamFormat), format);
            }


            bool bAuto = false;
            dvpAwbOperation op = dvpAwbOperation.AWB_OP_OFF;
            if (dvpGetAwbOperation(_handle, ref op) == dvpStatus.DVP_STATUS_OK)
            {
                Params.m_strWhiteBalanceAuto = Enum.GetName(typeof(dvpAwbOperation), op);
                if (op == dvpAwbOperation.AWB_OP_OFF) bAuto = true;
            }
            // Auto white balance is switched off while the RGB gains are read, and the earlier
            // mode is set again afterwards.
            if (op != dvpAwbOperation.AWB_OP_OFF) dvpSetAwbOperation(_handle, dvpAwbOperation.AWB_OP_OFF);
            string[] names = new string[] { "Red", "Green", "Blue" };
            if (dvpSetRgbGainState(_handle, true) == dvpStatus.DVP_STATUS_OK)
            {
                dvpGetRgbGain(_handle, ref Params.m_afWhiteBalance[0], ref Params.m_afWhiteBalance[1], ref Params.m_afWhiteBalance[2]);
            }
            if (op != dvpAwbOperation.AWB_OP_OFF) dvpSetAwbOperation(_handle, op);
            int nVal = 0;
            if (dvpGetGamma(_handle, ref nVal) == dvpStatus.DVP_STATUS_OK)
            {
                // Only the first gamma element is read back, as an integer.
                Params.m_afGamma[0] = nVal;
            }
            bool bTrigger = false;
            if (dvpGetTriggerState(_handle, ref bTrigger) == dvpStatus.DVP_STATUS_OK)
            {
                Params.m_bTrigger = bTrigger;
            }

            dvpTriggerSource pcVal = dvpTriggerSource.TRIGGER_SOURCE_SOFTWARE;
            if (dvpGetTriggerSource(_handle, ref pcVal) == dvpStatus.DVP_STATUS_OK)
            {
                Params.m_strTriggerSource = Enum.GetName(typeof(dvpTriggerSource), pcVal).Replace("TRIGGER_SOURCE_", "");
            }

            double dfVal = 0;
            if (dvpGetTriggerDelay(_handle, ref dfVal) == dvpStatus.DVP_STATUS_OK)
            {
                // Delay and exposure arrive as doubles and are truncated toward zero, so 1999.7
                // becomes 1999.
                Params.m_nTriggerDelayUs = (int)dfVal;
            }

            float fVal = 0;
            if (dvpGetAnalogGain(_handle, ref fVal) == dvpStatus.DVP_STATUS_OK)
            {
                Params.m_fGain = fVal;
            }

            fVal = 0;
            if (dvpGetBlackLevel(_handle, ref fVal) == dvpStatus.DVP_STATUS_OK)
            {
                Params.m_fBlackLevel = fVal;
            }

            dfVal = 0;
            if (dvpGetExposure(_handle, ref dfVal) == dvpStatus.DVP_STATUS_OK)
            {
                Params.m_nExposureUs = (int)dfVal;
            }

            dvpRegion pcRect = new dvpRegion();
            if (dvpGetRoi(_handle, ref pcRect) == dvpStatus.DVP_STATUS_OK)
            {
                // The ROI size read here becomes the frame size that OnImageGrabbed and
                // fetchImageExt work with.
                Params.m_pcROI.Width = pcRect.W;
                m_nWidth = (uint)Params.m_pcROI.Width;
                Params.m_pcROI.Height = pcRect.H;
                m_nHeight = (uint)Params.m_pcROI.Height;
            }
        }

        public void storeParam()
        {
            // Pushes Params to the device, clamping each numeric value to the range the device
            // reports and skipping a setting whose range query fails. Enum names are converted
            // with Enum.Parse, which throws on a name the enum lacks.
            if (!String.IsNullOrEmpty(Params.m_strPixFmt)) dvpSetTargetFormat(_handle, (dvpStreamFormat)Enum.Parse(typeof(dvpStreamFormat), Params.m_strPixFmt));

            // RGB gains are written only when the AWB mode is set successfully and that mode is
            // AWB_OP_OFF; in an automatic mode they are not written.
            if (Params.m_strWhiteBalanceAuto.Length > 0)
            {
                bool bAuto = true;
                string[] names = new string[] { "Red", "Green", "Blue" };

                if (dvpSetAwbOperation(_handle, (dvpAwbOperation)Enum.Parse(typeof(dvpAwbOperation), Params.m_strWhiteBalanceAuto)) == dvpStatus.DVP_STATUS_OK)
                {
                    if ((dvpAwbOperation)Enum.Parse(typeof(dvpAwbOperation), Params.m_strWhiteBalanceAuto) == dvpAwbOperation.AWB_OP_OFF)
                        bAuto = false;
                }
                if (!bAuto)
                {
                    names = new string[] { "Red", "Green", "Blue" };
                    if (dvpSetRgbGainState(_handle, true) == dvpStatus.DVP_STATUS_OK)
                    {
                        dvpSetRgbGain(_handle, Params.m_afWhiteBalance[0], Params.m_afWhiteBalance[1], Params.m_afWhiteBalance[2]);
                    }
                }
            }
            dvpIntDescr pcDesc = new dvpIntDescr();
            if (dvpGetGammaDescr(_handle, ref pcDesc) == dvpStatus.DVP_STATUS_OK)
            {
                // The float gamma is clamped to the integer range and then truncated; for example,
                // 2.7 with a range of 0 to 300 gives 2.
                float fVal = Params.m_afGamma[0];
                if (fVal < pcDesc.iMin) fVal = pcDesc.iMin;
                if (fVal > pcDesc.iMax) fVal = pcDesc.iMax;
                dvpSetGamma(_handle, (int)fVal);
            }

            // Trigger source and delay are written only when trigger mode is on; the stored source
            // name lacks the TRIGGER_SOURCE_ prefix, so it is added back before parsing.
            dvpSetTriggerState(_handle, Params.m_bTrigger);
            if (Params.m_bTrigger)
            {
                dvpSetTriggerSource(_handle, (dvpTriggerSource)Enum.Parse(typeof(dvpTriggerSource), "TRIGGER_SOURCE_" + Params.m_strTriggerSource));
                dvpDoubleDescr pcDescDelay = new dvpDoubleDescr();
                if (dvpGetTriggerDelayDescr(_handle, ref pcDescDelay) == dvpStatus.DVP_STATUS_OK)
                {
                    double dfVal = Params.m_nTriggerDelayUs;
                    if (dfVal < pcDescDelay.fMin) dfVal = pcDescDelay.fMin;
                    if (dfVal > pcDescDelay.fMax) dfVal = pcDescDelay.fMax;
                    dvpSetTriggerDelay(_handle, dfVal);
                }
            }


            dvpFloatDescr pcDescF = new dvpFloatDescr();
            if (dvpGetAnalogGainDescr(_handle, ref pcDescF) == dvpStatus.DVP_STATUS_OK)
            {
                float fVal = Params.m_fGain;
                if (fVal < pcDescF.fMin) fVal = pcDescF.fMin;
                if (fVal > pcDescF.fMax) fVal = pcDescF.fMax;
                dvpSetAnalogGain(_handle, fVal);
            }

            dvpFloatDescr pcDescBlackLevel = new dvpFloatDescr();
            if (dvpGetBlackLevelDescr(_handle, ref pcDescBlackLevel) == dvpStatus.DVP_STATUS_OK)
            {
                float fVal = Params.m_fBlackLevel;
                if (fVal < pcDescBlackLevel.fMin) fVal = pcDescBlackLevel.fMin;
                if (fVal > pcDescBlackLevel.fMax) fVal = pcDescBlackLevel.fMax;
                // Black level control is enabled before the value is written.
                dvpSetBlackLevelState(_handle, true);
                dvpSetBlackLevel(_handle, fVal);
            }

            dvpDoubleDescr pcDescD = new dvpDoubleDescr();
            if (dvpGetExposureDescr(_handle, ref pcDescD) == dvpStatus.DVP_STATUS_OK)
            {
                double dfVal = Params.m_nExposureUs;
                if (dfVal < pcDescD.fMin) dfVal = pcDescD.fMin;
                if (dfVal > pcDescD.fMax) dfVal = pcDescD.fMax;
                dvpSetExposure(_handle, dfVal);
            }


            dvpRegionDescr pcRegionDesc = new dvpRegionDescr();
            if (dvpGetRoiDescr(_handle, ref pcRegionDesc) == dvpStatus.DVP_STATUS_OK)
            {
                // A width or height of 0 or less selects the full maximum area at origin 0,0.
                if (Params.m_pcROI.Width <= 0 || Params.m_pcROI.Height <= 0)
                {
                    dvpRegion pcRegion = new dvpRegion() { X = 0, Y = 0, W = pcRegionDesc.iMaxW, H = pcRegionDesc.iMaxH };
                    dvpSetRoi(_handle, pcRegion);
                }
                else
                {
                    // Width and height are clamped to the range and then rounded down to the step;
                    // for example, width 1000 with step 16 gives 62 * 16 = 992.
                    if (Params.m_pcROI.Width < pcRegionDesc.iMinW) Params.m_pcROI.Width = pcRegionDesc.iMinW;
                    if (Params.m_pcROI.Width > pcRegionDesc.iMaxW) Params.m_pcROI.Width = pcRegionDesc.iMaxW;
                    Params.m_pcROI.Width = Params.m_pcROI.Width / pcRegionDesc.iStepW * pcRegionDesc.iStepW;
                    if (Params.m_pcROI.Height < pcRegionDesc.iMinH) Params.m_pcROI.Height = pcRegionDesc.iMinH;
                    if (Params.m_pcROI.Height > pcRegionDesc.iMaxH) Params.m_pcROI.Height = pcRegionDesc.iMaxH;
                    Params.m_pcROI.Height = Params.m_pcROI.Height / pcRegionDesc.iStepH * pcRegionDesc.iStepH;

                    // Offsets are clamped between 0 and the maximum size and are also rounded down
                    // to the step.
                    if (Params.m_pcROI.X < 0) Params.m_pcROI.X = 0;
                    if (Params.m_pcROI.X > pcRegionDesc.iMaxW) Params.m_pcROI.X = pcRegionDesc.iMaxW;
                    Params.m_pcROI.X = Params.m_pcROI.X / pcRegionDesc.iStepW * pcRegionDesc.iStepW;
                    if (Params.m_pcROI.Y < 0) Params.m_pcROI.Y = 0;
                    if (Params.m_pcROI.Y > pcRegionDesc.iMaxH) Params.m_pcROI.Y = pcRegionDesc.iMaxH;
                    Params.m_pcROI.Y = Params.m_pcROI.Y / pcRegionDesc.iStepH * pcRegionDesc.iStepH;
                    dvpRegion pcRegion = new dvpRegion() { X = Params.m_pcROI.X, Y = Params.m_pcROI.Y, W = Params.m_pcROI.Width, H = Params.m_pcROI.Height };

                    dvpSetRoi(_handle, pcRegion);
                }
            }

            // Reading back makes Params hold the values the device actually applied, including the
            // ROI size used as m_nWidth and m_nHeight.
            loadParam();
        }
        #endregion
    }
}
