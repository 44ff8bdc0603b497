/*
 * Drives one MvCamCtrl SDK camera, picked by serial number, through the init, start, trigger,
 * fetch, stop and uninit steps of CameraCaller. initExt opens the device and pushes Params to it
 * through storeParam, which writes every setting and then reads the results back with loadParam.
 * After startEx registers OnImageGrabbed, each frame the SDK delivers is converted into a padded
 * unmanaged buffer, swapped into m_pcCurBmp under m_pcLockerForBmp, and announced through
 * m_pcImgEvent. fetchImageExt waits on that event, swaps the newest buffer out and copies it into
 * a Bitmap, so three buffers rotate between the callback and the reader. showConfigWindow
 * snapshots Params around the settings dialog and writes the snapshot back when the dialog is
 * cancelled.
 */
using MvCamCtrl.NET;
using PictureFormatTransformCaller;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using HikVisionCameraCaller.Definer;
using SysaLix.MultiLanguage;
using Rectify = SysaLix.Rectify;

namespace HikVisionCameraCaller
{
    /// <summary>
    /// Implements the CameraCaller hooks for one device; Params, LastError, Inited, Started,
    /// m_bRectify, m_nWidth and m_nHeight are used here without being declared in this class, so
    /// they come from the base.
    /// </summary>
    internal class HikVisionCam : CameraCaller
    {
        /// <summary>
        /// Only records the serial number to match and creates the SDK handle object; the device is
        /// created and opened on that handle later, in initExt.
        /// </summary>
        public HikVisionCam(string strID)
        {
            m_strID = strID;
            m_pcDev = new MyCamera();
        }

        /// <summary>
        /// Raw block copy used for every row and frame copy between unmanaged buffers; the byte
        /// count is a 32-bit unsigned value.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        /// <summary>
        /// Sets m_bRectify directly; showConfigWindow overwrites it from the Rectify instance each
        /// time the dialog closes.
        /// </summary>
        public void setRectifyFlag(bool bVal)
        {
            m_bRectify = bVal;
        }

        /// <summary>
        /// SDK handle shared by every call here; initExt creates and opens the device on it, and
        /// GigeForceIP also creates and destroys a device on this same handle.
        /// </summary>
        internal MyCamera m_pcDev = null;
        /// <summary>
        /// Keeps the delegate handed to the SDK alive so the garbage collector cannot reclaim it
        /// while native code still calls it; it is created on the first startEx and reused after
        /// that.
        /// </summary>
        private MyCamera.cbOutputdelegate m_fnCamCB = null;
        /// <summary>
        /// Set by OnImageGrabbed after each published frame and consumed by fetchImageExt's
        /// WaitOne; because it resets automatically, several frames arriving between two fetches
        /// leave one signal, and that fetch takes only the newest.
        /// </summary>
        private AutoResetEvent m_pcImgEvent = new AutoResetEvent(false);

        /// <summary>
        /// Guards the three buffer pointers and m_nCurBmpLen whenever the frame callback,
        /// fetchImageExt or uninitExt swaps, frees or reallocates them.
        /// </summary>
        private object m_pcLockerForBmp = new object();
        /// <summary>
        /// Newest complete frame, already padded and converted; OnImageGrabbed swaps a filled
        /// m_pcCurBmpTmp into it and fetchImageExt swaps it out into m_pcCurBmpTmp1.
        /// </summary>
        private IntPtr m_pcCurBmp = IntPtr.Zero;
        /// <summary>
        /// Device timestamp of the last frame as scaled in OnImageGrabbed; fetchImageExt stores it
        /// in the returned bitmap's Tag.
        /// </summary>
        private long m_GrabTimeStamp = 0;

        /// <summary>
        /// Target the callback writes the next frame into, outside the lock, before swapping it
        /// with m_pcCurBmp.
        /// </summary>
        private IntPtr m_pcCurBmpTmp = IntPtr.Zero;
        /// <summary>
        /// Holds the frame last handed out by fetchImageExt; it becomes m_pcCurBmp again on the
        /// next fetch swap.
        /// </summary>
        private IntPtr m_pcCurBmpTmp1 = IntPtr.Zero;
        /// <summary>
        /// GDI+ pixel format of the last converted frame, chosen in OnImageGrabbed from the camera
        /// pixel type; fetchImageExt uses it to decide whether the caller's bitmap can be reused.
        /// </summary>
        private PixelFormat m_pcCurFmt = PixelFormat.Format8bppIndexed;
        /// <summary>
        /// Byte size of each of the three buffers. They only grow, so a smaller frame reuses the
        /// larger allocation, and a value of zero makes the next frame allocate.
        /// </summary>
        private int m_nCurBmpLen = 0;

        /// <summary>
        /// Divisor used to scale device timestamp ticks in OnImageGrabbed; while its nCurValue is
        /// zero or less, the timestamp is reported as 0.
        /// </summary>
        private MyCamera.MVCC_INTVALUE timeStampTicks = new MyCamera.MVCC_INTVALUE();

        /// <summary>
        /// Searches GigE and USB devices for the one whose serial number equals m_strID, creates
        /// and opens it, reads Width and Height, and writes three fixed feature values before
        /// pushing Params. It returns false with LastError set when no device matches or when
        /// create or open fails.
        /// </summary>
        protected override bool initExt()
        {
            MyCamera.MV_CC_DEVICE_INFO pcDevInfo = new MyCamera.MV_CC_DEVICE_INFO();
            bool bFind = false;
            MyCamera.MV_CC_DEVICE_INFO_LIST pcList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
            int i;

            // An enumeration result of 0 counts as success; on any other result the loop is
            // skipped and the method reports that no camera was found.
            if (0 == MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref pcList))
            {
                for (i = 0; i < (long)pcList.nDeviceNum; i++)
                {
                    // Each list entry is a native pointer, so it is marshalled into a managed
                    // device-info struct before its transport type is checked.
                    var mvcc_dev_info = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(pcList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));

                    if (mvcc_dev_info.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        // The transport-specific part of the device info arrives as a byte array,
                        // and its address is reinterpreted as the GigE or USB3 info struct to read
                        // the serial number.
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(mvcc_dev_info.SpecialInfo.stGigEInfo, 0);
                        MyCamera.MV_GIGE_DEVICE_INFO stGigEDeviceInfo = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        // The first exact serial match wins and ends the loop; devices of any
                        // other transport type are skipped.
                        if (m_strID.CompareTo(stGigEDeviceInfo.chSerialNumber) == 0)
                        {
                            pcDevInfo = mvcc_dev_info;
                            bFind = true;
                            break;
                        }
                    }
                    else if (mvcc_dev_info.nTLayerType == MyCamera.MV_USB_DEVICE)
                    {
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(mvcc_dev_info.SpecialInfo.stUsb3VInfo, 0);
                        MyCamera.MV_USB3_DEVICE_INFO stUsbDevInfo = (MyCamera.MV_USB3_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                        if (m_strID.CompareTo(stUsbDevInfo.chSerialNumber) == 0)
                        {
                            pcDevInfo = mvcc_dev_info;
                            bFind = true;
                            break;
                        }
                    }
                }
            }

