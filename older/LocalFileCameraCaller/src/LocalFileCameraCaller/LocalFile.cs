/*
 * Provides image sources through an abstract camera lifecycle, implemented by a camera that
 * replays image files from disk as frames. Callers get a shared instance by ID, or by position
 * among sixteen fixed IDs. getInstanceByID creates one object per ID and reuses it, and the new
 * camera loads its CameraParams from the text StaticDefine stores for that ID. A camera must be
 * initialised and then started (start initialises on demand). After that, fetchImage hands frames
 * out, either to direct callers or to a background thread that passes each frame to a callback.
 * CameraParams turns settings into a tagged text form and back, and showConfigWindow and
 * saveSetting write that text to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using PictureFormatTransformCaller;
using SysaLix.MultiLanguage;
using Definer;


namespace LocalFileCameraCaller
{
    /// <summary>
    /// 相机调用接口
    /// </summary>
    public abstract class CameraCaller
    {
        /// <summary>
        /// One language manager, keyed by this assembly's name, supplies the localized error texts;
        /// the Chinese strings in the calls are the fallbacks.
        /// </summary>
        private static LanguageManager languageManager = MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// GigE相机强制IP
        /// </summary>
        /// <param name="strAddress"></param>
        /// <param name="strSubNet"></param>
        /// <param name="strDefaultGateWay"></param>
        /// <returns></returns>
        public abstract bool GigeForceIP(String strAddress, String strSubNet, String strDefaultGateWay);
        /// <summary>
        /// GigE获取网络信息
        /// </summary>
        /// <param name="strAddress"></param>
        /// <param name="strSubNet"></param>
        /// <param name="strDefaultGateWay"></param>
        /// <returns></returns>
        public abstract bool GigeNetInfo(out String strAddress, out String strSubNet, out String strDefaultGateWay);

        //图像宽度
        protected uint m_nWidth = 0;
        //图像高度
        protected uint m_nHeight = 0;
        //相机ID
        protected String m_strID = "";
        public String ID
        {
            get { return m_strID; }
        }

        /// <summary>
        /// Settings owned by this instance. LocalFileCam fills them from the stored text in its
        /// constructor and reads them on every fetch.
        /// </summary>
        private CameraParams m_pcCameraParams = new CameraParams();

        /// <summary>
        /// 基础路径
        /// </summary>
        public static String SettingBasePath
        {
            set
            {
                // The folder is shared by all cameras, and only settings loaded or saved after the
                // change use the new folder.
                StaticDefine.SettingBasePath = value;
            }
        }

        //实力添加互斥锁
        private object m_pcLockerForFetch = new object();
        //相机是否工作状态
        private bool m_bStarted = false;
        //相机是否初始化状态
        private bool m_bInited = false;

        /// <summary>
        /// 初始化相机
        /// </summary>
        /// <returns></returns>
        public bool init()
        {
            // Once initialised, initExt does not run again until uninit clears the flag.
            if (Inited) return true;
            if (initExt())
            {
                m_bInited = true;
                return true;
            }
            else
            {
                // LastError is appended to rather than replaced, so any text already in it is kept
                // and the tag follows it.
                LastError += "[Init Fail]";
                return false;
            }
        }//init()

        /// <summary>
        /// 反初始化
        /// </summary>
        public void uninit()
        {
            if (!Inited) return;
            // Stops first, so the fetch thread has ended and stopEx has run before uninitExt is
            // called.
            stop();
            uninitExt();
            m_bInited = false;
        }

        /// <summary>
        /// 执行放口设置，文件地址
        /// </summary>
        public abstract void showConfigWindow();


        /// <summary>
        /// 启动相机
        /// </summary>
        /// <returns></returns>
        public bool start(ImageArrived fnCallBack = null, uint nFetchTimeOutMS = 1000)
        {
            // If the camera is already started, this returns true without applying the new
            // callback or timeout.
            if (Started) return true;
            if (!Inited)
            {
                if (!init())
                    return false;
            }
            if (startEx())
            {
                // The timeout, callback and started flag are set before the thread starts.
                // ImageFetcher reads TimeOutMS and calls fetchImage, and fetchImage fails while
                // m_bStarted is false.
                m_nTimeOutMS = nFetchTimeOutMS;
                m_fnImageArrived = fnCallBack;
                m_bStarted = true;
                // A callback selects push mode, where a dedicated thread loops over fetchImage.
                // Without one, the caller pulls frames with fetchImage itself.
                if (m_fnImageArrived != null)
                {
                    m_pcFetcher = new Thread(ImageFetcher);
                    m_bStopFetcher = false;
                    m_pcFetcher.Start();
                }
                return true;
            }
            else
            {
                LastError += "[Start Fail]";
                return false;
            }
        }//start()

        /// <summary>
        /// 停止相机
        /// </summary>
        /// <returns></returns>
        public bool stop()
        {
            if (!Started) return true;
            if (m_pcFetcher != null)
            {
                // The done flag is cleared before the stop request is raised. In the reverse order
                // the thread could set the flag, this line would then clear it, and the wait below
                // would never end.
                m_bFetcherStopped = false;
                m_bStopFetcher = true;
                // Polls every 500 ms, so stopping a running fetcher takes at least that long, plus
                // however long the thread needs to finish its current fetch and callback.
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
            else
            {
                LastError += "[Stop Fail]";
                return false;
            }
        }

        /// <summary>
        /// 执行一次触发
        /// </summary>
        /// <returns></returns>
        public abstract bool trigger();

        /// <summary>
        /// 获取一幅图像
        /// </summary>
        /// <param name="pcBmp"></param>
        /// <param name="nFrameIndex"></param>
        /// <param name="nFetchTimeOutMS"></param>
        /// <returns></returns>
        public bool fetchImage(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS = 1000)
        {
            // The per-instance lock serialises the fetch thread and direct callers, so
            // fetchImageExt never runs twice at once on one camera through this method.
            lock (m_pcLockerForFetch)
            {
                if (!m_bStarted)
                {
                    LastError = languageManager.GetValueOrDefault("frmConfig.ErrNoStart", "相机尚未启动");
                    return false;
                }
                // pcBmp is passed by reference, so the implementation may reuse, dispose or
                // replace the bitmap the caller hands in.
                return fetchImageExt(ref pcBmp, ref nFrameIndex, nFetchTimeOutMS);
            }
        }
        /// <summary>
        /// Returning true tells the fetch thread that the callback keeps the bitmap. Returning
        /// false lets the thread reuse it as the buffer for the next frame.
        /// </summary>
        public delegate bool ImageArrived(Bitmap pcBmp, uint nIndex);
        private ImageArrived m_fnImageArrived = null;
        private Thread m_pcFetcher = null;
        private bool m_bStopFetcher = false;
        private bool m_bFetcherStopped = false;
        private uint m_nTimeOutMS = 0;
        /// <summary>
        /// Runs on the fetch thread until stop sets m_bStopFetcher. A failed fetch is simply tried
        /// again on the next pass.
        /// </summary>
        private void ImageFetcher()
        {
            Bitmap bmp = null;
            uint uFrameIndex = 0;
            while (!m_bStopFetcher)
            {
                if (fetchImage(ref bmp, ref uFrameIndex, TimeOutMS))
                {
                    if (m_fnImageArrived(bmp, uFrameIndex))
                    {
                        // Dropping the reference makes the next fetch create a new bitmap instead
                        // of overwriting or disposing the one the callback kept.
                        bmp = null;
                    }
                }
            }
            // Only a buffer this thread still owns is disposed; bitmaps the callback accepted are
            // left to it.
            if (bmp != null)
            {
                bmp.Dispose();
            }
            // Set last, after cleanup, so stop returns only once this thread no longer touches the
            // camera.
            m_bFetcherStopped = true;
        }//ImageFetcher()

        /// <summary>
        /// 错误信息
        /// </summary>
        public static String LastError { set; get; }
        /// <summary>
        /// 初始化状态
        /// </summary>
        public bool Inited { get { return m_bInited; } }
        /// <summary>
        /// 工作状态
        /// </summary>
        public bool Started { get { return m_bStarted; } }
        /// <summary>
        /// 图像宽度
        /// </summary>
        public uint Width { get { return m_nWidth; } }
        /// <summary>
        /// 图像高度
        /// </summary>
        /// <returns></returns>
        public uint Height { get { return m_nHeight; } }
        /// <summary>
        /// 超时时间
        /// </summary>
        /// <returns></returns>
        public uint TimeOutMS { get { return m_nTimeOutMS; } }



        /// <summary>
        /// 相机初始化
        /// </summary>
        /// <returns></returns>
        protected abstract bool initExt();
        /// <summary>
        /// 反初始化
        /// </summary>
        /// <returns></returns>
        protected abstract void uninitExt();
        /// <summary>
        /// 启动
        /// </summary>
        /// <returns></returns>
        protected abstract bool startEx();
        /// <summary>
        /// 停止
        /// </summary>
        /// <returns></returns>
        protected abstract bool stopEx();


        /// <summary>
        /// 输出GPIO
        /// </summary>
        /// <param name="nPos"></param>
        /// <param name="bTrue"></param>
        /// <returns></returns>
        public abstract bool setGPIOOutput(int nPos, bool bTrue);
        /// <summary>
        /// 得到GPIO
        /// </summary>
        /// <param name="nPos"></param>
        /// <param name="bTrue"></param>
        /// <returns></returns>
        public abstract bool getGPIOInput(int nPos, ref bool bTrue);
        /// <summary>
        /// 得到GPIO
        /// </summary>
        /// <param name="nPos"></param>
        /// <param name="bTrue"></param>
        /// <returns></returns>
        public abstract bool getGPIOOutput(int nPos, ref bool bTrue);

        /// <summary>
        /// 获取图像
        /// </summary>
        /// <param name="pcBmp"></param>
        /// <param name="nFrameIndex"></param>
        /// <param name="nFetchTimeOutMS"></param>
        /// <returns></returns>
        protected abstract bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS);

        internal CameraParams Params
        {
            // Returns the live settings object, not a copy, so changes to it apply to the
            // following fetches.
            get { return m_pcCameraParams; }
        }

        public abstract void saveSetting();

        public abstract void updateCameraSetting();


        //构造函数
        protected CameraCaller()
        {
            // LastError is static, so creating any camera clears the error text for all of them.
            LastError = "";
        }

        /// <summary>
        /// 取出给定字符串中两个指定标签包围的子串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="strHeadTag"></param>
        /// <param name="strTailTag"></param>
        /// <returns></returns>
        protected String getAndRemoveBody(ref String str, String strHeadTag, String strTailTag)
        {
            String strBody = "";
            // Only the first occurrence of each tag is used. If either tag is missing, or the tail
            // comes before the head, the result is an empty string and str is left unchanged.
            int nHeadPos = str.IndexOf(strHeadTag);
            int nTailPos = str.IndexOf(strTailTag);
            if (nHeadPos < nTailPos && nHeadPos >= 0 && nTailPos < str.Length)
            {
                strBody = str.Substring(nHeadPos + strHeadTag.Length, nTailPos - nHeadPos - strHeadTag.Length);
                // Removes the whole tagged span, tags included, and extracts the text between the
                // tags the same way as the CameraParams copy of this method.
                str = str.Remove(nHeadPos, nTailPos - nHeadPos + strTailTag.Length);
            }
            return strBody;
        }//getAndRemoveBody()

        /// <summary>
        /// Caches lookups from position to ID. An empty ID from an out-of-range position is not
        /// cached, so each such call looks it up again.
        /// </summary>
        private static Dictionary<int, String> s_pcPos2ID = new Dictionary<int, String>();
        private static Object s_pcLockerForPosID = new Object();

        public static CameraCaller getInstanceByPos(int nPos)
        {
            String strID = "";
            lock (s_pcLockerForPosID)
            {
                if (!s_pcPos2ID.ContainsKey(nPos))
                {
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
            // An unknown position reaches getInstanceByID with an empty ID, which sets LastError
            // and returns null.
            return getInstanceByID(strID);
        }//getInstaneByPos()


        /// <summary>
        /// One shared camera object per ID, so every caller asking for the same ID gets the same
        /// instance and the same started state.
        /// </summary>
        private static Dictionary<String, CameraCaller> s_pcCamInstances = new Dictionary<String, CameraCaller>();
        private static Object s_pcLockerForIns = new Object();

        public static CameraCaller getInstanceByID(String strID)
        {
            CameraCaller pcCam = null;
            if (strID.Length > 0)
            {
                lock (s_pcLockerForIns)
                {
                    // The camera is created under the lock, so two threads asking for a new ID at
                    // the same time cannot create two cameras.
                    if (!s_pcCamInstances.ContainsKey(strID))
                    {
                        pcCam = getInstanceByIDEx(strID);
                        s_pcCamInstances.Add(strID, pcCam);
                    }
                    else
                    {
                        pcCam = s_pcCamInstances[strID];
                    }
                }
            }
            else
            {
                LastError = languageManager.GetValueOrDefault("frmConfig.ErrNoCamera", "相机ID未指定或ID不存在");
            }
            return pcCam;
        }//getInstanceByID()

        private static CameraCaller getInstanceByIDEx(String strID)
        {
            CameraCaller pcCam = null;
            // Any non-empty ID, listed in getCameraIDs or not, produces a LocalFileCam.
            pcCam = new LocalFileCam(strID);
            return pcCam;
        }//getInstanceByIDEx()




        private static String getIDByPos(int nPos)
        {
            String strID = "";
            String[] astrIDs = getCameraIDs();
            // Positions 0 to 15 map to the listed IDs; any other position, including a negative
            // one, gives an empty ID.
            if (nPos >= 0 && nPos < astrIDs.Length)
            {
                strID = astrIDs[nPos];
            }
            return strID;
        }//getIDByPos()

        public static String[] getCameraIDs()
        {
            // A new array is built on each call, so a caller can change it without affecting later
            // lookups.
            String[] astrIDs = new String[1 * 16]
            {  "FileCam00", "FileCam01", "FileCam02", "FileCam03", "FileCam04", "FileCam05", "FileCam06", "FileCam07", 
            "FileCam08", "FileCam09", "FileCam10", "FileCam11", "FileCam12", "FileCam13", "FileCam14", "FileCam15"};
            return astrIDs;
        }//getCameraIDs()

        public static String Brand
        {
            get
            {
                return "LocalFile";
            }
        }
    }//CameraCaller{ }


    /// <summary>
    /// In-memory camera settings; fromString parses the tagged text that toString writes.
    /// </summary>
    internal class CameraParams
    {
        /// <summary>
        /// Image file paths, replayed in order. fromString keeps only the paths whose files exist
        /// at load time.
        /// </summary>
        public String[] m_astrBmps = new String[0];
        /// <summary>
        /// True asks fetchImageExt for 8-bit indexed grayscale frames; false asks for 24-bit RGB.
        /// </summary>
        public bool m_bGrayOrDIB = true;
        /// <summary>
        /// When true, the replay starts again from the first file after the last one instead of
        /// ending.
        /// </summary>
        public bool m_bLoop = false;
        /// <summary>
        /// When true, each frame waits for one trigger call instead of being returned as soon as it
        /// is fetched.
        /// </summary>
        public bool m_bTrigger = false;

        public void fromString(String str)
        {
            try
            {
                // The three flags share one try block. A missing or non-numeric Loop value makes
                // Convert.ToInt32 throw before Trigger and Gray are read, so those two keep their
                // current values; the empty string returned for a missing tag also throws.
                String strLoop = getAndRemoveBody(ref str, "<Loop>", "</Loop>");
                // Only the value 1 means true; values such as 0, 2 or -1 all read as false.
                if (Convert.ToInt32(strLoop) == 1)
                    m_bLoop = true;
                else
                    m_bLoop = false;
                String strTrig = getAndRemoveBody(ref str, "<Trigger>", "</Trigger>");
                if (Convert.ToInt32(strTrig) == 1)
                    m_bTrigger = true;
                else
                    m_bTrigger = false;
                String strGray = getAndRemoveBody(ref str, "<Gray>", "</Gray>");
                if (Convert.ToInt32(strGray) == 1)
                    m_bGrayOrDIB = true;
                else
                    m_bGrayOrDIB = false;
            }
            catch (System.Exception ex)
            {
            }
            // The file list is parsed in its own try block, so bad flag values do not stop the
            // list from loading.
            try
            {
                String strFiles = getAndRemoveBody(ref str, "<Files>", "</Files>");
                // An empty or missing Files body splits into a single empty entry, which fails the
                // existence check and leaves an empty list.
                m_astrBmps = strFiles.Split('|');
                int nActualSize = 0;
                // Compacts the array in place and keeps the order. For "a|b|c" with b missing, a
                // stays at index 0, c moves to index 1, and nActualSize ends at 2.
                for (int i = 0; i < m_astrBmps.Length; i++)
                {
                    if (File.Exists(m_astrBmps[i]))
                    {
                        if (nActualSize != i)
                        {
                            m_astrBmps[nActualSize] = m_astrBmps[i];
                        }
                        nActualSize++;
                    }
                }
                // The array is shrunk to the kept entries only when at least one path was dropped.
                if (nActualSize != m_astrBmps.Length)
                {
                    String[] astrNew = new String[nActualSize];
                    for (int i = 0; i < astrNew.Length; i++)
                    {
                        astrNew[i] = m_astrBmps[i];
                    }
                    m_astrBmps = astrNew;
                }
            }
            catch (System.Exception ex)
            {
            }
        }//fromString()

        /// <summary>
        /// The output format must stay in step with fromString; paths containing '|' would split
        /// into separate entries.
        /// </summary>
        public String toString()
        {
            String str = "";
            // Flags are written as 1 or 0, which fromString reads back because only 1 means true.
            if (m_bLoop)
                str += "<Loop>1</Loop>";
            else
                str += "<Loop>0</Loop>";
            if (m_bTrigger)
                str += "<Trigger>1</Trigger>";
            else
                str += "<Trigger>0</Trigger>";
            if (m_bGrayOrDIB)
                str += "<Gray>1</Gray>";
            else
                str += "<Gray>0</Gray>";
            // Paths are joined with '|', with no separator after the last one, to match the Split
            // in fromString.
            str += "<Files>";
            for (int i = 0; i < m_astrBmps.Length; i++)
            {
                if (i > 0)
                    str += "|";
                str += m_astrBmps[i];
            }
            str += "</Files>";
            return str;
        }

        private String getAndRemoveBody(ref String str, String strHeadTag, String strTailTag)
        {
            String strBody = "";
            int nHeadPos = str.IndexOf(strHeadTag);
            int nTailPos = str.IndexOf(strTailTag);
            if (nHeadPos < nTailPos && nHeadPos >= 0 && nTailPos < str.Length)
            {
                // Worked example: for "<Loop>1</Loop><Gray>0</Gray>", the head is at 0 and the
                // tail at 7. The body is Substring(6, 7-0-6=1), which is "1". Remove(0, 7+7=14)
                // leaves "<Gray>0</Gray>".
                strBody = str.Substring(nHeadPos + strHeadTag.Length, nTailPos - nHeadPos - strHeadTag.Length);
                str = str.Remove(nHeadPos, nTailPos - nHeadPos + strTailTag.Length);
            }
            return strBody;
        }//getAndRemoveBody()
    }//CameraParams


    /// <summary>
    /// 本地文件相机
    /// </summary>
    internal class LocalFileCam : CameraCaller
    {
        /// <summary>
        /// Index of the next file to return. It can run past the end of the list when looping is
        /// off.
        /// </summary>
        private int m_nCurPos = 0;
        /// <summary>
        /// Counts pending triggers; it starts at zero and is capped at three. Each successful wait
        /// in fetchImageExt uses up one.
        /// </summary>
        private Semaphore m_pcSemaphore = new Semaphore(0, 3);
        /// <summary>
        /// 构造函数
        /// </summary>
        public LocalFileCam(String strID)
        {
            m_strID = strID;
            // Settings are loaded once, here, from the file StaticDefine keeps for this ID. With
            // no stored file the text is empty, so Gray stays on, Loop and Trigger stay off, and
            // the file list is empty.
            Params.fromString(StaticDefine.getCameraSetting(m_strID));
        }
        protected override bool initExt()
        {
            return true;
        }// InitExt()

        /// <summary>
        /// 反初始化
        /// </summary>
        /// <returns></returns>
        protected override void uninitExt()
        {
           
        }//uninitExt()

        /// <summary>
        /// 启动
        /// </summary>
        /// <returns></returns>
        protected override bool startEx()
        {
            // Each start replays from the first file.
            m_nCurPos = 0;
            return true;
        }//startEx()
        /// <summary>
        /// 停止
        /// </summary>
        /// <returns></returns>
        protected override bool stopEx()
        {
            return true;
        }//stopEx()

        /// <summary>
        /// 强制IP地址
        /// </summary>
        /// <param name="strAddress"></param>
        /// <param name="strSubNet"></param>
        /// <param name="strDefaultGateWay"></param>
        /// <returns></returns>
        public override bool GigeForceIP(String strAddress, String strSubNet, String strDefaultGateWay)
        {
            // The GigE calls report failure, and GigeNetInfo also returns empty strings.
            return false;
        }

        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <param name="strAddress"></param>
        /// <param name="strSubNet"></param>
        /// <param name="strDefaultGateWay"></param>
        /// <returns></returns>
        public override bool GigeNetInfo(out String strAddress, out String strSubNet, out String strDefaultGateWay)
        {
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";
            return false;
        }

        private void OnConnectLoss(Object sender, EventArgs e)
        {
            // Shuts the camera down through uninit, which stops any fetch thread first.
            uninit();
        }

        public override bool trigger()
        {
            // Without trigger mode, the call does nothing but still returns true.
            if (Params.m_bTrigger)
            {
                try
                {
                    // Releasing more than three pending triggers throws, and the exception is
                    // swallowed, so extra triggers are dropped.
                    m_pcSemaphore.Release();
                }
                catch (System.Exception ex)
                {
                }
            }
            return true;
        }

        /// <summary>
        /// 获取一幅图像
        /// </summary>
        /// <param name="pcBmp"></param>
        /// <param name="nFrameIndex"></param>
        /// <param name="nFetchTimeOutMS"></param>
        /// <returns></returns>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            // Becomes true only after a frame has been written to pcBmp. It decides both the
            // return value and whether the position moves forward.
            bool bTransform = false;
            // The wrap happens before the trigger wait, so with looping on, the first frame after
            // the end is the first file again.
            if (m_nCurPos >= Params.m_astrBmps.Length)
            {
                if (Params.m_bLoop)
                    m_nCurPos = 0;
            }
            if (Params.m_bTrigger)
            {
                // A trigger timeout returns at once, without the sleep used for the other failures
                // below.
                if (!m_pcSemaphore.WaitOne((int)nFetchTimeOutMS))
                {
                    return false;
                }
            }
            // With looping off and the list used up, or with an empty list, this check fails and
            // every call sleeps for the timeout and returns false. For two files, the calls return
            // file 0, then file 1, then fail from the third call on.
            if (m_nCurPos >= 0 && m_nCurPos < Params.m_astrBmps.Length)
            {
                String strFilePath = Params.m_astrBmps[m_nCurPos];
                try
                {
                    // The file is opened again for every frame. Any load or conversion error goes
                    // to the catch, which sets LastError and leaves the position unchanged, so the
                    // same file is tried again.
                    Bitmap bmp = new Bitmap(strFilePath);
                    if (Params.m_bGrayOrDIB)
                    {
                        // Non-indexed input is converted into 8-bit output; an image that is
                        // already 8-bit indexed is passed through as it is.
                        if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
                        {
                            if (pcBmp != null)
                            {
                                // The caller's bitmap is reused as the output buffer only if it
                                // already has the target format and size; otherwise it is disposed
                                // and a new one is made.
                                if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed || pcBmp.Width != bmp.Width || pcBmp.Height != bmp.Height)
                                {
                                    pcBmp.Dispose();
                                    pcBmp = null;
                                }
                            }
                            if (pcBmp == null)
                            {
                                pcBmp = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format8bppIndexed);
                                ColorPalette cp = pcBmp.Palette;
                                // An 8-bit indexed bitmap has a 256-entry palette, and setting
                                // entry i to (i,i,i) makes each pixel value read as that gray
                                // level.
                                for (int i = 0; i < cp.Entries.Length; i++)
                                {
                                    cp.Entries[i] = Color.FromArgb(i, i, i);
                                }
                                pcBmp.Palette = cp;
                            }
                            // Converts to 24-bit RGB first, so DIB_To_Gray8 is given a single
                            // input format.
                            if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                            {
                                Bitmap bmpTmp = bmp;
                                bmp = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format24bppRgb);
                                bmpTmp.Dispose();
                            }
                            // bdSrc locks the output bitmap pcBmp, and bdDst locks the loaded
                            // image.
                            BitmapData bdSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                            BitmapData bdDst = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                            PictureFormatTransform.Instance.DIB_To_Gray8(true, bdDst.Scan0, bdSrc.Scan0, bmp.Width, bmp.Height);
                            pcBmp.UnlockBits(bdSrc);
                            bmp.UnlockBits(bdDst);
                            // Only the temporary loaded bitmap is disposed; pcBmp carries the
                            // result out.
                            bmp.Dispose();
                        }
                        else
                        {
                            //灰度图
                            if (pcBmp != null)
                            {
                                pcBmp.Dispose();
                            }
                            // The loaded 8-bit image becomes the result directly, with whatever
                            // palette the file had.
                            pcBmp = bmp;
                        }
                    }
                    else
                    {
                        if (bmp.PixelFormat != PixelFormat.Format24bppRgb)
                        {
                            // 8-bit input is expanded into a 24-bit buffer, which is reused under
                            // the same format and size rule as in the gray path.
                            if (bmp.PixelFormat == PixelFormat.Format8bppIndexed)
                            {
                                if (pcBmp != null)
                                {
                                    if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb || pcBmp.Width != bmp.Width || pcBmp.Height != bmp.Height)
                                    {
                                        pcBmp.Dispose();
                                        pcBmp = null;
                                    }
                                }
                                if (pcBmp == null)
                                {
                                    pcBmp = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);
                                }
                                BitmapData bdSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                                BitmapData bdDst = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                                PictureFormatTransform.Instance.Gray8_To_DIB(true, bdDst.Scan0, bdSrc.Scan0, bmp.Width, bmp.Height);
                                pcBmp.UnlockBits(bdSrc);
                                bmp.UnlockBits(bdDst);
                                bmp.Dispose();
                                bTransform = true;
                            }
                            else
                            {
                                //需要转换图像属性为RGB
                                if (pcBmp != null)
                                {
                                    pcBmp.Dispose();
                                }
                                // Other formats, such as 32-bit, are cloned into a new 24-bit
                                // bitmap, so no buffer is reused in this case.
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
                            // Input that is already 24-bit becomes the result, and the previous
                            // bitmap is disposed.
                            pcBmp = bmp;
                        }//if RGB
                    }//if gray

                    bTransform = true;
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                }
            }
            // On success the next call moves to the next file. On failure the call sleeps for the
            // timeout, so a polling loop such as ImageFetcher does not spin.
            if (bTransform)
            {
                m_nCurPos++;
            }
            else
            {
                //触发失败
                Thread.Sleep((int) nFetchTimeOutMS);
            }
            return bTransform;
        }//fetchImageExt()

        /// <summary>
        /// 相机设置窗口
        /// </summary>
        public override void showConfigWindow()
        {
            frmConfig frm = new frmConfig(this);
            // Settings are written to disk only when the dialog closes with OK.
            if (frm.ShowDialog() == DialogResult.OK)
            {
                StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
        }

        /// <summary>
        /// 保存相机设置
        /// </summary>
        public override void saveSetting()
        {
            // Writes the current Params to disk whether or not the dialog was used.
            StaticDefine.setCameraSetting(m_strID, Params.toString());
        }

        public override void updateCameraSetting()
        {
            storeParam();
        }


        /// <summary>
        /// The GPIO calls report success without touching any hardware or the bTrue argument.
        /// </summary>
        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            return true;
        }//SetGPIOOutput()

        /// <summary>
        /// 获取GPIO输入
        /// </summary>
        /// <param name="bTrue"></param>
        /// <returns></returns>
        public override bool getGPIOInput(int nPos, ref bool bTrue)
        {
            return true;
        }//GetGPIOInput()

        /// <summary>
        /// 获取GPIO输出
        /// </summary>
        /// <param name="nPos"></param>
        /// <param name="bTrue"></param>
        /// <returns></returns>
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
    }//LocalFileCam class


    



}//namespace LocalFileCameraCaller
