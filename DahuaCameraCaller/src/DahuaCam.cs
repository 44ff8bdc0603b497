/*
 * Connects to one network camera through the ThridLibray device API and turns its frames into
 * System.Drawing bitmaps for the CameraCaller base class. initExt finds the device by the key in
 * m_strID, opens it and pushes the stored settings with storeParam, which ends by reading the
 * effective values back through loadParam. startEx hooks OnImageGrabbed to the library's grab
 * thread. Each frame is converted to 8-bit gray, 16-bit gray or 24-bit color in unmanaged memory
 * and rotated through three buffers guarded by m_pcLockerForBmp, after which m_pcImgEvent wakes
 * fetchImageExt to copy the newest frame into the caller's bitmap, optionally rectified and
 * flipped. The remaining methods report network settings and supported modes, and run a modal
 * settings dialog that restores the previous parameters when it is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rectify = SysaLix.Rectify;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using PictureFormatTransformCaller;
using Definer;

namespace DahuaCameraCaller
{
    class DahuaCam : CameraCaller
    {
        /// <summary>
        /// Used to copy raw frame bytes between unmanaged buffers and pinned managed arrays. The
        /// size argument is a byte count, so each caller passes its width, height or stride product
        /// as UInt32.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, UInt32 _Size);  //C#中memcpy非托管非安全(/unsafe)方式的申明，CallingConvention调用规则：cdecl由右到左，堆栈由外部释放(stdcall方式由左到右，堆栈由自身释放)
        /// <summary>
        /// Stays null before initExt succeeds, after Open fails, and after the connection-lost
        /// handler disposes the device. A null value makes the next initExt enumerate devices
        /// again. initExt, uninitExt, startEx, stopEx and the get…Supported methods check it before
        /// use.
        /// </summary>
        internal ThridLibray.IDevice m_pcDev = null;
        /// <summary>
        /// Set by the grab callback only after a finished frame has been published in m_pcCurBmp.
        /// Because it is auto-reset, one successful WaitOne in fetchImageExt consumes the signal.
        /// Several frames that arrive between two fetches therefore collapse into a single signal,
        /// and the fetch takes the newest of them.
        /// </summary>
        AutoResetEvent m_pcImgEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards the three buffer pointers and m_nCurBmpLen. The callback holds it while
        /// reallocating and while publishing a frame, fetchImageExt holds it while swapping and
        /// copying, and uninitExt holds it while freeing.
        /// </summary>
        object m_pcLockerForBmp = new object(); //锁
        /// <summary>
        /// Holds the newest complete frame in bitmap row layout: rows padded to a multiple of 4
        /// bytes. The callback swaps its filled work buffer into this slot, and fetchImageExt takes
        /// the slot by swapping it with m_pcCurBmpTmp1.
        /// </summary>
        IntPtr m_pcCurBmp = IntPtr.Zero;

        /// <summary>
        /// Set when a frame passes the size check, before conversion. fetchImageExt stores it in
        /// Bitmap.Tag as the frame's time stamp.
        /// </summary>
        DateTime m_GrabTime = DateTime.Now; //取图时间

        /// <summary>
        /// The callback's work buffer, written outside the lock while a frame is converted and then
        /// exchanged with m_pcCurBmp. Between reallocations the three pointers only trade roles, so
        /// each still owns one allocation of m_nCurBmpLen bytes.
        /// </summary>
        IntPtr m_pcCurBmpTmp = IntPtr.Zero;
        /// <summary>
        /// The buffer fetchImageExt last took and copied from. After the copy it becomes the frame
        /// the caller holds, while the callback keeps rotating the other two buffers.
        /// </summary>
        IntPtr m_pcCurBmpTmp1 = IntPtr.Zero;

        /// <summary>
        /// Format of the last converted frame. It is Format8bppIndexed for Mono8,
        /// Format16bppGrayScale for Mono10, Mono12 and Mono16, and Format24bppRgb for every color
        /// format. fetchImageExt uses it to decide whether the caller's bitmap can be reused.
        /// </summary>
        PixelFormat m_pcCurFmt = PixelFormat.Format8bppIndexed;

        /// <summary>
        /// Byte size of each of the three buffers. A value of 0 means none is allocated, so the
        /// first frame after start or uninit always allocates. The size only grows: a smaller frame
        /// keeps using the larger buffers.
        /// </summary>
        int m_nCurBmpLen = 0;

        /// <summary>
        /// Holds the library's grab result for the frame being handled. Its Image array is pinned
        /// with fixed only while bytes are copied or converted out of it.
        /// </summary>
        ThridLibray.IGrabbedRawData m_pcData = null; //抓取图像数据
        public void setRectifyFlag(bool bVal)
        {
            m_bRectify = bVal;
        }
        /// <summary>
        /// Only stores the device key; the hardware is not touched until initExt looks the device
        /// up by this key.
        /// </summary>
        public DahuaCam(string strID):base()
        {
            m_strID = strID;
        }

        //初始化相机设备, 不启动采集, 可设置相机设置参数
        protected override bool initExt()
        {
            // Enumeration runs only on the first init, or after m_pcDev was cleared by a failed
            // Open or a lost connection. Otherwise the existing device object is reused.
            if (null == m_pcDev) //初始化相机设备
            {
                ThridLibray.Enumerator.EnumerateDevices();
                m_pcDev = ThridLibray.Enumerator.GetDeviceByKey(m_strID);
                if (null == m_pcDev)
                {
                    LastError = "相机初始化失败,检查相机是否存在或IP是否和网卡处于同一网段.";
                    return false;
                }
            }
            // An already open device returns success right away. It skips the width and height
            // read and the storeParam pass below, so settings are only pushed on the call that
            // opens the device.
            if (m_pcDev.IsOpen)
                return true;
            //打开相机设备
            try
            {
                // Detaching before attaching keeps exactly one handler on the device object when
                // initExt opens the same object again.
                m_pcDev.ConnectionLost -= OnConnectLoss;  //重新打开时不重复挂接
                m_pcDev.ConnectionLost += OnConnectLoss;  //设置相机设备连接丢失事件
                if (!m_pcDev.Open())
                {
                    LastError = "打开相机失败,检查IP是否和网卡处于同一网段.";
                    // Disposing and clearing the device makes the next initExt enumerate again
                    // instead of retrying this object. An exception thrown by Open, by contrast,
                    // leaves m_pcDev set, so a retry skips enumeration and calls Open again.
                    m_pcDev.Dispose();
                    m_pcDev = null;
                    return false;
                }
            }
            catch (System.Exception e)
            {
                LastError = e.Message;
                return false;
            }
            //设置相机参数
            //ROI:
            using (ThridLibray.IIntegraParameter pW = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageWidth])
            {
                if (null != pW)
                {
                    // These first width and height values are provisional. updateCameraSetting at
                    // the end of initExt overwrites m_nWidth and m_nHeight with the ROI the device
                    // actually accepted.
                    m_nWidth = (UInt32)pW.GetValue();
                }
            }
            using (ThridLibray.IIntegraParameter pH = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageHeight])
            {
                if (null != pH)
                {
                    m_nHeight = (UInt32)pH.GetValue();
                }
            }
            //曝光模式
            using (ThridLibray.IEnumParameter pExposureAuto = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ExposureAuto])
            {
                if (null != pExposureAuto)
                {
                    // Automatic exposure is switched off when the device allows it, so that the
                    // ExposureTime written later by storeParam stays in effect.
                    if (pExposureAuto.CanSetValue("Off"))
                    {
                        pExposureAuto.SetValue("Off");
                    }
                }
            }
            //生产模式
            using (ThridLibray.IEnumParameter pAcquisitionMode = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.AcquisitionMode])
            {
                // Continuous acquisition lets the library's grab loop keep delivering frames until
                // ShutdownGrab. The frame count of 1 is written only when the parameter exists.
                if (null != pAcquisitionMode)
                {
                    if (pAcquisitionMode.CanSetValue("Continuous"))
                    {
                        pAcquisitionMode.SetValue("Continuous");
                    }
                }
            }
            //设置图像帧计数
            using (ThridLibray.IIntegraParameter pAcquisitionFrameCount = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.AcquisitionFrameCount])
            {
                if (null != pAcquisitionFrameCount)
                {
                    pAcquisitionFrameCount.SetValue(1);
                }
            }

            // updateCameraSetting calls storeParam, which ends with loadParam. So by the time
            // initExt returns true, m_nWidth and m_nHeight match the device ROI that
            // OnImageGrabbed checks every frame against.
            updateCameraSetting(); //加载相机参数
            return true;
        }

        //反初始化相机设备
        protected override void uninitExt()
        {
            // The buffers are released under the lock before the device is stopped, so a fetch
            // already inside its locked copy finishes before the memory goes away.
            lock(m_pcLockerForBmp)
            {
                // All three buffers are allocated and freed together, so a non-zero m_pcCurBmp
                // stands for all of them. Zeroing m_nCurBmpLen forces the next frame to allocate
                // fresh buffers.
                if(IntPtr.Zero != m_pcCurBmp)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmp);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                }
                m_pcCurBmp = IntPtr.Zero;
                m_pcCurBmpTmp = IntPtr.Zero;
                m_pcCurBmpTmp1 = IntPtr.Zero;
                m_nCurBmpLen = 0;
            }
            if (null == m_pcDev)
                return;
            try
            {
                // Acquisition is stopped before Close so the device is not closed while it is
                // still streaming. Any exception is kept in LastError and not rethrown.
                stop(); //停止采集
                if (m_pcDev.IsOpen)
                {
                    m_pcDev.Close();
                }
            }
            catch (System.Exception e)
            {
                LastError = e.Message;
            }
        }

        //采集的具体实现
        protected override bool startEx()
        {
            // Preconditions: initExt must have found and opened the device; otherwise startEx
            // fails with a message and nothing is subscribed.
            if (null == m_pcDev)
            {
                LastError = "相机未初始化";
                return false;
            }
            if (!m_pcDev.IsOpen)
            {
                LastError = "相机未打开";
                return false;
            }	
            //打开码流
            try
            {
                 // The handler is attached before the grab thread starts so the first frame is not
                 // lost. It is detached again when the start reports failure, so a later retry
                 // does not attach it twice.
                 m_pcDev.StreamGrabber.ImageGrabbed += OnImageGrabbed;
                if (!m_pcDev.GrabUsingGrabLoopThread())
                {
                    m_pcDev.StreamGrabber.ImageGrabbed -= OnImageGrabbed;
                    LastError = "开启码流失败";
                    return false;
                }
            }
            catch(System.Exception e)
            {
                LastError = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on the library's grab thread for every frame. It checks the frame size, chooses the
        /// output format and padded row length, grows the buffers if needed, and converts the frame
        /// into m_pcCurBmpTmp. It then publishes that buffer as m_pcCurBmp and signals
        /// m_pcImgEvent. Frames that are rejected or unsupported only set LastError and leave the
        /// current frame and the event untouched.
        /// </summary>
        unsafe void OnImageGrabbed(object sender, ThridLibray.GrabbedEventArgs e)
        {
            m_pcData = e.GrabResult; //更新抓取帧内容
            // A frame whose size differs from the ROI read by loadParam is dropped. The buffers
            // are sized from m_nWidth and m_nHeight, so this check keeps every copy within them. A
            // dropped frame means a waiting fetch gets no signal and eventually times out.
            if (m_nWidth != m_pcData.Width || m_nHeight != m_pcData.Height)
            {
                LastError = string.Format("帧中图像大小({0},{1})和所设图像大小({2},{3})不符.", m_pcData.Width, m_pcData.Height, m_nWidth, m_nHeight);
                return;
            }

            m_pcCurFmt = PixelFormat.Format8bppIndexed;
            m_GrabTime = DateTime.Now;
            // Source row pitch derived from the frame itself. For example, an ImageSize of
            // 1,920,000 bytes with a Height of 1200 gives 1600 bytes per row. It is passed to the
            // Bayer conversion as the input stride.
            int nLineSrc = (Int32)m_pcData.ImageSize / m_pcData.Height;
            if (ThridLibray.PixelFormatNameSet.Mono8 == m_pcData.PixelFmt)//Mono帧
            {
                // Rows are padded to a multiple of 4 bytes, as in a DIB or Bitmap. A width of 1281
                // gives (1281 + 3) >> 2 << 2 = 1284 bytes per row.
                int dwLine = ((Int32)m_nWidth + 3) >> 2 << 2;
                if (dwLine * m_nHeight > m_nCurBmpLen)
                {
                    // All three buffers are freed and reallocated together under the lock, so
                    // fetchImageExt never swaps in a buffer of the old size. Their previous
                    // contents are lost, but the event is only set again after a newly converted
                    // frame is published.
                    lock (m_pcLockerForBmp)
                    {
                        if (IntPtr.Zero != m_pcCurBmp)
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmp);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = dwLine * (Int32)m_nHeight;
                        m_pcCurBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp1 = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                    }
                }
                fixed (byte* p = &m_pcData.Image[0])
                {
                    memcpy(m_pcCurBmpTmp, new IntPtr(p), m_nWidth* m_nHeight);
                }
            }
            else if (ThridLibray.PixelFormatNameSet.Mono10 == m_pcData.PixelFmt
                || ThridLibray.PixelFormatNameSet.Mono12 == m_pcData.PixelFmt
                || ThridLibray.PixelFormatNameSet.Mono16 == m_pcData.PixelFmt) //Mono深度图帧
            {
                m_pcCurFmt = PixelFormat.Format16bppGrayScale;
                // Each pixel takes two bytes before padding. A width of 1281 gives 2562 bytes,
                // rounded up to 2564.
                int dwLine = (((Int32)m_nWidth * 2) + 3) >> 2 << 2;
                if (dwLine * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (IntPtr.Zero != m_pcCurBmp)
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmp);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = dwLine * (Int32)m_nHeight;
                        m_pcCurBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp1 = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                    }
                }
                fixed (byte* p = &m_pcData.Image[0])
                {
                    // The whole padded size is copied into the work buffer. Mono10 and Mono12 are
                    // then converted in place on m_pcCurBmpTmp, row by row with pitch dwLine,
                    // while Mono16 is used as copied.
                    memcpy(m_pcCurBmpTmp, new IntPtr(p), (UInt32)(dwLine * m_nHeight));
                }
                if (ThridLibray.PixelFormatNameSet.Mono10 == m_pcData.PixelFmt)
                {
                    PictureFormatTransform.Instance.Gray10_To_Gray16(m_pcCurBmpTmp, dwLine, (Int32)m_nWidth, (Int32)m_nHeight);
                }
                else if(ThridLibray.PixelFormatNameSet.Mono12 == m_pcData.PixelFmt)
                {
                    PictureFormatTransform.Instance.Gray12_To_Gray16(m_pcCurBmpTmp, dwLine, (Int32)m_nWidth, (Int32)m_nHeight);
                }
            }
            else//彩色图帧
            {
                m_pcCurFmt = PixelFormat.Format24bppRgb;
                // Three bytes per pixel. A width of 1281 gives 3843 bytes, rounded up to a
                // 3844-byte row.
                int dwLine = ((Int32)m_nWidth * 3 + 3) >> 2 << 2;
                if (dwLine * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (IntPtr.Zero != m_pcCurBmp)
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmp);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = dwLine * (Int32)m_nHeight;
                        m_pcCurBmp = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp1 = System.Runtime.InteropServices.Marshal.AllocHGlobal(m_nCurBmpLen);
                    }
                }
                // Format24bppRgb keeps its bytes in blue, green, red order. RGB8 frames are
                // therefore copied and then have R and B exchanged in place, while BGR8 frames are
                // copied unchanged.
                if (ThridLibray.PixelFormatNameSet.RGB8 == m_pcData.PixelFmt)
                {
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        memcpy(m_pcCurBmpTmp, new IntPtr(p), (UInt32)m_pcData.ImageSize);
                        PictureFormatTransform.Instance.Exg_RB(m_pcCurBmpTmp, (Int32)m_nWidth, (Int32)m_nHeight);
                    }
                }
                else if(ThridLibray.PixelFormatNameSet.BGR8 == m_pcData.PixelFmt)
                {
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        memcpy(m_pcCurBmpTmp, new IntPtr(p), (UInt32)m_pcData.ImageSize);
                    }
                }
                else if (ThridLibray.PixelFormatNameSet.BayerGB8 == m_pcData.PixelFmt)
                {
                    // The four Bayer branches differ only in the pattern order they pass. Each
                    // reads the pinned source with pitch nLineSrc and writes 24-bit rows of pitch
                    // dwLine, applying the three gamma and three white-balance values currently
                    // held in Params.
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.baGB, false, new IntPtr(p), nLineSrc, m_pcCurBmpTmp, dwLine, (Int32)m_nWidth, (Int32)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2], Params.m_afWhiteBalance[0], Params.m_afWhiteBalance[1], Params.m_afWhiteBalance[2]);
                    }
                }
                else if (ThridLibray.PixelFormatNameSet.BayerGR8 == m_pcData.PixelFmt)
                {
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.baGR, false, new IntPtr(p), nLineSrc, m_pcCurBmpTmp, dwLine, (Int32)m_nWidth, (Int32)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2], Params.m_afWhiteBalance[0], Params.m_afWhiteBalance[1], Params.m_afWhiteBalance[2]);
                    }
                }
                else if (ThridLibray.PixelFormatNameSet.BayerRG8 == m_pcData.PixelFmt)
                {
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.baRG, false, new IntPtr(p), nLineSrc, m_pcCurBmpTmp, dwLine, (Int32)m_nWidth, (Int32)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2], Params.m_afWhiteBalance[0], Params.m_afWhiteBalance[1], Params.m_afWhiteBalance[2]);
                    }
                }
                else if (ThridLibray.PixelFormatNameSet.BayerBG8 == m_pcData.PixelFmt)
                {
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.baBG, false, new IntPtr(p), nLineSrc, m_pcCurBmpTmp, dwLine, (Int32)m_nWidth, (Int32)m_nHeight, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2], Params.m_afWhiteBalance[0], Params.m_afWhiteBalance[1], Params.m_afWhiteBalance[2]);
                    }
                }
                else if(ThridLibray.PixelFormatNameSet.YUV422_8_UYVY == m_pcData.PixelFmt)
                {
                    // Packed YUV 4:2:2 is expanded into the 24-bit work buffer. The UYVY and YUYV
                    // branches differ only in the byte order they declare.
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        PictureFormatTransform.Instance.YUV422Packed_To_DIB(PictureFormatTransform.YUV422_Type.yut_UYVY, new IntPtr(p), m_pcCurBmpTmp, (Int32)m_nWidth, (Int32)m_nHeight);
                    }
                }
                else if (ThridLibray.PixelFormatNameSet.YUV422_8 == m_pcData.PixelFmt)
                {
                    fixed (byte* p = &m_pcData.Image[0])
                    {
                        PictureFormatTransform.Instance.YUV422Packed_To_DIB(PictureFormatTransform.YUV422_Type.yut_YUYV, new IntPtr(p), m_pcCurBmpTmp, (Int32)m_nWidth, (Int32)m_nHeight);
                    }
                }
                else
                {
                    // Unsupported formats stop here with no swap and no signal. A waiting fetch
                    // therefore ends with its own timeout result, which replaces this message in
                    // LastError.
                    LastError = "不支持的像素格式.";
                    return;
                }
            }
            
            // The filled work buffer becomes the current frame, and the previously current buffer
            // becomes the next work buffer. The lock covers only this pointer exchange, so
            // conversion itself never blocks fetchImageExt.
            lock (m_pcLockerForBmp)
            {
                IntPtr pcPtr = m_pcCurBmpTmp;
                m_pcCurBmpTmp = m_pcCurBmp;
                m_pcCurBmp = pcPtr;
            }

            // The signal is raised only after the swap, so a woken fetch always finds a fully
            // converted frame in m_pcCurBmp.
            m_pcImgEvent.Set();
        }

        //停止相机设备采集
        protected override bool stopEx()
        {
            // Nothing to stop counts as success. Exceptions are also reported as success, with the
            // message kept in LastError.
            if (null == m_pcDev)
                return true;
            if (!m_pcDev.StreamGrabber.IsStart)
                return true;
            try
            {
                m_pcDev.StreamGrabber.ImageGrabbed -= OnImageGrabbed;
                m_pcDev.ShutdownGrab();
                // Resetting discards a signal left over from before the stop. Without it, the
                // first fetch after a restart could return immediately with a stale frame.
                m_pcImgEvent.Reset();
            }
            catch (System.Exception e)
            {
                LastError = e.Message;
            }
            return true;
        }

        //强制IP
        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {	
            // Both network methods re-enumerate devices and match the stored key exactly with
            // CompareTo. They use the library's own Index of the match, not the loop position, and
            // fail when no device has the key.
            int nIndex = -1;
            List<ThridLibray.IDeviceInfo> pList = ThridLibray.Enumerator.EnumerateDevices();
            for (int i = 0; i < pList.Count; i++)
            {
                ThridLibray.IDeviceInfo pIDeviceInfo = pList[i];
                if (pIDeviceInfo.Key.CompareTo(m_strID) == 0)
                {
                    nIndex = pList[i].Index;
                    break;
                }
            }
            if (nIndex >= 0)
                return ThridLibray.Enumerator.GigeForceIP(nIndex, strAddress, strSubNet, strDefaultGateWay);
            return false;
        }
		
        //获取相机设备的网络信息
        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            // The out values are set to empty strings first so they are defined even when no
            // device matches. The MAC address the library returns is read and discarded.
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";
            int nIndex = -1;
            List<ThridLibray.IDeviceInfo> pList = ThridLibray.Enumerator.EnumerateDevices();
            for (int i = 0; i < pList.Count; i++)
            {
                ThridLibray.IDeviceInfo pIDeviceInfo = pList[i];
                if (pIDeviceInfo.Key.CompareTo(m_strID) == 0)
                {
                    nIndex = pList[i].Index;
                    break;
                }
            }
            string strMacAddress = "";
            if (nIndex < 0)
                return false;
			return ThridLibray.Enumerator.GigeCameraNetInfo(nIndex, out strMacAddress, out strAddress, out strSubNet, out strDefaultGateWay);
        }

        /// <summary>
        /// Called by the library when the device drops off the network. It stops the grab loop,
        /// disposes the device and clears m_pcDev, so the next initExt enumerates and opens it from
        /// scratch.
        /// </summary>
        void OnConnectLoss(object sender, EventArgs e)
        {
            m_pcDev.ShutdownGrab();
            m_pcDev.Dispose();
            m_pcDev = null;
        }

        //触发一次
        public override bool trigger()
        {
            //软触发:
            //相机设备必须处于取图状态下.
            try
            {
                // A software trigger is sent only when the device's trigger set is open. Otherwise
                // the method returns true without doing anything. A null m_pcDev throws inside the
                // try and is reported as false.
                if (m_pcDev.TriggerSet.IsOpen)
                {
                    // The event is cleared before triggering so that only a frame published after
                    // this point satisfies the following fetch.
                    m_pcImgEvent.Reset();
                    if (!m_pcDev.ExecuteSoftwareTrigger())
                    {
                        LastError = "触发失败";
                        return false;
                    }
                }
            }
            catch (System.Exception e)
            {
                LastError = e.Message;
                return false;
            }

            return true;
        }

        //取图的具体实现
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS = 5000)
        {
            // m_nWidth and m_nHeight are unsigned, so this rejects zero. They stay zero until a
            // ROI has been read from the device.
            if (m_nWidth <= 0 || m_nHeight <= 0)
            {
                LastError = "相机分辨率不能为0";
                return false;
            }
            Boolean bRet = true;
            //等待新帧
            if (m_pcImgEvent.WaitOne((int)nFetchTimeOutMS))
            {
                //将当前帧写入到bitmap中
                if (null != pcBmp)
                {
                    // The caller's bitmap is reused only when its size and format match the
                    // current frame. Otherwise it is disposed, and a new one is handed back
                    // through the ref parameter.
                    if (pcBmp.Width != m_nWidth || pcBmp.Height != m_nHeight || pcBmp.PixelFormat != m_pcCurFmt)
                    {
                        pcBmp.Dispose();
                        pcBmp = null;
                    }
                }

                if(null == pcBmp)
                {
                    try
                    {
                        pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, m_pcCurFmt);
                        // An 8-bit indexed bitmap needs an explicit gray ramp so that pixel values
                        // display as gray levels. Entry i becomes (i, i, i); for example, value
                        // 128 shows as mid gray.
                        if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                        {
                            ColorPalette pcPalette = pcBmp.Palette;
                            for (int i = 0; i < pcPalette.Entries.Length; i++)
                            {
                                pcPalette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                            }
                            pcBmp.Palette = pcPalette;
                        }
                    }
                    catch (System.Exception e)
                    {
                        LastError = "创建帧图像失败:" + e.Message;
                        return false;
                    }
                }
                
                // Locking in the bitmap's own format gives Scan0 and the 4-byte-aligned Stride
                // that the copy below relies on.
                BitmapData pcBmpData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);

                // Take the current frame by swapping it with the third buffer, and copy it under
                // the same lock, so the grab callback cannot free or regrow the buffer being read;
                // it keeps swapping its own two buffers otherwise.
                lock (m_pcLockerForBmp)
                {
                    //交换BMP
                    IntPtr pcPtr = m_pcCurBmp;
                    m_pcCurBmp = m_pcCurBmpTmp1;
                    m_pcCurBmpTmp1 = pcPtr;

                    // The Stride of these formats is rounded to 4 bytes just like dwLine, so the
                    // copy length equals the buffer row size times height. For an 8-bit 1281 ×
                    // 1024 frame that is 1284 × 1024 bytes.
                    memcpy(pcBmpData.Scan0, m_pcCurBmpTmp1, (UInt32)(pcBmpData.Stride * pcBmpData.Height));
                }

                pcBmp.UnlockBits(pcBmpData);
                // With StaticDefine.YS8109105OpenCV set, rectification runs when m_bRectify is on
                // or the multi-function tool reports IsNormalized. Without that flag, it runs only
                // when m_bRectify is on.
                if (StaticDefine.YS8109105OpenCV)
                {
                    if (m_bRectify || SysaLix.Caller.MultiFunctionTool.Instance.IsNormalized)
                    {
                        bool flipyflag = false;
                        // The Y-flip flag passed to clone is chosen by reading a 32-bit value at
                        // offset 28 from the rectifier's function pointer and comparing it with 5.
                        if (5 == Marshal.ReadInt32(Marshal.GetFunctionPointerForDelegate(Rectify.Rectify.instanceGetProcFunc()), 28))
                        {
                            // 市场方法不使用行列互换（但还是留着），但合并参数要考虑到Y翻转
                            flipyflag = true;
                        }
                        // The rectified image is cloned to Format24bppRgb and replaces pcBmp. The
                        // check below therefore passes only when the current frame format is
                        // 24-bit color; otherwise the fetch returns false before the flip, count
                        // and time stamp are applied.
                        pcBmp = Rectify.Rectify.getInstance(string2int(ID), Rectify.Rectify.instanceGetProcFunc()).RectifyBmp(pcBmp, m_bRectify).clone(PixelFormat.Format24bppRgb, flipyflag);
                        if (pcBmp.PixelFormat != m_pcCurFmt)
                            return false;
                    }
                }else{
                    if (m_bRectify)
                    {
                        bool flipyflag = false;
                        if (5 == Marshal.ReadInt32(Marshal.GetFunctionPointerForDelegate(Rectify.Rectify.instanceGetProcFunc()), 28))
                        {
                            // 市场方法不使用行列互换（但还是留着），但合并参数要考虑到Y翻转
                            flipyflag = true;
                        }
                        pcBmp = Rectify.Rectify.getInstance(string2int(ID), Rectify.Rectify.instanceGetProcFunc()).RectifyBmp(pcBmp, m_bRectify).clone(PixelFormat.Format24bppRgb, flipyflag);
                        if (pcBmp.PixelFormat != m_pcCurFmt)
                            return false;
                    }
                }
                // Horizontal and vertical flips are applied after any rectification and replace
                // the bitmap through the ref parameter.
                if (Params.m_bFlipH || Params.m_bFlipV)
                {
                    PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
                }
                // The frame counter advances only for a fetch that produced an image. The Tag
                // carries the DateTime recorded when the callback accepted the frame.
                nFrameIndex++;

                pcBmp.Tag = (object)m_GrabTime; //表示时间戳
            }
            else
            {
                LastError = "取图超时";
                bRet = false;
            }
            
            return bRet;
        }

        //保存参数设置
        public override void saveSetting()
        {
            // Serializes Params and stores the text under this device's key.
            StaticDefine.setCameraSetting(m_strID, Params.toString());
        }

        //用户设置页面
        public override void showConfigWindow()
        {
            // Makes sure the camera is initialized and acquiring before the dialog opens. It
            // remembers whether acquisition was already running so that state can be restored
            // afterwards. If either step fails, the error is shown and anything this method opened
            // is released.
            Boolean bStart = Started;
            if (!bStart)
            {
                init(); //初始化
                if (null == m_pcDev || !m_pcDev.IsOpen)
                {
                    System.Windows.Forms.MessageBox.Show(LastError);
                    return;
                }
                start(null); //开启采集
                if (!Started)
                {
                    System.Windows.Forms.MessageBox.Show(LastError);
                    uninit();
                    return;
                }
            }

            // Snapshot of the values the dialog can change, used to restore them on cancel. The
            // array elements are copied one by one, because assigning the arrays would only share
            // the same array objects.
            CameraParams pcBack = new CameraParams();
            pcBack.m_afGamma[0] = Params.m_afGamma[0];
            pcBack.m_afGamma[1] = Params.m_afGamma[1];
            pcBack.m_afGamma[2] = Params.m_afGamma[2];
            pcBack.m_afWhiteBalance[0] = Params.m_afWhiteBalance[0];
            pcBack.m_afWhiteBalance[1] = Params.m_afWhiteBalance[1];
            pcBack.m_afWhiteBalance[2] = Params.m_afWhiteBalance[2];
            pcBack.m_bTrigger = Params.m_bTrigger;
            pcBack.m_nExposureUs = Params.m_nExposureUs;
            pcBack.m_fGain = Params.m_fGain;
            pcBack.m_nTriggerDelayUs = Params.m_nTriggerDelayUs;
            pcBack.m_strPixFmt = Params.m_strPixFmt;
            pcBack.m_strTriggerSource = Params.m_strTriggerSource;
            pcBack.m_strWhiteBalanceAuto = Params.m_strWhiteBalanceAuto;

            //显示相机设置窗口
            frmConfig config = new frmConfig(this);
            // OK persists the edited Params. Cancel writes the snapshot back into Params and
            // pushes it to the device with storeParam, which also refreshes the values read back
            // from the camera.
            if (config.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //保存当前参数
                StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
            else//恢复参数
            {
                Params.m_afGamma[0] = pcBack.m_afGamma[0];
                Params.m_afGamma[1] = pcBack.m_afGamma[1];
                Params.m_afGamma[2] = pcBack.m_afGamma[2];
                Params.m_afWhiteBalance[0] = pcBack.m_afWhiteBalance[0];
                Params.m_afWhiteBalance[1] = pcBack.m_afWhiteBalance[1];
                Params.m_afWhiteBalance[2] = pcBack.m_afWhiteBalance[2];
                Params.m_bTrigger = pcBack.m_bTrigger;
                Params.m_nExposureUs = pcBack.m_nExposureUs;
                Params.m_fGain = pcBack.m_fGain;
                Params.m_nTriggerDelayUs = pcBack.m_nTriggerDelayUs;
                Params.m_strPixFmt = pcBack.m_strPixFmt;
                Params.m_strTriggerSource = pcBack.m_strTriggerSource;
                Params.m_strWhiteBalanceAuto = pcBack.m_strWhiteBalanceAuto;
                storeParam();
            }
            pcBack = null;

            // Restores the acquisition state found on entry. A camera that was running is started
            // again; one that was opened only for the dialog is stopped and uninitialized.
            if (bStart)
            {
                start(null);
            }
            else
            {
                stop();
                uninit();
            }

            // After the dialog, m_bRectify follows whether rectification settings exist for this
            // camera's ID, regardless of any value set earlier through setRectifyFlag.
            if (Rectify.Rectify.getInstance(string2int(ID)).HaveRectifyString)  //查看配置的两个参数是否存在
                m_bRectify = true;
            else
                m_bRectify = false;
        }

        //获取相机支持的图像格式
        public override string[] getFormatSupported()
        {
            // Returns the device's pixel formats that can be set and appear in the recognized list
            // below. The result is empty when there is no device or the parameter is missing.
            if (null == m_pcDev)
                return new string[0];
            List<string> pList = new List<string>();
            using (ThridLibray.IEnumParameter pPixelFormat = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImagePixelFormat])
            {
                if (null != pPixelFormat)
                {
                    List<string> pPixFmtList = pPixelFormat.GetAllValues();
                    foreach (string strVal in pPixFmtList)
                    {
                        if(pPixelFormat.CanSetValue(strVal))
                        {
                            if (strVal.CompareTo("Mono8") == 0
                                || strVal.CompareTo("Mono10") == 0
                                || strVal.CompareTo("Mono12") == 0
                                || strVal.CompareTo("Mono16") == 0
                                || strVal.CompareTo("RGB8Packed") == 0
                                || strVal.CompareTo("BGR8") == 0
                                || strVal.CompareTo("YUV422Packed") == 0
                                || strVal.CompareTo("BayerGB8") == 0
                                || strVal.CompareTo("BayerGR8") == 0
                                || strVal.CompareTo("BayerRG8") == 0
                                || strVal.CompareTo("BayerBG8") == 0)
                            {
                                pList.Add(strVal);
                            }
                        }
                    }
                }
            }
            return pList.ToArray();
        }

        /// <summary>
        /// Trigger sources and white-balance modes are returned exactly as the device lists them,
        /// with no filtering, or as an empty array when there is no device.
        /// </summary>
        public override string[] getTriggerSourceSupported()
        {
            if (null == m_pcDev)
                return new string[0];
            List<string> pList = new List<string>();
            using (ThridLibray.IEnumParameter pTriggerSource = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.TriggerSource])
            {
                if (null != pTriggerSource)
                {
                    List<string> pPixFmtList = pTriggerSource.GetAllValues();
                    foreach (string strVal in pPixFmtList)
                    {
                        pList.Add(strVal);
                    }
                }
            }
            return pList.ToArray();
        }

        //获取白平衡方式
        public override string[] getWhiteBalanceModeSupported()
        {
            if (null == m_pcDev)
                return new string[0];
            List<string> pList = new List<string>();
            using (ThridLibray.IEnumParameter pWhiteBalanceAuto = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.BalanceWhiteAuto])
            {
                if (null != pWhiteBalanceAuto)
                {
                    List<string> pPixFmtList = pWhiteBalanceAuto.GetAllValues();
                    for (int i = 0; i < pPixFmtList.Count; i++)
                    {
                        pList.Add(pPixFmtList[i]);
                    }
                }
            }
            return pList.ToArray();
        }

        //加载相机参数
        public override void updateCameraSetting()
        {
            storeParam();
        }

        /// <summary>
        /// The three GPIO methods report success without touching the device, and leave the ref
        /// value unchanged.
        /// </summary>
        public override Boolean setGPIOOutput(Int32 nPos, Boolean bTrue)
        {
            return true;
        }
        public override Boolean getGPIOInput(Int32 nPos, ref Boolean bTrue)
        {
            return true;
        }
        public override Boolean getGPIOOutput(Int32 nPos, ref Boolean bTrue)
        {
            return true;
        }

        /// <summary>
        /// Copies the device's current settings into Params and needs an opened m_pcDev. A missing
        /// parameter leaves its field unchanged, except the pixel format, which becomes an empty
        /// string.
        /// </summary>
        public void loadParam()
        {
            //获取相机像素格式
            using (ThridLibray.IEnumParameter pPixelFormat = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImagePixelFormat])
            {
                if (null != pPixelFormat)
                {
                    Params.m_strPixFmt = pPixelFormat.GetValue();
                }
                else
                {
                    Params.m_strPixFmt = "";
                }
            }
            //获取白平衡自动模式
            Boolean bManualRatio = false;
            // bManualRatio becomes true whenever the device reports a non-empty white-balance
            // mode. In that case the three channel ratios are read below.
            using (ThridLibray.IEnumParameter pBalanceWhiteAuto = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.BalanceWhiteAuto])
            {
                if (null != pBalanceWhiteAuto)
                {
                    Params.m_strWhiteBalanceAuto = pBalanceWhiteAuto.GetValue();
                    if (Params.m_strWhiteBalanceAuto.Length == 0)
                    {
                        bManualRatio = false;
                    }
                    else
                    {
                        bManualRatio = true;
                    }
                }
            }
            //获取RAW白平衡通道增益(R,G,B)
            if(bManualRatio)
            {
                using (ThridLibray.IEnumParameter pBalanceRatioSelector = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.BalanceRatioSelector])
                {
                    if (null != pBalanceRatioSelector)
                    {
                        // Up to three selector entries are visited in the order the device lists
                        // them, filling white-balance slots 0 to 2. Fewer entries leave the
                        // remaining slots unchanged.
                        Int32 nReadNum = 3;
                        List<string> pEnumEntries = pBalanceRatioSelector.GetAllValues();
                        for (int i = 0; i < nReadNum; i++)
                        {
                            if (i >= pEnumEntries.Count)
                                break;
                            if (pBalanceRatioSelector.SetValue(pEnumEntries[i]))
                            {
                                using (ThridLibray.IFloatParameter pBalanceRatio = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.BalanceRatio])
                                {
                                    if(null != pBalanceRatio)
                                    {
                                        // Maps the device ratio onto a 0 to 10 scale. For example,
                                        // a range of 1 to 5 with a value of 3 gives (3 − 1) / 4 =
                                        // 0.5, stored as 5.0.
                                        double dMin = pBalanceRatio.GetMinimum();
                                        double dMax = pBalanceRatio.GetMaximum();
                                        double dDiff = dMax - dMin;
                                        double dVal = pBalanceRatio.GetValue() - dMin;
                                        float fRatio = (float)(dVal / dDiff);
                                        Params.m_afWhiteBalance[i] = 10.0f * fRatio; //1.0~10.0
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //获取伽马
            using (ThridLibray.IFloatParameter pGamma = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.Gamma])
            {
                if (null != pGamma)
                {
                    // Only the first gamma slot is loaded, after clamping it into the device
                    // range.
                    double dVal = pGamma.GetValue();
                    if (dVal < pGamma.GetMinimum()) dVal = pGamma.GetMinimum();
                    if (dVal > pGamma.GetMaximum()) dVal = pGamma.GetMaximum();
                    Params.m_afGamma[0] = (float)dVal;//0.5~4.0
                }
            }
            //获取触发模式
            using (ThridLibray.IEnumParameter pTriggerMode = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.TriggerMode])
            {
                if (null != pTriggerMode)
                {
                    string strVal = pTriggerMode.GetValue();
                    // Only the exact string "On" counts as trigger mode; any other value turns
                    // m_bTrigger off.
                    if (strVal.CompareTo("On") == 0) Params.m_bTrigger = true;
                    else Params.m_bTrigger = false;
                }
            }
            //获取触发源
            using (ThridLibray.IEnumParameter pTriggerSource = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.TriggerSource])
            {
                if (null != pTriggerSource)
                {
                    Params.m_strTriggerSource = pTriggerSource.GetValue();
                }
            }
            //获取触发延时
            using (ThridLibray.IFloatParameter pTriggerDelay = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.TriggerDelay])
            {
                if (null != pTriggerDelay)
                {
                    // Trigger delay and exposure time are truncated to whole numbers when stored
                    // in the integer fields.
                    Params.m_nTriggerDelayUs = (int)pTriggerDelay.GetValue();
                }
            }
            //获取增益
            using (ThridLibray.IFloatParameter pGain = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.GainRaw])
            {
                if (null != pGain)
                {
                    Params.m_fGain = (float)pGain.GetValue();
                }
            }
            //获取曝光时间
            using (ThridLibray.IFloatParameter pExposureTime = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ExposureTime])
            {
                if (null != pExposureTime)
                {
                    Params.m_nExposureUs = (int)pExposureTime.GetValue();
                }
            }

            //获取图像ROI-Left
            using (ThridLibray.IIntegraParameter pLeft = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageOffsetX])
            {
                if (null != pLeft)
                {
                    // ROI values are read back after storeParam has adjusted them. The width and
                    // height also update m_nWidth and m_nHeight, which size the frame buffers and
                    // the per-frame size check.
                    Params.m_pcROI.X = (Int32)pLeft.GetValue();
                }
            }
            //获取图像ROI-Top
            using (ThridLibray.IIntegraParameter pTop = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageOffsetY])
            {
                if (null != pTop)
                {
                    Params.m_pcROI.Y = (Int32)pTop.GetValue();
                }
            }
            //获取图像ROI-Width
            using (ThridLibray.IIntegraParameter pWidth = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageWidth])
            {
                if (null != pWidth)
                {
                    Params.m_pcROI.Width = (Int32)pWidth.GetValue();
                    m_nWidth = (uint)Params.m_pcROI.Width;
                }
            }
            //获取图像ROI-Height
            using (ThridLibray.IIntegraParameter pHeight = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageHeight])
            {
                if (null != pHeight)
                {
                    Params.m_pcROI.Height = (Int32)pHeight.GetValue();
                    m_nHeight = (uint)Params.m_pcROI.Height;
                }
            }
        }

        //设置参数
        public void storeParam()
        {
            //设置相机像素格式
            using (ThridLibray.IEnumParameter pPixelFormat = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImagePixelFormat])
            {
                // The pixel format is written only when one is stored and the device accepts it;
                // an empty string leaves the device format as it is.
                if (null != pPixelFormat && Params.m_strPixFmt.Length > 0 && pPixelFormat.CanSetValue(Params.m_strPixFmt))
                {
                    pPixelFormat.SetValue(Params.m_strPixFmt);
                }
            }
            //设置白平衡自动模式
            if (Params.m_strWhiteBalanceAuto.Length > 0)
            {
                // bManualRatio starts true. It is cleared only when the mode "Off" is accepted by
                // the device, and only then are the three channel ratios written.
                Boolean bManualRatio = true;
                using (ThridLibray.IEnumParameter pBalanceWhiteAuto = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.BalanceWhiteAuto])
                {
                    if (null != pBalanceWhiteAuto && pBalanceWhiteAuto.CanSetValue(Params.m_strWhiteBalanceAuto))
                    {
                        if (pBalanceWhiteAuto.SetValue(Params.m_strWhiteBalanceAuto))
                        {
                            if (Params.m_strWhiteBalanceAuto.CompareTo("Off") == 0)
                                bManualRatio = false;
                        }
                    }
                }
                //设置RAW白平衡通道增益(R,G,B)
                if (!bManualRatio)
                {
                    using (ThridLibray.IEnumParameter pBalanceRatioSelector = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.BalanceRatioSelector])
                    {
                        if (null != pBalanceRatioSelector)
                        {
                            Int32 nWriteNum = 3;
                            List<string> pEnumEntries = pBalanceRatioSelector.GetAllValues();
                            for (int i = 0; i < nWriteNum; i++)
                            {
                                if (i >= pEnumEntries.Count)
                                    break;
                                if (pBalanceRatioSelector.SetValue(pEnumEntries[i]))
                                {
                                    using (ThridLibray.IFloatParameter pBalanceRatio = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.BalanceRatio])
                                    {
                                        if (null != pBalanceRatio)
                                        {
                                            // The inverse of the mapping in loadParam. A stored
                                            // value of 5.0 on a device range of 1 to 5 gives 5.0 /
                                            // 10 × 4 + 1 = 3.
                                            float fRatio = Params.m_afWhiteBalance[i] / 10.0f;
                                            double dMin = pBalanceRatio.GetMinimum();
                                            double dMax = pBalanceRatio.GetMaximum();
                                            double dDiff = dMax - dMin;
                                            double dVal = fRatio*dDiff + dMin;
                                            pBalanceRatio.SetValue(dVal);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //设置伽马
            using (ThridLibray.IFloatParameter pGamma = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.Gamma])
            {
                if (null != pGamma)
                {
                    // Only gamma slot 0 is sent, clamped into the device's minimum and maximum.
                    double dVal = Params.m_afGamma[0];
                    if (dVal < pGamma.GetMinimum()) dVal = pGamma.GetMinimum();
                    if (dVal > pGamma.GetMaximum()) dVal = pGamma.GetMaximum();
                    pGamma.SetValue(dVal);
                }
            }
            //设置触发模式
            if(Params.m_bTrigger && (Params.m_strTriggerSource != "Software"))
            {
                //相机非Software触发:
                //选择外部触发帧的选择, 区别与其他视频采集卡.
            }
            else
            {
                //非触发模式 或 外部/软触发帧的表达
                using (ThridLibray.IEnumParameter pTriggerSelector = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.TriggerSelector])
                {
                    // FrameStart is selected for free-run and for software triggering. With a
                    // non-Software trigger source enabled, the selector is left as the device has
                    // it.
                    pTriggerSelector.SetValue("FrameStart");
                }
            }   
            using (ThridLibray.IEnumParameter pTriggerMode = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.TriggerMode])
            {
                if (null != pTriggerMode)
                {
                    if (Params.m_bTrigger)
                    {
                        // The trigger delay is written only after the trigger set opens with the
                        // stored source. When triggering is off, an open trigger set is closed.
                        if (m_pcDev.TriggerSet.Open(Params.m_strTriggerSource))
                        {
                            using (ThridLibray.IFloatParameter pTriggerDelay = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.TriggerDelay])
                            {
                                if (null != pTriggerDelay)
                                {
                                    pTriggerDelay.SetValue((double)Params.m_nTriggerDelayUs);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (m_pcDev.TriggerSet.IsOpen)
                        {
                            m_pcDev.TriggerSet.Close();
                        }
                    }
                }
            }

            //设置增益
            using (ThridLibray.IFloatParameter pGain = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.GainRaw])
            {
                if (null != pGain)
                {
                    // The gain is clamped into the device range, and the clamped value is written
                    // back to Params so a later save records what the device received.
                    double dMin = pGain.GetMinimum();
                    double dMax = pGain.GetMaximum();
                    double dVal = Params.m_fGain;
                    if (dVal < dMin) dVal = dMin;
                    if (dVal > dMax) dVal = dMax;
                    pGain.SetValue(dVal);
                    Params.m_fGain = (float)dVal;
                }
            }

            //设置曝光时间
            using (ThridLibray.IFloatParameter pExposureTime = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ExposureTime])
            {
                if (null != pExposureTime)
                {
                    // A non-positive exposure leaves the device's current exposure time untouched.
                    if(Params.m_nExposureUs > 0)
                        pExposureTime.SetValue((double)Params.m_nExposureUs);
                }
            }

            //设置图像ROI
            if(Params.m_pcROI.Width <= 0 || Params.m_pcROI.Height <= 0)
            {
                //获取最大支持分辨率和左上起始点
                using (ThridLibray.IIntegraParameter pLeft = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageOffsetX])
                {
                    // With no usable ROI stored, the full frame is used: offsets go to their
                    // minimums and width and height to their maximums.
                    if (null != pLeft)
                    {
                        pLeft.SetValue(pLeft.GetMinimum());
                        Params.m_pcROI.X = (Int32)pLeft.GetMinimum();
                    }
                }
                using (ThridLibray.IIntegraParameter pTop = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageOffsetY])
                {
                    if (null != pTop)
                    {
                        pTop.SetValue(pTop.GetMinimum());
                        Params.m_pcROI.Y = (Int32)pTop.GetMinimum();
                    }
                }
                using (ThridLibray.IIntegraParameter pWidth = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageWidth])
                {
                    if (null != pWidth)
                    {
                        // The maximum width is rounded down to a multiple of 4 and tried at most
                        // four times, dropping by 4 each time the device reads back a different
                        // value. For example, a maximum of 2594 tries 2592, then 2588, 2584 and
                        // 2580; whatever the device holds afterwards becomes m_nWidth.
                        Int32 nVal = (Int32)pWidth.GetMaximum();
                        nVal = (nVal >> 2) << 2;
                        for (Int32 i = 0; i < 4; i++)
                        {
                            pWidth.SetValue(nVal);
                            if (pWidth.GetValue() == nVal)
                            {
                                break;
                            }
                            nVal -= 4;
                        }
                        m_nWidth = (uint)pWidth.GetValue();
                        Params.m_pcROI.Width = (Int32)m_nWidth;
                    }
                }
                using (ThridLibray.IIntegraParameter pHeight = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageHeight])
                {
                    if (null != pHeight)
                    {
                        // The height is set to the maximum, and m_nHeight is taken from GetMaximum
                        // rather than read back; loadParam at the end replaces it with the
                        // read-back value.
                        pHeight.SetValue(pHeight.GetMaximum());
                        m_nHeight = (uint)pHeight.GetMaximum();
                        Params.m_pcROI.Height = (int)m_nHeight;
                    }
                }
            }
            else
            {
                //设置ImageWidth, 被Padding取整效应影响
                using (ThridLibray.IIntegraParameter pWidth = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageWidth])
                {
                    if (null != pWidth)
                    {
                        // The stored width is clamped into the device range, then rounded down to
                        // a multiple of 4; for example, 1283 becomes 1280. Rejected values step
                        // down by 4 for up to four tries, and the device's final value is kept.
                        if (Params.m_pcROI.Width < pWidth.GetMinimum()) Params.m_pcROI.Width = (Int32)pWidth.GetMinimum();
                        if (Params.m_pcROI.Width > pWidth.GetMaximum()) Params.m_pcROI.Width = (Int32)pWidth.GetMaximum();
                        Params.m_pcROI.Width = (Params.m_pcROI.Width >> 2) << 2;
                        for (Int32 i = 0; i < 4; i++)
                        {
                            pWidth.SetValue(Params.m_pcROI.Width);
                            if (pWidth.GetValue() == Params.m_pcROI.Width)
                            {
                                break;
                            }
                            Params.m_pcROI.Width -= 4;
                        }
                        Params.m_pcROI.Width = (Int32)pWidth.GetValue();
                        m_nWidth = (uint)Params.m_pcROI.Width;
                    }
                }
                //设置ImageHeight, 被Padding取整效应影响
                using (ThridLibray.IIntegraParameter pHeight = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageHeight])
                {
                    if (null != pHeight)
                    {
                        if (Params.m_pcROI.Height < pHeight.GetMinimum()) Params.m_pcROI.Height = (Int32)pHeight.GetMinimum();
                        if (Params.m_pcROI.Height > pHeight.GetMaximum()) Params.m_pcROI.Height = (Int32)pHeight.GetMaximum();

                        // The height is not rounded. If the device reads back a different value,
                        // the loop tries one less, up to 16 times. For example, 1025 on a device
                        // that only keeps even heights settles on 1024 at the second try.
                        for (Int32 i = 0; i < 16; i++)
                        {
                            pHeight.SetValue(Params.m_pcROI.Height);
                            if (pHeight.GetValue() == Params.m_pcROI.Height)
                            {
                                break;
                            }
                            Params.m_pcROI.Height--;
                        }
                        Params.m_pcROI.Height = (Int32)pHeight.GetValue();
                        m_nHeight = (uint)Params.m_pcROI.Height;
                    }
                }

                //设置ImageOffsetX, 被Padding取整效应微量影响
                using (ThridLibray.IIntegraParameter pLeft = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageOffsetX])
                {
                    if (null != pLeft)
                    {
                        // Offsets are written after the size. Each is retried up to 16 times, one
                        // lower per attempt, and the value the device finally holds is stored back
                        // into Params.
                        for (Int32 i = 0; i < 16; i++)
                        {
                            pLeft.SetValue(Params.m_pcROI.X);
                            if (pLeft.GetValue() == Params.m_pcROI.X)
                            {
                                break;
                            }
                            Params.m_pcROI.X--;
                        }
                        Params.m_pcROI.X = (Int32)pLeft.GetValue();
                    }
                }
                //设置ImageOffsetY, 被Padding取整效应微量影响
                using (ThridLibray.IIntegraParameter pTop = m_pcDev.ParameterCollection[ThridLibray.ParametrizeNameSet.ImageOffsetY])
                {
                    if (null != pTop)
                    {
                        for (Int32 i = 0; i < 16; i++)
                        {
                            pTop.SetValue(Params.m_pcROI.Y);
                            if (pTop.GetValue() == Params.m_pcROI.Y)
                            {
                                break;
                            }
                            Params.m_pcROI.Y--;
                        }
                        Params.m_pcROI.Y = (Int32)pTop.GetValue();
                    }
                }
            }

            // Reads every setting back so Params, m_nWidth and m_nHeight reflect the values the
            // device actually accepted after clamping and rounding.
            loadParam(); //设置Padding后再加载图像最终生效的分辨率和左上起始点
        }
    }
}