            if (!bFind)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrNoCamera", "未找到相机");
                return false;
            }

            int n;

            // Creating and opening the device are separate SDK steps; a failed open destroys the
            // handle just created before returning.
            n = m_pcDev.MV_CC_CreateDevice_NET(ref pcDevInfo);
            if (n != MyCamera.MV_OK)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrInitFail", "相机初始化失败,检查相机是否存在或IP是否和网卡处于同一网段.");
                return false;
            }

            n = m_pcDev.MV_CC_OpenDevice_NET();
            if (n != MyCamera.MV_OK)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrOpenFail", "打开相机失败,检查IP是否和网卡处于同一网段.");
                m_pcDev.MV_CC_DestroyDevice_NET();
                return false;
            }

            // One struct serves both reads. If a read fails, m_nWidth or m_nHeight keeps its
            // earlier value, and storeParam rereads both anyway.
            MyCamera.MVCC_INTVALUE int_value = new MyCamera.MVCC_INTVALUE();
            n = m_pcDev.MV_CC_GetIntValue_NET("Width", ref int_value);
            if (n == MyCamera.MV_OK)
            {
                m_nWidth = int_value.nCurValue;
            }

            n = m_pcDev.MV_CC_GetIntValue_NET("Height", ref int_value);
            if (n == MyCamera.MV_OK)
            {
                m_nHeight = int_value.nCurValue;
            }

            // These three enum writes are not checked, and they run before updateCameraSetting
            // applies the saved Params.
            m_pcDev.MV_CC_SetEnumValue_NET("ExposureAuto", 0);
            m_pcDev.MV_CC_SetEnumValue_NET("AcquisitionBurstFrameCount", 1);
            m_pcDev.MV_CC_SetEnumValue_NET("AcquisitionMode", 2);

            // Runs storeParam, which writes Params to the device and then calls loadParam, so
            // Params, m_nWidth and m_nHeight match what the camera accepted before initExt returns
            // true.
            updateCameraSetting();
            return true;
        }

        /// <summary>
        /// Frees the frame buffers under the lock and zeroes their pointers and length so the next
        /// frame reallocates, then stops grabbing, closes and destroys the device; exceptions from
        /// those SDK calls go to LastError.
        /// </summary>
        protected override void uninitExt()
        {
            lock (m_pcLockerForBmp)
            {
                // The three buffers are always allocated and freed together, so checking
                // m_pcCurBmp alone covers all of them.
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

            // With no handle, only the buffers are released.
            if (m_pcDev == null) return;
            try
            {
                stop();
                m_pcDev.MV_CC_CloseDevice_NET();
                m_pcDev.MV_CC_DestroyDevice_NET();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
        }

        /// <summary>
        /// Registers OnImageGrabbed as the frame callback and starts grabbing; it fails early with
        /// LastError when init has not succeeded.
        /// </summary>
        protected override bool startEx()
        {
            if (!Inited)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrInit", "相机未初始化");
                return false;
            }

            try
            {
                // Registering before MV_CC_StartGrabbing_NET ensures the first frame already
                // reaches OnImageGrabbed.
                if (m_fnCamCB == null) m_fnCamCB = OnImageGrabbed;
                m_pcDev.MV_CC_RegisterImageCallBack_NET(m_fnCamCB, IntPtr.Zero);
                int nRet = m_pcDev.MV_CC_StartGrabbing_NET();
                if (nRet != MyCamera.MV_OK)
                {
                    // A failed start is reported in a message box, not through LastError.
                    MessageBox.Show(languageManager.GetValueOrDefault("HikVisionCam.ErrRun", "运行相机失败！"));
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
        /// Runs for each frame the SDK delivers. It rejects frames whose size differs from m_nWidth
        /// by m_nHeight, converts the data into m_pcCurBmpTmp in the layout a GDI+ bitmap of
        /// m_pcCurFmt expects, swaps that buffer into m_pcCurBmp and signals m_pcImgEvent.
        /// </summary>
        private void OnImageGrabbed(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO pFrameInfo, IntPtr pUser)
        {
            // The buffer sizes and row padding below are computed from m_nWidth and m_nHeight, so
            // a frame of another size is dropped without a signal and a waiting fetchImageExt
            // times out.
            if (pFrameInfo.nWidth != m_nWidth || pFrameInfo.nHeight != m_nHeight)
            {
                LastError = $"{languageManager.GetValueOrDefault("HikVisionCam.ErrDiff", "帧中图像大小和所设图像大小不符")}: ({pFrameInfo.nWidth},{pFrameInfo.nHeight}) ≠ ({m_nWidth},{m_nHeight})";
                return;
            }

            m_pcCurFmt = PixelFormat.Format8bppIndexed;

            // Joins the two 32-bit halves: high 1 and low 5 give 4294967301 ticks, and with a
            // divisor of 100000000 that scales to 4294967301000 / 100000000 = 42949. The
            // multiplication by 1000 exceeds the range of long once the tick count passes about
            // 9.2e15.
            long ticks = (((long)pFrameInfo.nDevTimeStampHigh) << 32) + pFrameInfo.nDevTimeStampLow;
            m_GrabTimeStamp = timeStampTicks.nCurValue <= 0 ? 0 : ticks * 1000 / timeStampTicks.nCurValue;
            if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8)
            {
                // Rows are padded to a multiple of four bytes, as GDI+ bitmap strides are; a width
                // of 1001 gives ((1001+3)>>2)<<2 = 1004 bytes per row.
                int nDstLength = (((int)m_nWidth + 3) >> 2) << 2;
                // All three buffers are grown together, and only when the padded frame is larger
                // than the current allocation; their old contents are discarded.
                if (nDstLength * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = nDstLength * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                    }
                }

                // Copies each unpadded source row of width bytes into its padded nDstLength row.
                for (int y = 0; y < m_nHeight; y++)
                    memcpy(m_pcCurBmpTmp + y * nDstLength, pData + y * (int)m_nWidth, m_nWidth);
            }
            else if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16)
            {
                // Mono10, Mono12 and Mono16 all become 16-bit grayscale with two bytes per pixel;
                // Mono16 is copied with no further conversion.
                m_pcCurFmt = PixelFormat.Format16bppGrayScale;
                // Shift binds more loosely than addition, so this is ((w*2+3)>>2)<<2: a width of
                // 1001 gives 2002 raw bytes, padded to 2004.
                int nDstLength = ((int)m_nWidth * 2 + 3 >> 2) << 2;
                if (nDstLength * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = nDstLength * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                    }
                }

                // The 10- and 12-bit formats are copied row by row into the padded 16-bit rows and
                // then widened in place. The Gray10/Gray12 calls rewrite the same buffer to 16-bit samples
                // using that padded row length.
                for (int y = 0; y < m_nHeight; y++)
                    memcpy(m_pcCurBmpTmp + y * nDstLength, pData + y * (int)m_nWidth * 2, m_nWidth * 2);
                if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10)
                {
                    PictureFormatTransform.Instance.Gray10_To_Gray16(m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight);
                }
                else if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12)
                {
                    PictureFormatTransform.Instance.Gray12_To_Gray16(m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight);
                }
            }
            else if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16)
            {
                // Bayer 10, 12 and 16-bit frames are not demosaiced; the raw mosaic is kept as a
                // 16-bit grayscale image and handled exactly like the Mono branch.
                m_pcCurFmt = PixelFormat.Format16bppGrayScale;
                int nDstLength = ((int)m_nWidth * 2 + 3 >> 2) << 2;
                if (nDstLength * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = nDstLength * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                    }
                }

                for (int y = 0; y < m_nHeight; y++)
                    memcpy(m_pcCurBmpTmp + y * nDstLength, pData + y * (int)m_nWidth * 2, m_nWidth * 2);

                // Only the bit depth picks the conversion: all four Bayer orders share the same
                // Gray10 or Gray12 call, and the 16-bit variants stay as copied.
                if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10)
                {
                    PictureFormatTransform.Instance.Gray10_To_Gray16(m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight);
                }
                else if (pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12 || pFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12)
                {
                    PictureFormatTransform.Instance.Gray12_To_Gray16(m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight);
                }
            }
            else
            {
                // Every other pixel type becomes 24-bit colour; any type not listed in the switch
                // below falls into its default case.
                m_pcCurFmt = PixelFormat.Format24bppRgb;
                // Three bytes per pixel, padded to four: a width of 1001 gives 3003 bytes, padded
                // to 3004.
                int nDstLength = (((int)m_nWidth * 3 + 3) >> 2) << 2;
                if (nDstLength * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = nDstLength * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal((IntPtr)m_nCurBmpLen);
                    }
                }

                switch (pFrameInfo.enPixelType)
                {
                    // GDI+ Format24bppRgb stores each pixel as blue, green, red in memory, so RGB8
                    // rows are copied and then passed through Exg_RB, while BGR8 rows are copied
                    // unchanged.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                        {
                            for (int y = 0; y < m_nHeight; y++)
                                memcpy(m_pcCurBmpTmp + y * nDstLength, pData + y * (int)m_nWidth * 3, m_nWidth * 3);
                            PictureFormatTransform.Instance.Exg_RB(m_pcCurBmpTmp, (int)m_nWidth, (int)m_nHeight);
                        }
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                        {
                            for (int y = 0; y < m_nHeight; y++)
                                memcpy(m_pcCurBmpTmp + y * nDstLength, pData + y * (int)m_nWidth * 3, m_nWidth * 3);
                        }
                        break;
                    // 8-bit Bayer frames are demosaiced straight from the SDK buffer, with a
                    // source row length of m_nWidth and a destination row length of nDstLength,
                    // using the three gamma values from Params.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.BayerGB, false, pData, (int)m_nWidth, m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2]);
                        }
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.BayerRG, false, pData, (int)m_nWidth, m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2]);
                        }
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.BayerGR, false, pData, (int)m_nWidth, m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2]);
                        }
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.BayerBG, false, pData, (int)m_nWidth, m_pcCurBmpTmp, nDstLength, (int)m_nWidth, (int)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2]);
                        }
                        break;
                    // Packed YUV422 is converted as UYVY directly from the SDK buffer into the
                    // padded colour rows.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed:
                        {
                            PictureFormatTransform.Instance.YUV422Packed_To_DIB(PictureFormatTransform.YUV422_Type.UYVY, pData, m_pcCurBmpTmp, (int)m_nWidth, (int)m_nHeight);
                        }
                        break;

                    // An unsupported type leaves m_pcCurBmp untouched and skips the signal, so
                    // fetchImageExt sees only a timeout while LastError names the format problem.
                    default:
                        LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrFormat", "不支持的像素格式.");
                        return;
                }
            }

            // Publishing is a pointer swap under the lock: the buffer just written becomes
            // m_pcCurBmp and the previous one becomes the next write target, so no pixel data is
            // copied here.
            lock (m_pcLockerForBmp)
            {
                IntPtr pcTmp = m_pcCurBmpTmp;
                m_pcCurBmpTmp = m_pcCurBmp;
                m_pcCurBmp = pcTmp;
            }

            // Signalling only after the swap ensures that a woken fetchImageExt finds the new
            // frame in m_pcCurBmp.
            m_pcImgEvent.Set();
        }

        /// <summary>
        /// Stops grabbing and clears any pending frame signal, so a later fetch cannot return a
        /// frame captured before the stop.
        /// </summary>
        protected override bool stopEx()
        {
            if (!Inited) return true;

            try
            {
                m_pcDev.MV_CC_StopGrabbing_NET();
                m_pcImgEvent.Reset();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }

            return true;
        }

        /// <summary>
        /// Sends the device timestamp reset command and returns the host's Environment.TickCount,
        /// in milliseconds since system start, as the moment of the reset; a return of 0 means the
        /// command failed.
        /// </summary>
        public long ResetTimeStamp()
        {
            if (m_pcDev.MV_CC_SetCommandValue_NET("GevTimestampControlReset") != MyCamera.MV_OK)
            {
                return 0;
            }

            return Environment.TickCount;
        }

        /// <summary>
        /// Finds the GigE device with the matching serial number and forces the given IPv4 address
        /// on it through a temporary device on m_pcDev; returns false when no GigE device matches
        /// or either SDK call fails.
        /// </summary>
        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {
            // IPAddress.Parse throws on text that is not an address, before any device is touched.
            IPAddress ipAddress = IPAddress.Parse(strAddress);
            uint nIP = (uint)(IPAddress.NetworkToHostOrder(ipAddress.Address) >> 32);

            MyCamera.MV_CC_DEVICE_INFO_LIST stDevList = new MyCamera.MV_CC_DEVICE_INFO_LIST();

            if (0 == MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref stDevList))
            {
                for (int i = 0; i < (long)stDevList.nDeviceNum; i++)
                {
                    var mvcc_dev_info = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDevList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));

                    if (mvcc_dev_info.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(mvcc_dev_info.SpecialInfo.stGigEInfo, 0);
                        MyCamera.MV_GIGE_DEVICE_INFO stGigEDeviceInfo = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        if (m_strID.CompareTo(stGigEDeviceInfo.chSerialNumber) == 0)
                        {
                            bool bRet = false;
                            if (MyCamera.MV_OK == m_pcDev.MV_CC_CreateDevice_NET(ref mvcc_dev_info))
                            {
                                if (MyCamera.MV_OK == m_pcDev.MV_GIGE_ForceIp_NET(nIP))
                                {
                                    bRet = true;
                                }
                                // The temporary device is destroyed whether or not the address
                                // change succeeded.
                                m_pcDev.MV_CC_DestroyDevice_NET();
                            }

                            return bRet;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the current IP address, subnet mask and default gateway of the GigE device with
        /// the matching serial number as dotted strings; when nothing matches, all three outputs
        /// stay empty and the result is false.
        /// </summary>
        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";

            MyCamera.MV_CC_DEVICE_INFO_LIST stDevList = new MyCamera.MV_CC_DEVICE_INFO_LIST();

            if (0 == MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref stDevList))
            {
                for (int i = 0; i < (long)stDevList.nDeviceNum; i++)
                {
                    var mvcc_dev_info = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDevList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));

                    if (mvcc_dev_info.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(mvcc_dev_info.SpecialInfo.stGigEInfo, 0);
                        MyCamera.MV_GIGE_DEVICE_INFO stGigEDeviceInfo = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        if (m_strID.CompareTo(stGigEDeviceInfo.chSerialNumber) == 0)
                        {
                            // The SDK holds addresses with the first octet most significant, while
                            // IPAddress(long) expects it in the lowest byte, so the value is
                            // byte-swapped: 0xC0A8010A becomes 0x0A01A8C0 and prints as
                            // 192.168.1.10.
                            IPAddress ipaddress = new IPAddress((uint)IPAddress.HostToNetworkOrder((Int32)(stGigEDeviceInfo.nCurrentIp)));
                            strAddress = ipaddress.ToString();

                            ipaddress = new IPAddress((uint)IPAddress.HostToNetworkOrder((int)stGigEDeviceInfo.nCurrentSubNetMask));
                            strSubNet = ipaddress.ToString();

                            var ip = IPAddress.HostToNetworkOrder((int)stGigEDeviceInfo.nDefultGateWay);
                            // Taken as unsigned, so a last octet of 128 or more stays positive.
                            ipaddress = new IPAddress((uint)ip);
                            strDefaultGateWay = ipaddress.ToString();

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Handles a connection-loss event by tearing the device down through the base uninit.
        /// </summary>
        private void OnConnectLoss(object sender, EventArgs e)
        {
            uninit();
        }

        /// <summary>
        /// Fires one software trigger; it needs the camera started and returns true only when the
        /// SDK accepts the command.
        /// </summary>
        public override bool trigger()
        {
            if (!Started) return false;
            try
            {
                // Clearing the signal before triggering makes the next fetchImageExt wait for a
                // frame that arrives after this call, instead of returning one that was already
                // pending.
                m_pcImgEvent.Reset();
                if (m_pcDev.MV_CC_SetCommandValue_NET("TriggerSoftware") == MyCamera.MV_OK)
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
        /// Waits up to nFetchTimeOutMS for a new frame and copies it into pcBmp, reusing the
        /// caller's bitmap when width, height and pixel format still match and replacing it
        /// otherwise. It then applies the configured flips, increments nFrameIndex and stores the
        /// timestamp in Tag.
        /// </summary>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            // Fails without waiting when a dimension is zero, since no Bitmap can be created with
            // that size.
            if (m_nWidth <= 0 || m_nHeight == 0)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrNo0", "相机分辨率不能为0");
                return false;
            }

            bool bRet = true;

            // On a timeout, pcBmp and nFrameIndex are left as they were.
            if (m_pcImgEvent.WaitOne((int)nFetchTimeOutMS))
            {
                if (pcBmp != null)
                {
                    // A size or format change, such as going from Mono8 to Mono12, disposes the
                    // caller's bitmap and replaces it, so callers must use the returned reference.
                    if (pcBmp.Width != m_nWidth || pcBmp.Height != m_nHeight || pcBmp.PixelFormat != m_pcCurFmt)
                    {
                        pcBmp.Dispose();
                        pcBmp = null;
                    }
                }

                if (pcBmp == null)
                {
                    pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, m_pcCurFmt);
                    // A new 8-bit indexed bitmap gets a linear gray palette so that index i shows
                    // as gray level i.
                    if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        ColorPalette pcPal = pcBmp.Palette;
                        for (int i = 0; i < pcPal.Entries.Length; i++)
                        {
                            pcPal.Entries[i] = Color.FromArgb(i, i, i);
                        }
                        pcBmp.Palette = pcPal;
                    }
                }

                // Locking the whole bitmap gives a Scan0 whose stride, padded to four bytes,
                // equals the nDstLength used in OnImageGrabbed, so a single copy of Stride times
                // Height bytes moves the whole frame.
                BitmapData bmpData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Takes the newest frame out of m_pcCurBmp by swapping it into m_pcCurBmpTmp1, and
                // copies it under the same lock, so the grab thread cannot free or regrow the
                // buffer being read; it swaps only m_pcCurBmp and m_pcCurBmpTmp otherwise.
                lock (m_pcLockerForBmp)
                {
                    IntPtr pcTmp = m_pcCurBmp;
                    m_pcCurBmp = m_pcCurBmpTmp1;
                    m_pcCurBmpTmp1 = pcTmp;
                    memcpy(bmpData.Scan0, m_pcCurBmpTmp1, (uint)(bmpData.Stride * bmpData.Height));
                }
                pcBmp.UnlockBits(bmpData);

                // The flip runs on the managed bitmap after the copy, and only when a flip flag is
                // set.
                if (Params.m_bFlipH || Params.m_bFlipV)
                {
                    PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
                }
                nFrameIndex++;
                // The timestamp is boxed into Tag as a long; it is 0 whenever timeStampTicks held
                // no positive divisor.
                pcBmp.Tag = m_GrabTimeStamp;
            }
            else
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrOver", "取图超时");
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Persists the current Params text under the camera's serial number without touching the
        /// device.
        /// </summary>
        public override void saveSetting()
        {
            StaticDefine.setCameraSetting(m_strID, Params.toString());
        }

        /// <summary>
        /// Opens the settings dialog, initializing and starting the camera first if it is not
        /// running. Params is snapshotted beforehand so a cancelled dialog can restore it and write
        /// it back through storeParam, and afterwards the camera returns to its earlier running
        /// state.
        /// </summary>
        public override void showConfigWindow()
        {
            bool started = Started;
            if (!started)
            {
                init();
                if (!Inited)
                {
                    MessageBox.Show(LastError);
                    return;
                }

                start();
                if (!Started)
                {
                    MessageBox.Show(LastError);
                    uninit();
                    return;
                }
            }

            // Copied element by element because the arrays are reference types; assigning them
            // would make the snapshot share the live arrays.
            CameraParams pcParam = new CameraParams();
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

            frmConfig pcDlg = new frmConfig(this);
            // OK persists Params as they stand after the dialog; any other result restores the
            // snapshot.
            if (pcDlg.ShowDialog() == DialogResult.OK)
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

                // Writes the restored values to the device; storeParam ends with loadParam, which
                // refreshes Params from the camera.
                storeParam();
            }

            // A camera that was running is started again; one opened only for the dialog is
            // stopped and uninitialized.
            if (started)
            {
                start();
            }
            else
            {
                stop();
                uninit();
            }

            // The rectify flag follows whether the Rectify instance for this camera's ID holds a
            // rectify string, overriding any earlier setRectifyFlag call.
            if (Rectify.Rectify.getInstance(string2int(ID)).HaveRectifyString)
                m_bRectify = true;
            else
                m_bRectify = false;
        }

        /// <summary>
        /// Lists the camera's supported pixel formats under the names storeParam and loadParam use;
        /// values with no name here are skipped, and a failed read or missing handle gives an empty
        /// array.
        /// </summary>
        public override string[] getFormatSupported()
        {
            if (m_pcDev == null) return new string[0];

            List<string> pcSup = new List<string>();

            MyCamera.MVCC_ENUMVALUE int_value = new MyCamera.MVCC_ENUMVALUE();
            if (m_pcDev.MV_CC_GetEnumValue_NET("PixelFormat", ref int_value) == MyCamera.MV_OK)
            {
                for (int i = 0; i < (long)int_value.nSupportedNum; i++)
                {
                    // The SDK reports entries as unsigned values; casting through int gives the
                    // MvGvspPixelType the switch matches on.
                    MyCamera.MvGvspPixelType nVal = (MyCamera.MvGvspPixelType)((int)int_value.nSupportValue[i]);
                    switch (nVal)
                    {
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8: pcSup.Add("Mono8"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10: pcSup.Add("Mono10"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12: pcSup.Add("Mono12"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16: pcSup.Add("Mono16"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed: pcSup.Add("RGB8Packed"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed: pcSup.Add("BGR8Packed"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8: pcSup.Add("BayerBG8"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10: pcSup.Add("BayerBG10"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12: pcSup.Add("BayerBG12"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16: pcSup.Add("BayerBG16"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8: pcSup.Add("BayerGB8"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10: pcSup.Add("BayerGB10"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12: pcSup.Add("BayerGB12"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16: pcSup.Add("BayerGB16"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8: pcSup.Add("BayerGR8"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10: pcSup.Add("BayerGR10"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12: pcSup.Add("BayerGR12"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16: pcSup.Add("BayerGR16"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8: pcSup.Add("BayerRG8"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10: pcSup.Add("BayerRG10"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12: pcSup.Add("BayerRG12"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16: pcSup.Add("BayerRG16"); break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed: pcSup.Add("YUV422_8"); break;
                    }
                }
            }

            return pcSup.ToArray();
        }

        /// <summary>
        /// Maps the supported TriggerSource values 0 to 3 and 7 to the names storeParam translates
        /// back; any other value is dropped.
        /// </summary>
        public override string[] getTriggerSourceSupported()
        {
            if (m_pcDev == null) return new string[0];

            List<string> pcSup = new List<string>();

            MyCamera.MVCC_ENUMVALUE int_value = new MyCamera.MVCC_ENUMVALUE();
            if (m_pcDev.MV_CC_GetEnumValue_NET("TriggerSource", ref int_value) == MyCamera.MV_OK)
            {
                for (int i = 0; i < (long)int_value.nSupportedNum; i++)
                {
                    switch (int_value.nSupportValue[i])
                    {
                        case 0: pcSup.Add("Line0"); break;
                        case 1: pcSup.Add("Line1"); break;
                        case 2: pcSup.Add("Line2"); break;
                        case 3: pcSup.Add("Line3"); break;
                        case 7: pcSup.Add("Software"); break;
                    }
                }
            }

            return pcSup.ToArray();
        }

        /// <summary>
        /// Maps BalanceWhiteAuto values 0, 1 and 2 to Off, Continuous and Once, the strings
        /// storeParam expects; other values are dropped.
        /// </summary>
        public override string[] getWhiteBalanceModeSupported()
        {
            if (m_pcDev == null) return new string[0];

            List<string> pcSup = new List<string>();

            MyCamera.MVCC_ENUMVALUE int_value = new MyCamera.MVCC_ENUMVALUE();
            if (m_pcDev.MV_CC_GetEnumValue_NET("BalanceWhiteAuto", ref int_value) == MyCamera.MV_OK)
            {
                for (int i = 0; i < (long)int_value.nSupportedNum; i++)
                {
                    switch (int_value.nSupportValue[i])
                    {
                        case 0: pcSup.Add("Off"); break;
                        case 1: pcSup.Add("Continuous"); break;
                        case 2: pcSup.Add("Once"); break;
                    }
                }
            }

            return pcSup.ToArray();
        }

        /// <summary>
        /// Applying settings is a full storeParam pass, including its closing loadParam.
        /// </summary>
        public override void updateCameraSetting()
        {
            storeParam();
        }

        /// <summary>
        /// Selects output line nPos, sets StrobeEnable to bTrue and fires LineTriggerSoftware; only
        /// the status of the last call decides the result. Convert.ToUInt32 throws
        /// OverflowException for a negative nPos.
        /// </summary>
        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            int nRet = m_pcDev.MV_CC_SetEnumValue_NET("LineSelector", Convert.ToUInt32(nPos));
            nRet = m_pcDev.MV_CC_SetBoolValue_NET("StrobeEnable", bTrue);
            nRet = m_pcDev.MV_CC_SetCommandValue_NET("LineTriggerSoftware");
            return nRet == MyCamera.MV_OK;
        }

        public override bool getGPIOInput(int nPos, ref bool bTrue)
        {
            return true;
        }

        public override bool getGPIOOutput(int nPos, ref bool bTrue)
        {
            return true;
        }

        /// <summary>
        /// Reads the camera's current features back into Params; any read that fails leaves its
        /// Params field unchanged, and unrecognized enum values are ignored.
        /// </summary>
        public void loadParam()
        {
            MyCamera.MVCC_STRINGVALUE string_value = new MyCamera.MVCC_STRINGVALUE();
            MyCamera.MVCC_INTVALUE int_value = new MyCamera.MVCC_INTVALUE();
            MyCamera.MVCC_FLOATVALUE float_value = new MyCamera.MVCC_FLOATVALUE();
            MyCamera.MVCC_ENUMVALUE enum_value = new MyCamera.MVCC_ENUMVALUE();

            // Pixel-format values map to the same names as in getFormatSupported; a value outside
            // that table keeps the earlier m_strPixFmt.
            if (m_pcDev.MV_CC_GetEnumValue_NET("PixelFormat", ref enum_value) == MyCamera.MV_OK)
            {
                var nCurVal = (MyCamera.MvGvspPixelType)((int)enum_value.nCurValue);
                switch (nCurVal)
                {
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8: Params.m_strPixFmt = "Mono8"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10: Params.m_strPixFmt = "Mono10"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12: Params.m_strPixFmt = "Mono12"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16: Params.m_strPixFmt = "Mono16"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed: Params.m_strPixFmt = "RGB8Packed"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed: Params.m_strPixFmt = "BGR8Packed"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8: Params.m_strPixFmt = "BayerBG8"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10: Params.m_strPixFmt = "BayerBG10"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12: Params.m_strPixFmt = "BayerBG12"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16: Params.m_strPixFmt = "BayerBG16"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8: Params.m_strPixFmt = "BayerGB8"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10: Params.m_strPixFmt = "BayerGB10"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12: Params.m_strPixFmt = "BayerGB12"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16: Params.m_strPixFmt = "BayerGB16"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8: Params.m_strPixFmt = "BayerGR8"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10: Params.m_strPixFmt = "BayerGR10"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12: Params.m_strPixFmt = "BayerGR12"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16: Params.m_strPixFmt = "BayerGR16"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8: Params.m_strPixFmt = "BayerRG8"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10: Params.m_strPixFmt = "BayerRG10"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12: Params.m_strPixFmt = "BayerRG12"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16: Params.m_strPixFmt = "BayerRG16"; break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed: Params.m_strPixFmt = "YUV422_8"; break;
                }
            }

            bool bAutoWhiteBalance = false;
            if (m_pcDev.MV_CC_GetEnumValue_NET("BalanceWhiteAuto", ref enum_value) == MyCamera.MV_OK)
            {
                switch (enum_value.nCurValue)
                {
                    case 0: Params.m_strWhiteBalanceAuto = "Off"; break;
                    case 1: Params.m_strWhiteBalanceAuto = "Continuous"; break;
                    case 2: Params.m_strWhiteBalanceAuto = "Once"; break;
                }
                if (enum_value.nCurValue == 0)
                {
                    bAutoWhiteBalance = true;
                }
            }
            // When the mode just read is nonzero, BalanceWhiteAuto is set to 0, which the code
            // maps to Off, for the ratio reads, and the mode read earlier is written back after
            // the loop.
            if (enum_value.nCurValue != 0) m_pcDev.MV_CC_SetEnumValue_NET("BalanceWhiteAuto", 0);
            string[] pcRGB_Name = new string[] { "Red", "Green", "Blue" };
            // Selector values 0, 1 and 2 fill m_afWhiteBalance in that index order.
            for (int i = 0; i < 3; i++)
            {
                if (MyCamera.MV_OK == m_pcDev.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)i))
                {
                    if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("BalanceRatio", ref int_value))
                    {
                        uint nMax = (uint)int_value.nMax;
                        uint nMin = (uint)int_value.nMin;
                        // Maps the device range onto 0 to 4: min 1, max 4095 and current 2048 give
                        // 2047/4094 = 0.5, stored as 2.0, and storeParam reverses this. If nMax
                        // equals nMin, the float division yields NaN instead of throwing.
                        uint nDiffValue = nMax - nMin;
                        uint nCurValue = (uint)int_value.nCurValue - nMin;
                        float fWhiteBalance = (float)nCurValue / nDiffValue;

                        Params.m_afWhiteBalance[i] = 4.0f * fWhiteBalance;
                    }
                }
            }
            if (enum_value.nCurValue != 0) m_pcDev.MV_CC_SetEnumValue_NET("BalanceWhiteAuto", enum_value.nCurValue);

            // Only the first gamma element is read from the device; the other two keep their saved
            // values.
            if (m_pcDev.MV_CC_GetFloatValue_NET("Gamma", ref float_value) == MyCamera.MV_OK)
            {
                Params.m_afGamma[0] = float_value.fCurValue;
            }
            if (m_pcDev.MV_CC_GetEnumValue_NET("TriggerMode", ref enum_value) == MyCamera.MV_OK)
            {
                switch (enum_value.nCurValue)
                {
                    case 0: Params.m_bTrigger = false; break;
                    case 1: Params.m_bTrigger = true; break;
                }
            }
            if (m_pcDev.MV_CC_GetEnumValue_NET("TriggerSource", ref enum_value) == MyCamera.MV_OK)
            {
                switch (enum_value.nCurValue)
                {
                    case 0: Params.m_strTriggerSource = "Line0"; break;
                    case 1: Params.m_strTriggerSource = "Line1"; break;
                    case 2: Params.m_strTriggerSource = "Line2"; break;
                    case 3: Params.m_strTriggerSource = "Line3"; break;
                    case 7: Params.m_strTriggerSource = "Software"; break;
                }
            }
            // TriggerDelay and ExposureTime are floats on the device and are truncated to whole
            // ints here.
            if (m_pcDev.MV_CC_GetFloatValue_NET("TriggerDelay", ref float_value) == MyCamera.MV_OK)
            {
                Params.m_nTriggerDelayUs = (int)float_value.fCurValue;
            }
            if (m_pcDev.MV_CC_GetFloatValue_NET("Gain", ref float_value) == MyCamera.MV_OK)
            {
                Params.m_fGain = float_value.fCurValue;
            }
            // The black level is kept as a fraction of its maximum, so 100 out of 4095 becomes
            // about 0.0244.
            if (m_pcDev.MV_CC_GetIntValue_NET("BlackLevel", ref int_value) == MyCamera.MV_OK)
            {
                Params.m_fBlackLevel = (float)int_value.nCurValue / int_value.nMax;
            }
            if (m_pcDev.MV_CC_GetFloatValue_NET("ExposureTime", ref float_value) == MyCamera.MV_OK)
            {
                Params.m_nExposureUs = (int)float_value.fCurValue;
            }

            {
                // Binning values are stored as the raw enum numbers that storeParam writes back.
                if (m_pcDev.MV_CC_GetEnumValue_NET("BinningHorizontal", ref enum_value) == MyCamera.MV_OK)
                {
                    Params.m_nBinningHer = (int)enum_value.nCurValue;
                }
                if (m_pcDev.MV_CC_GetEnumValue_NET("BinningVertical", ref enum_value) == MyCamera.MV_OK)
                {
                    Params.m_nBinningVer = (int)enum_value.nCurValue;
                }

                {
                    if (m_pcDev.MV_CC_GetIntValue_NET("OffsetX", ref int_value) == MyCamera.MV_OK)
                    {
                        Params.m_pcROI.X = (int)int_value.nCurValue;
                    }
                    if (m_pcDev.MV_CC_GetIntValue_NET("OffsetY", ref int_value) == MyCamera.MV_OK)
                    {
                        Params.m_pcROI.Y = (int)int_value.nCurValue;
                    }
                    // Reading Width and Height also updates m_nWidth and m_nHeight, the size
                    // OnImageGrabbed checks every frame against.
                    if (m_pcDev.MV_CC_GetIntValue_NET("Width", ref int_value) == MyCamera.MV_OK)
                    {
                        Params.m_pcROI.Width = (int)int_value.nCurValue;
                        m_nWidth = (uint)Params.m_pcROI.Width;
                    }
                    if (m_pcDev.MV_CC_GetIntValue_NET("Height", ref int_value) == MyCamera.MV_OK)
                    {
                        Params.m_pcROI.Height = (int)int_value.nCurValue;
                        m_nHeight = (uint)Params.m_pcROI.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Writes Params to the device in a fixed order and then calls loadParam, so Params ends up
        /// holding the values the camera actually kept after its own clamping and rounding.
        /// </summary>
        public void storeParam()
        {
            MyCamera.MVCC_FLOATVALUE float_value = new MyCamera.MVCC_FLOATVALUE();
            MyCamera.MVCC_INTVALUE int_value = new MyCamera.MVCC_INTVALUE();
            MyCamera.MVCC_ENUMVALUE enum_value = new MyCamera.MVCC_ENUMVALUE();

            // AcquisitionFrameRateEnable is cleared and GainAuto set to 0 before the gain and
            // frame rate values below are written.
            m_pcDev.MV_CC_SetBoolValue_NET("AcquisitionFrameRateEnable", false);
            m_pcDev.MV_CC_SetEnumValue_NET("GainAuto", 0);

            // These names must match those produced by getFormatSupported and loadParam.
            switch (Params.m_strPixFmt)
            {
                case "Mono8": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8; break;
                case "Mono10": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10; break;
                case "Mono12": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12; break;
                case "Mono16": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16; break;
                case "RGB8Packed": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed; break;
                case "BGR8Packed": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed; break;
                case "BayerBG8": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8; break;
                case "BayerBG10": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10; break;
                case "BayerBG12": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12; break;
                case "BayerBG16": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16; break;
                case "BayerGB8": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8; break;
                case "BayerGB10": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10; break;
                case "BayerGB12": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12; break;
                case "BayerGB16": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16; break;
                case "BayerGR8": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8; break;
                case "BayerGR10": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10; break;
                case "BayerGR12": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12; break;
                case "BayerGR16": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16; break;
                case "BayerRG8": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8; break;
                case "BayerRG10": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10; break;
                case "BayerRG12": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12; break;
                case "BayerRG16": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16; break;
                case "YUV422_8": enum_value.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed; break;
            }
            m_pcDev.MV_CC_SetEnumValue_NET("PixelFormat", enum_value.nCurValue);

            // An empty white balance mode skips both the mode write and the ratio writes.
            if (Params.m_strWhiteBalanceAuto.Length > 0)
            {
                bool bManualWhiteBalance = true;

                switch (Params.m_strWhiteBalanceAuto)
                {
                    case "Off": enum_value.nCurValue = 0; break;
                    case "Continuous": enum_value.nCurValue = 1; break;
                    case "Once": enum_value.nCurValue = 2; break;
                }
                // bManualWhiteBalance becomes false only when Off was both requested and accepted
                // by the device, and only then are the three ratios written.
                if (MyCamera.MV_OK == m_pcDev.MV_CC_SetEnumValue_NET("BalanceWhiteAuto", enum_value.nCurValue))
                {
                    if (Params.m_strWhiteBalanceAuto.CompareTo("Off") == 0) bManualWhiteBalance = false;
                }

                if (!bManualWhiteBalance)
                {
                    string[] pcRGB_Name = new string[] { "Red", "Green", "Blue" };
                    for (int i = 0; i < 3; i++)
                    {
                        if (MyCamera.MV_OK == m_pcDev.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)i))
                        {
                            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("BalanceRatio", ref int_value))
                            {
                                // Reverses loadParam's mapping with rounding: 2.0 / 4 = 0.5, and
                                // 0.5 times 4094, plus 1, plus 0.5 gives 2048.5, truncated to
                                // 2048.
                                float fRelativeValue = Params.m_afWhiteBalance[i] / 4.0f;
                                uint nMax = (uint)int_value.nMax;
                                uint nMin = (uint)int_value.nMin;
                                uint nDiffValue = nMax - nMin;
                                uint nAbsoluteValue = (uint)(fRelativeValue * nDiffValue + nMin + 0.5);

                                m_pcDev.MV_CC_SetIntValue_NET("BalanceRatio", nAbsoluteValue);
                            }
                        }
                    }
                }
            }

            // Gamma is clamped to the device's reported range before it is written, so 5.0 with a
            // maximum of 4.0 is written as 4.0.
            if (m_pcDev.MV_CC_GetFloatValue_NET("Gamma", ref float_value) == MyCamera.MV_OK)
            {
                float fVal = Params.m_afGamma[0];
                if (fVal < float_value.fMin) fVal = float_value.fMin;
                if (fVal > float_value.fMax) fVal = float_value.fMax;

                m_pcDev.MV_CC_SetFloatValue_NET("Gamma", fVal);
            }
            // TriggerSource and TriggerDelay are written only in trigger mode; with triggering
            // off, they keep their earlier device values.
            if (Params.m_bTrigger)
            {
                m_pcDev.MV_CC_SetEnumValue_NET("TriggerMode", 1);

                switch (Params.m_strTriggerSource)
                {
                    case "Line0": enum_value.nCurValue = 0; break;
                    case "Line1": enum_value.nCurValue = 1; break;
                    case "Line2": enum_value.nCurValue = 2; break;
                    case "Line3": enum_value.nCurValue = 3; break;
                    case "Software": enum_value.nCurValue = 7; break;
                }
                m_pcDev.MV_CC_SetEnumValue_NET("TriggerSource", enum_value.nCurValue);

                m_pcDev.MV_CC_SetFloatValue_NET("TriggerDelay", Params.m_nTriggerDelayUs);
            }
            else
            {
                m_pcDev.MV_CC_SetEnumValue_NET("TriggerMode", 0);
            }

            // A binning value of zero or less leaves the device's binning unchanged.
            if (Params.m_nBinningHer > 0)
            {
                m_pcDev.MV_CC_SetEnumValue_NET("BinningHorizontal", (uint)Params.m_nBinningHer);
            }
            if (Params.m_nBinningVer > 0)
            {
                m_pcDev.MV_CC_SetEnumValue_NET("BinningVertical", (uint)Params.m_nBinningVer);
            }

            m_pcDev.MV_CC_SetFloatValue_NET("Gain", Params.m_fGain);

            // The black level fraction is scaled back by the current maximum and truncated: 0.0244
            // with nMax 4095 is 99.9, written as 99.
            m_pcDev.MV_CC_SetBoolValue_NET("BlackLevelEnable", true);
            if (m_pcDev.MV_CC_GetIntValue_NET("BlackLevel", ref int_value) == MyCamera.MV_OK)
            {
                m_pcDev.MV_CC_SetIntValue_NET("BlackLevel", (uint)(Params.m_fBlackLevel * int_value.nMax));
            }

            m_pcDev.MV_CC_SetFloatValue_NET("ExposureTime", Params.m_nExposureUs);

            // Both frame rate features are set to their reported maximum, regardless of Params.
            if (m_pcDev.MV_CC_GetFloatValue_NET("AcquisitionFrameRate", ref float_value) == MyCamera.MV_OK)
            {
                m_pcDev.MV_CC_SetFloatValue_NET("AcquisitionFrameRate", float_value.fMax);
            }
            if (m_pcDev.MV_CC_GetFloatValue_NET("ResultingFrameRate", ref float_value) == MyCamera.MV_OK)
            {
                m_pcDev.MV_CC_SetFloatValue_NET("ResultingFrameRate", float_value.fMax);
            }

            // A non-positive ROI width or height means full frame. The offsets go to their
            // minimums first, so the Width and Height maxima read afterwards are the ones the
            // camera reports for those offsets.
            if (Params.m_pcROI.Width <= 0 || Params.m_pcROI.Height <= 0)
            {
                if (m_pcDev.MV_CC_GetIntValue_NET("OffsetX", ref int_value) == MyCamera.MV_OK)
                {
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetX", int_value.nMin);
                }
                if (m_pcDev.MV_CC_GetIntValue_NET("OffsetY", ref int_value) == MyCamera.MV_OK)
                {
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetY", int_value.nMin);
                }
                if (m_pcDev.MV_CC_GetIntValue_NET("Width", ref int_value) == MyCamera.MV_OK)
                {
                    m_pcDev.MV_CC_SetIntValue_NET("Width", int_value.nMax);
                }
                if (m_pcDev.MV_CC_GetIntValue_NET("Height", ref int_value) == MyCamera.MV_OK)
                {
                    m_pcDev.MV_CC_SetIntValue_NET("Height", int_value.nMax);
                }
            }
            else
            {
                // For an explicit ROI, the size is written before the offsets, so the offset
                // ranges read next are the ones for the new size. Out-of-range values are clamped,
                // and in-range values are rounded down to the increment, so a width of 1001 with
                // an increment of 4 becomes 1000.
                if (m_pcDev.MV_CC_GetIntValue_NET("Width", ref int_value) == MyCamera.MV_OK)
                {
                    if (Params.m_pcROI.Width < (long)int_value.nMin) Params.m_pcROI.Width = (int)int_value.nMin;
                    else if (Params.m_pcROI.Width > (long)int_value.nMax) Params.m_pcROI.Width = (int)int_value.nMax;
                    else
                    {
                        int nInc = (int)int_value.nInc;
                        // An increment reported as 0 is treated as 1 so the division cannot fail.
                        if (nInc < 1) nInc = 1;
                        Params.m_pcROI.Width = (Params.m_pcROI.Width / nInc) * nInc;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("Width", (uint)Params.m_pcROI.Width);
                }
                if (m_pcDev.MV_CC_GetIntValue_NET("Height", ref int_value) == MyCamera.MV_OK)
                {
                    if (Params.m_pcROI.Height < (long)int_value.nMin) Params.m_pcROI.Height = (int)int_value.nMin;
                    else if (Params.m_pcROI.Height > (long)int_value.nMax) Params.m_pcROI.Height = (int)int_value.nMax;
                    else
                    {
                        int nInc = (int)int_value.nInc;
                        if (nInc < 1) nInc = 1;
                        Params.m_pcROI.Height = (Params.m_pcROI.Height / nInc) * nInc;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("Height", (uint)Params.m_pcROI.Height);
                }
                if (m_pcDev.MV_CC_GetIntValue_NET("OffsetX", ref int_value) == MyCamera.MV_OK)
                {
                    if (Params.m_pcROI.X < (long)int_value.nMin) Params.m_pcROI.X = (int)int_value.nMin;
                    else if (Params.m_pcROI.X > (long)int_value.nMax) Params.m_pcROI.X = (int)int_value.nMax;
                    else
                    {
                        int nInc = (int)int_value.nInc;
                        if (nInc < 1) nInc = 1;
                        Params.m_pcROI.X = (Params.m_pcROI.X / nInc) * nInc;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetX", (uint)Params.m_pcROI.X);
                }
                if (m_pcDev.MV_CC_GetIntValue_NET("OffsetY", ref int_value) == MyCamera.MV_OK)
                {
                    if (Params.m_pcROI.Y < (long)int_value.nMin) Params.m_pcROI.Y = (int)int_value.nMin;
                    else if (Params.m_pcROI.Y > (long)int_value.nMax) Params.m_pcROI.Y = (int)int_value.nMax;
                    else
                    {
                        int nInc = (int)int_value.nInc;
                        if (nInc < 1) nInc = 1;
                        Params.m_pcROI.Y = (Params.m_pcROI.Y / nInc) * nInc;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetY", (uint)Params.m_pcROI.Y);
                }
            }
            // The final size is read back into Params and into m_nWidth and m_nHeight, so
            // OnImageGrabbed's size check matches what the device will send.
            if (m_pcDev.MV_CC_GetIntValue_NET("Width", ref int_value) == MyCamera.MV_OK)
            {
                Params.m_pcROI.Width = (int)int_value.nCurValue;
                m_nWidth = (uint)Params.m_pcROI.Width;
            }
            if (m_pcDev.MV_CC_GetIntValue_NET("Height", ref int_value) == MyCamera.MV_OK)
            {
                Params.m_pcROI.Height = (int)int_value.nCurValue;
                m_nHeight = (uint)Params.m_pcROI.Height;
            }


            if (!string.IsNullOrWhiteSpace(Params.LineSelector))
            {
                // Everything after the first four characters is parsed as the line number, so
                // "Line1" selects 1; a string of four characters or fewer, or one with a
                // non-numeric tail, makes Substring or Convert.ToUInt32 throw.
                m_pcDev.MV_CC_SetEnumValue_NET("LineSelector", Convert.ToUInt32(Params.LineSelector.Substring(4)));
            }
            // The LineMode, LineSource and strobe values apply to whichever line LineSelector
            // selected, or to the device's current selection when LineSelector is blank.
            switch (Params.LineMode)
            {
                case "Input": enum_value.nCurValue = 0; break;
                case "Strobe": enum_value.nCurValue = 8; break;
            }
            m_pcDev.MV_CC_SetEnumValue_NET("LineMode", enum_value.nCurValue);
            switch (Params.LineSource)
            {
                case "Exposure Start Active": enum_value.nCurValue = 0; break;
                case "Acquisition Start Active": enum_value.nCurValue = 1; break;
                case "Acquisition Stop Active": enum_value.nCurValue = 2; break;
                case "Frame Burst Start Active": enum_value.nCurValue = 3; break;
                case "Frame Burst End Active": enum_value.nCurValue = 4; break;
                case "Soft Trigger Active": enum_value.nCurValue = 5; break;
                case "Hard Trigger Active": enum_value.nCurValue = 6; break;
                case "Counter Active": enum_value.nCurValue = 7; break;
                case "Timer Active": enum_value.nCurValue = 8; break;
            }
            m_pcDev.MV_CC_SetEnumValue_NET("LineSource", enum_value.nCurValue);
            m_pcDev.MV_CC_SetBoolValue_NET("StrobeEnable", Params.StrobeEnable);
            // Strobe duration and delay go out as plain integers from Params with no range check
            // here.
            m_pcDev.MV_CC_SetIntValue_NET("StrobeLineDuration", Params.StrobeLineDuration);
            m_pcDev.MV_CC_SetIntValue_NET("StrobeLineDelay", Params.StrobeLineDelay);

            // The closing read-back replaces Params fields with the device's values, so any value
            // the camera rejected or adjusted shows up in Params right away.
            loadParam();
        }

        /// <summary>
        /// Returns the bitmap's mean gray level as a fraction of full scale: an 8-bit average of 51
        /// gives 0.2, and so does a 16-bit average of 13107. Other pixel formats, a failed average
        /// or an exception give 0, and an exception's message goes to LastError.
        /// </summary>
        public float GetBlackLevel(Bitmap bmp)
        {
            // 计算位图的平均灰度值
            float fAvgGray = 0;
            try
            {
                switch (bmp.PixelFormat)
                {
                    case PixelFormat.Format8bppIndexed:
                        {
                            int nGray;
                            if (PictureFormatTransform.Instance.AverageGray8(bmp, out nGray))
                            {
                                fAvgGray = nGray / 255.0f;
                            }
                        }
                        break;
                    case PixelFormat.Format16bppGrayScale:
                        {
                            int nGray;
                            if (PictureFormatTransform.Instance.AverageGray16(bmp, out nGray))
                            {
                                fAvgGray = nGray / 65535.0f;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }

            return fAvgGray;
        }

        /// <summary>
        /// One localized-text source shared by all instances, keyed by this assembly's name; each
        /// lookup supplies a key and the text to use as a fallback.
        /// </summary>
        private static readonly LanguageManager languageManager = MultiLanguageManager.GetInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
    }
}
