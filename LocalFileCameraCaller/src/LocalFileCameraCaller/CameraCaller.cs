/*
 * Defines the camera lifecycle shared by camera types, plus a per-ID instance cache.
 * getInstanceByID or getInstanceByPos creates a camera once and then hands back the same object.
 * init, start, fetchImage, stop and uninit are meant to run in that order; start calls init itself
 * when needed, and uninit calls stop. The protected Ext/Ex hooks do the type-specific work while
 * this class keeps the state flags. When start is given a callback, a background thread fetches
 * frames in a loop and passes each one to it. Errors accumulate in one static LastError shared by
 * all cameras.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;

namespace LocalFileCameraCaller
{
    public abstract class CameraCaller
    {
        protected string m_strID = "";
        public string ID
        {
            get { return m_strID; }
        }
        public static string SettingBasePath
        {
            set
            {
                Definer.StaticDefine.SettingBasePath = value;
            }
        }
        static Dictionary<int, string> s_pcPos2ID = new Dictionary<int, string>();
        static object s_pcLockerForPosID = new object();
        static Dictionary<string, CameraCaller> s_pcCamInstances = new Dictionary<string, CameraCaller>();
        static object s_pcLockerForIns = new object();
        protected CameraCaller()
        {
            LastError = "";
        }
        /// <summary>
        /// Instances are cached per ID under a lock, so two threads asking for the same ID get one
        /// object. An empty ID returns null and sets LastError.
        /// </summary>
        public static CameraCaller getInstanceByID(string strID)
        {
            CameraCaller pcCamera = null;
            if (strID.Length > 0)
            {
                lock (s_pcLockerForIns)
                {
                    if (s_pcCamInstances.ContainsKey(strID))
                    {
                        pcCamera = s_pcCamInstances[strID];
                    }
                    else
                    {
                        pcCamera = getInstanceByIDEx(strID);
                        s_pcCamInstances.Add(strID, pcCamera);
                    }
                }
            }
            else
            {
                LastError = "相机ID未指定或ID不存在";
            }
            return pcCamera;
        }
        /// <summary>
        /// Positions map through the list from getCameraIDs: 0 gives FileCam01 and 3 gives
        /// FileCam04. Anything outside 0..3 gives an empty ID and so a null camera. Only non-empty
        /// lookups are cached.
        /// </summary>
        public static CameraCaller getInstanceByPos(int nPos)
        {
            string strCameraID = "";
            lock (s_pcLockerForPosID)
            {
                if (s_pcPos2ID.ContainsKey(nPos))
                {
                    strCameraID = s_pcPos2ID[nPos];
                }
                else
                {
                    strCameraID = getIDByPos(nPos);
                    if (strCameraID.Length > 0)
                    {
                        s_pcPos2ID.Add(nPos, strCameraID);
                    }
                }
            }
            return getInstanceByID(strCameraID);
        }
        /// <summary>
        /// Static, so every camera writes the same message. init, start and stop append a bracketed
        /// tag to it instead of replacing it.
        /// </summary>
        public static string LastError { get; set; }
        public bool Inited
        {
            get { return m_bInited; }
        }
        public bool Started
        {
            get { return m_bStarted; }
        }
        public uint Width
        {
            get { return m_nWidth; }
        }
        public uint Height
        {
            get { return m_nHeight; }
        }
        public uint TimeOutMS
        {
            get { return m_nTimeOutMS; }
        }
        public bool init()
        {
            if (Inited)
            {
                return true;
            }
            if (initExt())
            {
                m_bInited = true;
                return true;
            }
            LastError += "[初始化失败]";
            return false;
        }
        public void uninit()
        {
            if (!Inited)
            {
                return;
            }
            stop();
            uninitExt();
            m_bInited = false;
        }
        bool m_bInited;
        bool m_bStarted;
        protected uint m_nWidth = 0;
        protected uint m_nHeight = 0;
        uint m_nTimeOutMS;
        public delegate bool ImageArrived(Bitmap pcBmp, uint nIndex);
        ImageArrived m_fnImageArrived = null;
        Thread m_pcFetcher = null;
        bool m_bStopFetcher;
        bool m_bFetcherStopped;
        /// <summary>
        /// The timeout and callback are stored before the fetcher thread starts, so the thread
        /// never sees them unset. Without a callback, frames are pulled only through fetchImage.
        /// </summary>
        public bool start(ImageArrived fnCallBack = null, uint nFetchTimeOutMS = 1000)
        {
            if (Started)
            {
                return true;
            }
            if (!Inited)
            {
                if (!init())
                {
                    return false;
                }
            }
            if (startEx())
            {
                m_nTimeOutMS = nFetchTimeOutMS;
                m_fnImageArrived = fnCallBack;
                m_bStarted = true;
                if (m_fnImageArrived != null)
                {
                    m_pcFetcher = new Thread(ImageFetcher);
                    m_bStopFetcher = false;
                    m_pcFetcher.Start();
                }
                return true;
            }
            LastError += "[启动失败]";
            return false;
        }
        /// <summary>
        /// The fetcher is told to stop and polled every 500 ms. One fetch can wait for a trigger
        /// and then sleep after a failed load, so with a 1000 ms timeout stop may wait about 2.5 s.
        /// Started is cleared only when stopEx succeeds.
        /// </summary>
        public bool stop()
        {
            if (!Started)
            {
                return true;
            }
            if (m_pcFetcher != null)
            {
                m_bFetcherStopped = false;
                m_bStopFetcher = true;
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

        object m_pcLockerForFetch = new object();
        /// <summary>
        /// The lock serialises the fetcher thread with any direct caller, so the frame position and
        /// bitmap reuse in fetchImageExt never run concurrently.
        /// </summary>
        public bool fetchImage(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS = 1000)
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
        /// Ownership rule: when the callback returns true, it keeps the bitmap and the next fetch
        /// allocates a new one. When it returns false, the same bitmap goes back into fetchImage,
        /// which may overwrite or dispose it.
        /// </summary>
        void ImageFetcher()
        {
            Bitmap pcBmp = null;
            uint nIndex = 0;
            while (!m_bStopFetcher)
            {
                if (fetchImage(ref pcBmp, ref nIndex, TimeOutMS))
                {
                    if (m_fnImageArrived(pcBmp, nIndex))
                    {
                        pcBmp = null;
                    }
                }
            }
            if (pcBmp != null)
            {
                pcBmp.Dispose();
            }
            // stop polls this flag, so it must be set only after the loop has exited.
            m_bFetcherStopped = true;
        }

        /// <summary>
        /// Returns the text between the first head tag and the first tail tag and cuts that whole
        /// tagged span out of str. If a tag is absent or the tail comes first, it returns an empty
        /// string and leaves str unchanged.
        /// </summary>
        protected string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strBody = "";
            int nHeadPos = str.IndexOf(strHeadTag);
            int nTailPos = str.IndexOf(strTailTag);
            if (nHeadPos < nTailPos && nHeadPos >= 0 && nTailPos < str.Length)
            {
                strBody = str.Substring(nHeadPos + strHeadTag.Length,
                    nTailPos - nHeadPos - strHeadTag.Length);
                str = str.Remove(nHeadPos, nTailPos - nHeadPos + strTailTag.Length);
            }
            return strBody;
        }


        private static CameraCaller getInstanceByIDEx(string strID)
        {
            return new LocalFileCam(strID);
        }

        private static string getIDByPos(int nPos)
        {
            string strRes = "";
            string[] strAllIDs = getCameraIDs();
            if (nPos >= 0 && nPos < strAllIDs.Length)
            {
                strRes = strAllIDs[nPos];
            }
            return strRes;
        }

        public static string[] getCameraIDs()
        {
            return new string[] { "FileCam01", "FileCam02", "FileCam03", "FileCam04" };
        }

        public static string Brand { get { return "LocalFile"; }
        }

        public abstract bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay);

        public abstract bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay);

        protected abstract bool initExt();

        protected abstract void uninitExt();

        protected abstract bool startEx();

        protected abstract bool stopEx();
        public abstract bool trigger();

        public abstract bool setGPIOOutput(int nPos, bool bTrue);

        public abstract bool getGPIOInput(int nPos, ref bool bTrue);

        public abstract bool getGPIOOutput(int nPos, ref bool bTrue);

        /// <summary>
        /// The bitmap passed in through pcBmp may be reused, or disposed and replaced, as
        /// LocalFileCam does.
        /// </summary>
        protected abstract bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS);

        public abstract void showConfigWindow();

        public abstract void saveSetting();
        public abstract void updateCameraSetting();
        /// <summary>
        /// Each camera owns one parameter set, which LocalFileCam loads from its settings file and
        /// the config dialog edits in place.
        /// </summary>
        CameraParams m_pcCameraParams = new CameraParams();
        internal CameraParams Params { get { return m_pcCameraParams; } }


    }

}
