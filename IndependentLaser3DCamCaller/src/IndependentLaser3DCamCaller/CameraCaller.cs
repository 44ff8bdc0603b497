/*
 * Manages camera objects behind a static registry: getInstanceByID creates one object per ID and
 * caches it, and getInstanceByPos maps a position to an ID taken from that cache. Each object goes
 * through init, start, stop and uninit, where the public methods keep the state flags and call
 * abstract hooks that a subclass implements. start can launch a background thread that loops over
 * fetchImage and hands each frame to a callback, while fetchImage serializes access under a lock.
 * Static helpers save a 16-bit grayscale bitmap as raw bytes plus a width,height sidecar file and
 * load it back, and LastError carries the latest error text for every instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Ext = System.Math;
using Definer;
using System.Threading;
using System.Drawing;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace IndependentLaser3DCamCaller
{
    public abstract class CameraCaller
    {
        /// <summary>
        /// Camera identifier; the registry keys instances by it, and init loads the stored setting
        /// text for it.
        /// </summary>
        protected String m_strID = "";
        /// <summary>
        /// Settings read and written by getSetting and setSetting and filled from stored text in
        /// init; subclasses reach it through Params.
        /// </summary>
        private CameraParams m_pcCameraParams = new CameraParams();

        public String ID
        {
            get { return m_strID; }
        }

        public static String SettingBasePath { set { StaticDefine.SettingBasePath = value; } }

        /// <summary>
        /// Returns the cached object for an ID and creates it on first request. The lookup and the
        /// add happen under one lock, so two threads asking for the same new ID get the same
        /// object. An empty ID returns null and sets LastError.
        /// </summary>
        public static CameraCaller getInstanceByID(String strID)
        {
            CameraCaller pcResult = null;
            if (strID.Length > 0)
            {
                lock (s_pcLockerForIns)
                {
                    if (!s_pcCamInstances.ContainsKey(strID))
                    {
                        pcResult = getInstanceByIDEx(strID);
                        s_pcCamInstances.Add(strID, pcResult);
                    }
                    else
                    {
                        pcResult = s_pcCamInstances[strID];
                    }
                }
            }
            else
            {
                LastError = "相机ID不能为空";
            }
            return pcResult;
        }

        /// <summary>
        /// Resolves a position to an ID and then delegates to getInstanceByID. Only non-empty
        /// results are cached, so an unresolved position is looked up again on the next call. An
        /// unresolved position yields an empty ID, so the result is null with LastError set.
        /// </summary>
        public static CameraCaller getInstanceByPos(int nPos)
        {
            String strID = "";
            lock (s_pcLockerForPosID)
            {
                if (!s_pcPos2ID.ContainsKey(nPos))
                {
                    // The position lock is still held while getIDByPos takes the instance lock, so
                    // the order here is position lock, then instance lock.
                    strID = getIDByPos(nPos);
                    if (strID.Length > 0)
                    {
                        s_pcPos2ID.Add(nPos, strID);
                    }
                }
                else
                {
                    strID = s_pcPos2ID[nPos];
                }
            }
            return getInstanceByID(strID);
        }

        internal CameraParams Params { get { return m_pcCameraParams; } }

        /// <summary>
        /// Returns the settings as tagged text in the format that fromString parses.
        /// </summary>
        public String getSetting()
        {
            return m_pcCameraParams.toString();
        }
        /// <summary>
        /// Parses the text into the settings and then calls updateCameraSetting so the subclass can
        /// apply the new values. Text that fails to parse partway leaves the later fields
        /// unchanged; see fromString.
        /// </summary>
        public void setSetting(String str) {
            m_pcCameraParams.fromString(str); 
            updateCameraSetting();
        }
        
        protected CameraCaller()
        {
            // LastError is static, so creating any camera clears the error text for all of them.
            LastError = "";
        }

        /// <summary>
        /// Shared by every instance and by the static helpers. Failures in init, start and stop
        /// append a bracketed tag to the existing text instead of replacing it.
        /// </summary>
        public static String LastError { get; set;}

        private bool m_bInited = false;
        private bool m_bStarted = false;
        protected UInt32 m_nWidth;
        protected UInt32 m_nHeight;
        private UInt32 m_nTimeOutMS;
        /// <summary>
        /// Callback used by the fetch thread. Returning true tells the loop that the bitmap was
        /// taken, so the next fetch starts with null instead of that bitmap.
        /// </summary>
        public delegate bool ImageArrived(Bitmap pcBmp, UInt32 nIndex);
        private ImageArrived m_fnImageArrived = null;
        private Thread m_pcFetcher = null;
        /// <summary>
        /// Set by stop to end the fetch loop; the loop sets m_bFetcherStopped when it exits.
        /// </summary>
        private bool m_bStopFetcher = false;
        private bool m_bFetcherStopped = false;
        /// <summary>
        /// Serializes fetchImage between the fetch thread and direct callers.
        /// </summary>
        private Object m_pcLockerForFetch = new Object();

        public abstract Boolean GigeForceIP(String strAddress, String strSubNet, String strDefaultGateWay);
        public abstract Boolean GigeNetInfo(out String strAddress, out String strSubNet, out String strDefaultGateWay);

        public Boolean Inited { get { return m_bInited; } }
        public Boolean Started { get { return m_bStarted; } }
        public UInt32 Width { get { return m_nWidth; } }
        public UInt32 Height { get { return m_nHeight; } }
        public UInt32 TimeOutMS { get { return m_nTimeOutMS; } }


        /// <summary>
        /// Loads the stored setting text for this ID into Params before initExt runs, so the
        /// subclass initializes with the saved values. A second call returns true without
        /// initializing again.
        /// </summary>
        public Boolean init()
        {
            if (Inited) return true;
            Params.fromString(StaticDefine.getCameraSetting(m_strID));
            if (initExt())
            {
                m_bInited = true;
                return true;
            }
            LastError += "[初始化失败]";
            return false;
        }
        protected abstract Boolean initExt();

        /// <summary>
        /// Stops capture first, so the fetch thread and the hardware have halted before uninitExt
        /// runs.
        /// </summary>
        public void uninit()
        {
            if (!Inited) return;
            stop();
            uninitExt();
            m_bInited = false;
        }
        protected abstract void uninitExt();

        /// <summary>
        /// Initializes on demand and then starts the hardware through startEx. With a callback, a
        /// thread loops on fetchImage and delivers frames; without one, the caller polls
        /// fetchImage. The timeout given here applies only to the thread's fetches.
        /// </summary>
        public Boolean start(ImageArrived fnCallBack = null, UInt32 nFetchTimeOutMS = 1000)
        {
            if (Started) return true;
            if (!Inited && !init()) return false;
            if (startEx())
            {
                m_nTimeOutMS = nFetchTimeOutMS;
                m_fnImageArrived = fnCallBack;
                if (m_fnImageArrived != null)
                {
                    m_pcFetcher = new Thread(ImageFetcher);
                    // The flag is cleared before the thread starts, so a flag left set by an
                    // earlier stop does not end the new loop at once.
                    m_bStopFetcher = false;
                    m_pcFetcher.Start();
                }
                // This flag is set after the thread starts, so the thread's first fetches can
                // return false until this line runs; the loop just tries again.
                m_bStarted = true;
                return true;
            }
            LastError += "[启动失败]";
            return false;
        }
        protected abstract Boolean startEx();

        /// <summary>
        /// Ends the fetch thread before stopEx, so no fetch is running when the hardware stops.
        /// </summary>
        public Boolean stop()
        {
            if (!Started) return true;
            if (m_pcFetcher != null)
            {
                // The done flag is reset before the signal, so the wait below ends only after the
                // loop has seen this stop request.
                m_bFetcherStopped = false;
                m_bStopFetcher = true;
                // Polls every 500 ms. The loop checks the stop flag only between fetches, so the
                // wait can include a whole fetch timeout and callback; with the default 1000 ms
                // timeout it can take about 1.5 s.
                while (!m_bFetcherStopped)
                {
                    Thread.Sleep(500);
                }
                m_pcFetcher = null;
            }
            if (stopEx())
            {
                m_bStarted = false;
                return true;
            }
            LastError += "[停止失败]";
            return false;
        }
        protected abstract Boolean stopEx();

        /// <summary>
        /// Checks the started flag inside the lock, so a direct caller and the fetch thread never
        /// run fetchImageExt at the same time. The bitmap is passed by ref so the subclass can fill
        /// it or replace it.
        /// </summary>
        public Boolean fetchImage(ref Bitmap pcBmp, ref UInt32 nFrameIndex, UInt32 nFetchTimeOutMS = 1000)
        {
            lock (m_pcLockerForFetch)
            {
                if (!m_bStarted)
                {
                    LastError = "相机尚未启动.";
                    return false;
                }

                return fetchImageExt(ref pcBmp, ref nFrameIndex, nFetchTimeOutMS);
            }
        }

        /// <summary>
        /// Runs on the thread created by start. A bitmap that the callback does not take, because
        /// it returned false, is passed back into the next fetch.
        /// </summary>
        private void ImageFetcher()
        {
            Bitmap pcBmp = null;
            UInt32 nFrmIdx = 0;
            while (!m_bStopFetcher)
            {
                if (fetchImage(ref pcBmp, ref nFrmIdx, TimeOutMS))
                {
                    if (m_fnImageArrived(pcBmp, nFrmIdx))
                    {
                        pcBmp = null;
                    }
                }
            }
            // Tells stop that the loop has exited.
            m_bFetcherStopped = true;
        }

        public abstract Boolean trigger();
        public abstract Boolean setGPIOOutput(Int32 nPos, Boolean bTrue);
        public abstract Boolean getGPIOInput(Int32 nPos, ref Boolean bTrue);
        public abstract Boolean getGPIOOutput(Int32 nPos, ref Boolean bTrue);

        protected abstract Boolean fetchImageExt(ref Bitmap pcBmp, ref UInt32 nFrameIndex, UInt32 nFetchTimeOutMS);

        /// <summary>
        /// Extracts the text between the first head tag and the first tail tag, then removes the
        /// whole tagged span from str so a later search does not read it again. Example: for
        /// '&lt;A&gt;7&lt;/A&gt;&lt;B&gt;1&lt;/B&gt;' with tags &lt;A&gt; and &lt;/A&gt;, the head
        /// is at 0 and the tail at 4, so the method returns '7' and leaves '&lt;B&gt;1&lt;/B&gt;'.
        /// If a tag is missing or the tail comes first, str stays unchanged and the result is
        /// empty.
        /// </summary>
        protected String getAndRemoveBody(ref String str, String strHeadTag, String strTailTag)
        {
            String strResult = "";
            int nHeadTagPos = str.IndexOf(strHeadTag);
            int nTailTagPos = str.IndexOf(strTailTag);
            if (nHeadTagPos < nTailTagPos && nHeadTagPos >= 0 && nTailTagPos < str.Length)
            {
                strResult = str.Substring(nHeadTagPos + strHeadTag.Length, nTailTagPos - nHeadTagPos - strHeadTag.Length);
                str = str.Remove(nHeadTagPos, nTailTagPos - nHeadTagPos + strTailTag.Length);
            }
            return strResult;
        }

        public abstract void showConfigWindow();
        public abstract void updateCameraSetting();

        //保存为Raw16格式数据
        public static void SaveRaw16(String strFileName, Bitmap bmp16)
        {
            // Locks the bits in the bitmap's own pixel format, so the bytes are written without
            // conversion.
            BitmapData pcData = bmp16.LockBits(new Rectangle(Point.Empty, bmp16.Size), ImageLockMode.ReadOnly, bmp16.PixelFormat);
            try
            {
                using (FileStream file_stream = new FileStream(strFileName, FileMode.Create))
                {
                    // Stride includes any row padding, so the file holds Stride*Height bytes.
                    // LoadRaw16 accepts only exactly width*height*2 bytes, so only 16-bit rows
                    // without padding reload; for example, width 3 gives 6-byte rows padded to an
                    // 8-byte stride.
                    int nSize = pcData.Stride * pcData.Height;
                    Byte[] data = new Byte[nSize];
                    Marshal.Copy(pcData.Scan0, data, 0, nSize);
                    file_stream.Write(data, 0, nSize);
                }
                //保存信息文件
                using (FileStream file_stream = new FileStream(strFileName + ".info", FileMode.Create))
                {
                    // The sidecar holds 'width,height' in the system default encoding, and
                    // LoadRaw16 splits it on the comma.
                    Byte[] data = Encoding.Default.GetBytes(String.Format("{0},{1}", pcData.Width, pcData.Height));
                    file_stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Unlocks in finally so the bitmap is released even if a write throws.
                bmp16.UnlockBits(pcData);
            }
        }
        //读取Raw16格式数据
        public static Bitmap LoadRaw16(String strFileName)
        {
            // Returns null with LastError set when either file is missing, the sizes disagree, or
            // any exception occurs, including a malformed sidecar.
            try
            {
                Int32 nWidth = 0;
                Int32 nHeight = 0;
                //读取信息文件
                if (File.Exists(strFileName + ".info"))
                {
                    using (FileStream file_stream = new FileStream(strFileName + ".info", FileMode.Open))
                    {
                        Byte[] data = new Byte[file_stream.Length];
                        file_stream.Read(data, 0, data.Length);
                        String strInfo = Encoding.Default.GetString(data);
                        String[] astrSize = strInfo.Split(',');
                        nWidth = Int32.Parse(astrSize[0]);
                        nHeight = Int32.Parse(astrSize[1]);
                    }
                }
                else
                {
                    LastError = String.Format("Raw16信息文件:\"{0}\" 不存在", strFileName + ".info");
                    return null;
                }
                //读取Raw16文件
                if (File.Exists(strFileName))
                {
                    using (FileStream file_stream = new FileStream(strFileName, FileMode.Open))
                    {
                        // Example: a sidecar of 640,480 requires a raw file of exactly 640*480*2 =
                        // 614400 bytes.
                        if (file_stream.Length != nWidth * nHeight * 2)
                        {
                            LastError = "Raw16文件和对应的信息文件中尺寸信息不匹配.";
                            return null;
                        }
                        Byte[] srcData = new Byte[file_stream.Length];
                        file_stream.Read(srcData, 0, srcData.Length);
                        Bitmap bmp16 = new Bitmap(nWidth, nHeight, PixelFormat.Format16bppGrayScale);
                        BitmapData data16 = bmp16.LockBits(new Rectangle(Point.Empty, bmp16.Size), ImageLockMode.ReadWrite, bmp16.PixelFormat);
                        // When rows have no padding, the buffer is copied in one block; otherwise
                        // each row is copied separately.
                        if (data16.Stride == data16.Width * 2)
                        {
                            Marshal.Copy(srcData, 0, data16.Scan0, data16.Stride * data16.Height);
                        }
                        else
                        {
                            unsafe
                            {
                                Byte* pSrc = (Byte*)data16.Scan0.ToPointer();
                                IntPtr ptr = new IntPtr(pSrc);
                                // Each row copies Width*2 bytes from the packed buffer and
                                // advances the destination by Stride. For width 3, source offsets
                                // step by 6 bytes while the destination steps by 8.
                                for (int i = 0; i < data16.Height; i++)
                                {
                                    Marshal.Copy(srcData, i * data16.Width * 2, ptr, data16.Width * 2);
                                    ptr = IntPtr.Add(ptr, data16.Stride);
                                }
                            }
                        }
                        bmp16.UnlockBits(data16);
                        return bmp16;
                    }
                }
                else
                {
                    LastError = String.Format("Raw16文件:\"{0}\" 不存在", strFileName);
                    return null;
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Cache from position to ID, guarded by its own lock.
        /// </summary>
        private static Dictionary<int, String> s_pcPos2ID = new Dictionary<int, string>();
        private static Object s_pcLockerForPosID = new Object();
        /// <summary>
        /// One cached object per ID, guarded by s_pcLockerForIns.
        /// </summary>
        private static Dictionary<String, CameraCaller> s_pcCamInstances = new Dictionary<string, CameraCaller>();
        private static Object s_pcLockerForIns = new Object();
        /// <summary>
        /// Creates the concrete camera object. getInstanceByID calls it only while holding the
        /// instance lock.
        /// </summary>
        private static CameraCaller getInstanceByIDEx(String strID)
        {
            CameraCaller pcResult = null;
            pcResult = new IndependentLaser3DCam(strID);
            return pcResult;
        }
        /// <summary>
        /// Positions index into the IDs of instances that are already cached, so a position
        /// resolves only after some camera has been created by ID. Out-of-range positions give an
        /// empty string.
        /// </summary>
        private static String getIDByPos(int nPos)
        {
            String strID = "";
            String[] strIDs = getCameraIDs();
            if (nPos >= 0 && nPos < strIDs.Length)
            {
                strID = strIDs[nPos];
            }
            return strID;
        }

        /// <summary>
        /// Copies the keys under the instance lock, so the returned array is a snapshot that later
        /// additions do not change.
        /// </summary>
        public static String[] getCameraIDs()
        {
            String[] strIDs = new String[0];
            lock (s_pcLockerForIns)
            {
                strIDs = new String[s_pcCamInstances.Count];
                int nIdx = 0;
                foreach (String strID in s_pcCamInstances.Keys)
                {
                    strIDs[nIdx++] = strID;
                }
            }
            return strIDs;
        }

        public static String Brand { get { return "LORVILORIndependentLaser3DCam"; } }
    }
}
