/*
 * Defines an abstract camera front end and one implementation that gets each frame from a TCP
 * server. The server replies with a bitmap path or an error text, and the image is loaded from
 * that path. Callers get a camera through getInstanceByID or getInstanceByPos, which cache one
 * object per ID. The expected lifecycle is init, then start, then fetchImage (or a callback
 * thread), then stop and uninit; start calls init itself and uninit calls stop. Per-camera
 * parameters are parsed from tagged text kept by Definer.StaticDefine, and errors go into the
 * static LastError string shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using SysaLix.MultiLanguage;
namespace VirtualCamCaller
{
    public abstract class CameraCaller
    {
        private static LanguageManager languageManager = MultiLanguageManager.GetInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// A true return tells the fetcher thread that the callee now owns the bitmap; on false the
        /// same bitmap is reused for the next frame.
        /// </summary>
        public delegate bool ImageArrived(Bitmap pcBmp, uint nIndex);
        /// <summary>
        /// Caches position-to-ID lookups so that repeated getInstanceByPos calls skip getCameraIDs.
        /// </summary>
        private static Dictionary<int, string> s_pcPos2ID = new Dictionary<int, string>();
        private static object s_pcLockerForPosID = new object();
        /// <summary>
        /// Holds one camera object per ID, so every call with the same ID returns the same instance
        /// and shares its state.
        /// </summary>
        private static Dictionary<string, CameraCaller> s_pcCamInstances = new Dictionary<string, CameraCaller>();
        private static object s_pcLockerForIns = new object();
        protected string m_strID = "";
        private CameraParams m_pcCameraParams = new CameraParams();
        private bool m_bInited = false;
        private bool m_bStarted = false;
        protected uint m_nWidth = 0;
        protected uint m_nHeight = 0;
        /// <summary>
        /// This is the timeout passed to start; the fetcher thread uses it for each fetch.
        /// </summary>
        private uint m_nTimeOutMS = 0;
        /// <summary>
        /// Serializes fetchImage so the fetcher thread and direct callers never run fetchImageExt
        /// at the same time.
        /// </summary>
        private object m_pcLockerForFetch = new object();
        private ImageArrived m_fnImageArrived = null;
        private System.Threading.Thread m_pcFetcher = null;
        /// <summary>
        /// These two flags form the stop handshake: stop sets m_bStopFetcher, and ImageFetcher sets
        /// m_bFetcherStopped when its loop ends.
        /// </summary>
        private bool m_bStopFetcher = false;
        private bool m_bFetcherStopped = false;

        /// <summary>
        /// LastError is static, so creating any camera clears the error text for all of them.
        /// </summary>
        protected CameraCaller()
        {
            LastError = "";
        }

        //保存最近一次的错误消息
        public static string LastError { get; set; }
        public string ID { get { return m_strID; } }

        public bool Inited { get { return m_bInited; } }
        public bool Started { get { return m_bStarted; } }

        public uint Width { get { return m_nWidth; } }
        public uint Height { get { return m_nHeight; } }
        public uint TimeOutMS { get { return m_nTimeOutMS; } }

        public static string SettingBasePath
        {
            set
            {
                // This only forwards the path; a value set here affects every camera's settings
                // file.
                Definer.StaticDefine.SettingBasePath = value;
            }
        }
        /// <summary>
        /// Returns null with LastError set when the ID is empty. An ID that is not in getCameraIDs
        /// still gets a new instance.
        /// </summary>
        public static CameraCaller getInstanceByID(string strID)
        {
            CameraCaller pcCamera = null;

            if (strID.Length > 0)
            {
                // The check and the insert happen under one lock, so two threads asking for a new
                // ID cannot create two objects.
                lock (s_pcLockerForIns)
                {
                    if (!s_pcCamInstances.ContainsKey(strID))
                    {
                        pcCamera = getInstanceByIDEx(strID);
                        s_pcCamInstances.Add(strID, pcCamera);
                    }
                    else
                    {
                        pcCamera = s_pcCamInstances[strID];
                    }
                }
            }
            else
            {
                LastError = languageManager.GetValueOrDefault("CameraCaller.ErrNoId", "相机ID未指定或ID不存在");
            }
            return pcCamera;
        }
        /// <summary>
        /// Maps a zero-based position to an ID from getCameraIDs, then delegates to
        /// getInstanceByID. An out-of-range position gives an empty ID, so the result is null.
        /// </summary>
        public static CameraCaller getInstanceByPos(int nPos)
        {
            string strID = "";
            lock (s_pcLockerForPosID)
            {
                if (!s_pcPos2ID.ContainsKey(nPos))
                {
                    strID = getIDByPos(nPos);
                    // Only found IDs are cached, so an out-of-range position is looked up again on
                    // every call.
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
        //初始化
        public bool init()
        {
            // Calling init again after it has succeeded does nothing and returns true.
            if (Inited)
                return true;
            if (initExt())
            {
                m_bInited = true;
                return true;
            }
            else
            {
                // The marker is appended, so any message initExt stored in LastError is kept in
                // front of it.
                LastError += "[Init Failure]";
                return false;
            }
        }

        //取消初始化
        public void uninit()
        {
            if (!Inited)
                return;
            // Streaming is stopped before the subclass releases its resources.
            stop();
            uninitExt();
            m_bInited = false;
        }

        //开始抓拍数据
        public bool start(ImageArrived fnCallBack = null, uint nFetchTimeOutMS = 1000)
        {
            if (Started)
                return true;
            if (!Inited)
            {
                // An uninitialized camera is initialized on demand; if that fails, start returns
                // false with LastError already set.
                if (!init())
                    return false;
            }
            if (startEx())
            {
                // The timeout and callback are stored only after startEx succeeds, so a failed
                // start leaves the earlier values in place.
                m_nTimeOutMS = nFetchTimeOutMS;
                m_fnImageArrived = fnCallBack;
                m_bStarted = true;
                // The background thread exists only when a callback is given; without one the
                // caller must poll fetchImage itself.
                if (m_fnImageArrived != null)
                {
                    m_pcFetcher = new System.Threading.Thread(ImageFetcher);
                    m_bStopFetcher = false;
                    m_pcFetcher.Start();
                }
                return true;
            }
            else
            {
                LastError += "[Start Failure]";
                return false;
            }
        }
        //停止抓拍数据
        public bool stop()
        {
            if (!Started)
                return true;
            //停止图片抓取线程
            if (m_pcFetcher != null)
            {
                // The loop below checks every 500 ms until the thread signals that it stopped, has
                // died, or is the current thread. The last case covers stop being called from
                // inside the callback, which would otherwise wait on itself forever.
                m_bFetcherStopped = false;
                m_bStopFetcher = true;
                //回调里调用stop时不等待自身线程,线程异常退出时也不再等待
                while (!m_bFetcherStopped && m_pcFetcher.IsAlive && m_pcFetcher != System.Threading.Thread.CurrentThread)
                {
                    System.Threading.Thread.Sleep(500);
                }
                // The thread reference is cleared even when the wait was skipped, so a later start
                // creates a fresh thread.
                m_pcFetcher = null;
            }
            // m_bStarted stays true when stopEx fails, so stop can be called again.
            if (stopEx())
            {
                m_bStarted = false;
                return true;
            }
            else
            {
                LastError += "[Stop Failure]";
                return false;
            }
        }

        //触发软触发
        public abstract bool trigger();

        //设置IO输出
        public abstract bool setGPIOOutput(int nPos, bool bTrue);
        //获取IO信号
        public abstract bool getGPIOInput(int nPos, ref bool bTrue);
        //获取IO输出信号
        public abstract bool getGPIOOutput(int nPos, ref bool bTrue);

        //抓取图片的接口
        public bool fetchImage(ref Bitmap pcBmp,ref uint nFrameIndex, uint nFetchTimeOutMS = 1000)
        {
            // The Started check is inside the lock, so a fetch cannot begin after the started flag
            // has been read but before the lock is taken.
            lock (m_pcLockerForFetch)
            {
                if (!m_bStarted)
                {
                    LastError = "Camera not Start";
                    return false;
                }
                // The subclass may reuse or replace the caller's bitmap through the ref parameter.
                return fetchImageExt(ref pcBmp, ref nFrameIndex, nFetchTimeOutMS);
            }
        }

        //获取图像的线程函数
        private void ImageFetcher()
        {
            // One bitmap is carried across loop passes so fetchImageExt can refill it in place
            // while its size and format still match.
            Bitmap pcBmp = null;
            uint nIndex = 0;
            while (!m_bStopFetcher)
            {
                if (fetchImage(ref pcBmp, ref nIndex, TimeOutMS))
                {
                    // A fetch that fails or times out is simply retried on the next pass, so the
                    // loop only ends through the stop flag.
                    if (m_fnImageArrived(pcBmp, nIndex))
                    {
                        //如果调用方告诉我要释放图片，则我将图片句柄置空
                        pcBmp = null;
                    }
                }
            }
            if (pcBmp != null)
            {
                // The last bitmap is disposed only if the callback did not take ownership of it.
                pcBmp.Dispose();
            }
            // This flag releases the wait loop in stop.
            m_bFetcherStopped = true;
        }

        //显示相机配置窗口
        public abstract void showConfigWindow();

        //保存设置
        public abstract void saveSetting();

        //更新相机取图参数
        //当且仅当相机已经停止取流的情况下立刻执行，否则延迟取流直到取流停止后设置
        public abstract void updateCameraSetting();

        //更新GIGE接口的网络信息
        public abstract bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay);

        //查询网络信息
        public abstract bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay);

        /// <summary>
        /// Cuts out the first tagged section. Example: str "&lt;A&gt;xy&lt;/A&gt;rest" with
        /// "&lt;A&gt;" and "&lt;/A&gt;" returns "xy" and leaves str as "rest". If either tag is
        /// missing, or the tail comes before the head, it returns "" and str is unchanged.
        /// </summary>
        protected string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strData = "";
            int nHeadPos = str.IndexOf(strHeadTag);
            int nTailPos = str.IndexOf(strTailTag);
            if (nHeadPos < nTailPos && nHeadPos >= 0 && nTailPos < str.Length)
            {
                strData = str.Substring(nHeadPos + strHeadTag.Length, nTailPos - nHeadPos - strHeadTag.Length);
                str = str.Remove(nHeadPos, nTailPos - nHeadPos + strTailTag.Length);
            }
            return strData;
        }

        protected abstract bool initExt();
        protected abstract void uninitExt();
        protected abstract bool startEx();
        protected abstract bool stopEx();
        protected abstract bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS);

        /// <summary>
        /// Every ID is served by VirtualCam.
        /// </summary>
        private static CameraCaller getInstanceByIDEx(string strID)
        {
            CameraCaller pcCamera = null;
            //根据当前使用的抓图库的不同实例化不同的类
            pcCamera = new VirtualCam(strID);
            return pcCamera;
        }

        //根据相机序号获取相机ID
        private static string getIDByPos(int nPos)
        {
            string strID = "";
            string[] strIDs = getCameraIDs();

            // Positions outside 0 to 15 give an empty ID, which getInstanceByID turns into a null
            // result.
            if (nPos >= 0 && nPos < strIDs.Length)
            {
                strID = strIDs[nPos];
            }
            return strID;
        }
        public static int getPosByID(string strID)
        {
            // Returns -1 when the ID is not in the list; the comparison is exact and
            // case-sensitive.
            int nPos = -1;
            string[] strIDs = getCameraIDs();

            for (int i = 0; i < strIDs.Length; i++)
            {
                if (strIDs[i] == strID)
                {
                    nPos = i;
                    break;
                }
            }
            return nPos;
        }
        /// <summary>
        /// There are always sixteen fixed IDs, from VirtualCam00 to VirtualCam15, and a camera's
        /// position is its index in this array.
        /// </summary>
        public static string[] getCameraIDs()
        {
            //该接口的作用为向调用者提供SDK中所支持的相机ID
            string[] strIDs = { "VirtualCam00", "VirtualCam01", "VirtualCam02", "VirtualCam03", "VirtualCam04", "VirtualCam05", "VirtualCam06", "VirtualCam07", "VirtualCam08",
                "VirtualCam09", "VirtualCam10", "VirtualCam11", "VirtualCam12", "VirtualCam13", "VirtualCam14", "VirtualCam15"};
            return strIDs;
        }
        public static string Brand { get { return "VirtualCam"; } }
    }
    /// <summary>
    /// Holds one camera's settings. toString writes them as consecutive tagged fields and
    /// fromString reads that same text back.
    /// </summary>
    internal class CameraParams
    {
        public bool m_bGrayOrDIB = true;
        public string m_strIP = "127.0.0.1";
        public ushort m_nPort = 2016;
        public bool m_bHerFlip = false;
        public bool m_bVerFlip = false;
        /// <summary>
        /// Fields are read in order: Gray, IP, Port, HerFlip, VerFlip. The first conversion that
        /// throws stops parsing, and the remaining fields keep their current values. An empty
        /// string, as returned when there is no settings file, fails at the Gray conversion, so
        /// every field keeps its declared default.
        /// </summary>
        public void fromString(string str)
        {
            try
            {
                string strTmp = getAndRemoveBody(ref str, "<Gray>", "</Gray>");
                // Only the value 1 enables a flag; any other integer clears it.
                if (Convert.ToInt32(strTmp) == 1)
                    m_bGrayOrDIB = true;
                else
                    m_bGrayOrDIB = false;
                m_strIP = getAndRemoveBody(ref str, "<IP>", "</IP>");
                string sPort = getAndRemoveBody(ref str, "<Port>", "</Port>");
                m_nPort = UInt16.Parse(sPort);
                string strHerFlip = getAndRemoveBody(ref str, "<HerFlip>", "</HerFlip>");
                if (Convert.ToInt32(strHerFlip) == 1)
                    m_bHerFlip = true;
                else
                    m_bHerFlip = false;
                string strVerFlip = getAndRemoveBody(ref str, "<VerFlip>", "</VerFlip>");
                if (Convert.ToInt32(strVerFlip) == 1)
                    m_bVerFlip = true;
                else
                    m_bVerFlip = false;
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Produces the text that fromString parses and that StaticDefine stores. Flags are written
        /// as 1 or 0.
        /// </summary>
        public string toString()
        {
            string strParams = "";
            if (m_bGrayOrDIB)
                strParams += "<Gray>1</Gray>";
            else
                strParams += "<Gray>0</Gray>";
            strParams += "<IP>" + m_strIP + "</IP>";
            strParams += "<Port>" + m_nPort.ToString() + "</Port>";
            if (m_bHerFlip)
                strParams += "<HerFlip>1</HerFlip>";
            else
                strParams += "<HerFlip>0</HerFlip>";
            if (m_bVerFlip)
                strParams += "<VerFlip>1</VerFlip>";
            else
                strParams += "<VerFlip>0</VerFlip>";
            return strParams;
        }

        /// <summary>
        /// Works the same way as CameraCaller.getAndRemoveBody.
        /// </summary>
        private string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strData = "";
            int nHeadPos = str.IndexOf(strHeadTag);
            int nTailPos = str.IndexOf(strTailTag);
            if (nHeadPos < nTailPos && nHeadPos >= 0 && nTailPos < str.Length)
            {
                strData = str.Substring(nHeadPos + strHeadTag.Length, nTailPos - nHeadPos - strHeadTag.Length);
                str = str.Remove(nHeadPos, nTailPos - nHeadPos + strTailTag.Length);
            }
            return strData;
        }
    }
    /// <summary>
    /// Gets frames by sending a fetch command over a packed TCP client, then loading the bitmap
    /// file named in the reply.
    /// </summary>
    internal class VirtualCam : CameraCaller
    {
        System.Threading.Semaphore m_pcSemaphore = new System.Threading.Semaphore(0, 3);
        // 声明TCP客户端
        HPSocketCS.TcpPackClient m_pcClient = new HPSocketCS.TcpPackClient();
        string m_BmpFilePath = "";
        string m_ErrMsg = "";
        /// <summary>
        /// The constructor reads this camera's settings file right away, so IP, port, flips and
        /// gray mode come from disk before any connection is made.
        /// </summary>
        public VirtualCam(string strID)
        {
            m_strID = strID;
            //根据ID指定的相机序号读取对应的字符串并解析
            Params.fromString(Definer.StaticDefine.getCameraSetting(m_strID));

            // An exception while setting up the client is shown in a message box rather than
            // thrown, so the object is still created.
            try
            {
                m_pcClient.OnPrepareConnect += new HPSocketCS.TcpClientEvent.OnPrepareConnectEventHandler(this.OnPrepareConnect);
                m_pcClient.OnConnect += new HPSocketCS.TcpClientEvent.OnConnectEventHandler(this.OnConnect);
                m_pcClient.OnSend += new HPSocketCS.TcpClientEvent.OnSendEventHandler(this.OnSend);
                m_pcClient.OnReceive += new HPSocketCS.TcpClientEvent.OnReceiveEventHandler(this.OnReceive);
                m_pcClient.OnClose += new HPSocketCS.TcpClientEvent.OnCloseEventHandler(this.OnClose);

                // 设置通信号，客户端和服务端必须一致
                m_pcClient.PackHeaderFlag = 0xFF;
                // 设置数据包最大长度
                m_pcClient.MaxPackSize = 0x1000;

                // 设置保活检查参数
                m_pcClient.KeepAliveTime = 10 * 1000;
                m_pcClient.KeepAliveInterval = 1 * 1000;

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        private HPSocketCS.HandleResult OnPrepareConnect(HPSocketCS.TcpClient sender, IntPtr socket)
        {
            return HPSocketCS.HandleResult.Ok;
        }
        private HPSocketCS.HandleResult OnConnect(HPSocketCS.TcpClient sender)
        {
            return HPSocketCS.HandleResult.Ok;
        }
        private HPSocketCS.HandleResult OnSend(HPSocketCS.TcpClient sender, byte[] bytes)
        {
            return HPSocketCS.HandleResult.Ok;
        }
        private HPSocketCS.HandleResult OnReceive(HPSocketCS.TcpClient sender, byte[] bytes)
        {
            // Payloads are decoded with the system default code page, matching sendCommand.
            OnMessage(System.Text.Encoding.Default.GetString(bytes));
            return HPSocketCS.HandleResult.Ok;
        }
        private HPSocketCS.HandleResult OnClose(HPSocketCS.TcpClient sender, HPSocketCS.SocketOperation enOperation, int errorCode)
        {
            return HPSocketCS.HandleResult.Ok;
        }
        protected override bool initExt()
        {
            return true;
        }
        protected override void uninitExt()
        {
        }
        /// <summary>
        /// Splits a reply at its first colon into a tag and data, then rejoins the rest. Example:
        /// "BMP:D:\a.bmp" sets the path to "D:\a.bmp". Tags other than BMP and ERR, and replies
        /// without a colon, are ignored. fetchImageExt polls the two fields this method sets.
        /// </summary>
        private void OnMessage(string str)
        {
            string[] strTmps = str.Split(new char[] { ':' });
            if (strTmps.Length >= 2)
            {
                string strData = strTmps[1];
                for (int i = 2; i < strTmps.Length; i++)
                {
                    strData += ":" + strTmps[i];
                }
                if (strTmps[0] == "BMP")
                {
                    m_BmpFilePath = strData;
                }
                else if (strTmps[0] == "ERR")
                {
                    m_ErrMsg = strData;
                }
            }
        }

        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        /// <summary>
        /// Returns true at once if the client is already running.
        /// </summary>
        protected override bool startEx()
        {
            if (m_pcClient.IsStarted) return true;
            bool bStart = false;
            try
            {
                if (m_pcClient.Connect(Params.m_strIP, Params.m_nPort, true))
                {
                    // This waits at most 10 × 100 ms = 1 s while the client is still starting.
                    for (int i = 0; i < 10; i++)
                    {
                        if (m_pcClient.State == HPSocketCS.ServiceState.Starting)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Success is reported once Connect returns true, even if the state is still
                    // Starting after the wait.
                    bStart = true;
                }
                else
                {
                    LastError = string.Format("Connect Failure, Msg：{0}, Error Code:{1}", m_pcClient.ErrorMessage, m_pcClient.ErrorCode);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return bStart;
        }
        protected override bool stopEx()
        {
            // This always returns true, so stop clears Started whether or not the client was
            // running.
            if (m_pcClient.IsStarted)
            {
                m_pcClient.Stop();
            }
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

        private void OnConnectLoss(object sender, EventArgs e)
        {
            uninit();
        }
        public override bool trigger()
        {
            return true;
        }

        private bool send(byte[] achData)
        {
            try
            {
                if (m_pcClient.Send(achData, achData.Length))
                {
                    return true;
                }
                else
                {
                    LastError = "Send Failure.";
                }
            }
            catch (Exception ex)
            {

                LastError = ex.Message;
            }
            return false;
        }
        private bool sendCommand(string strCmd)
        {
            byte[] achData = System.Text.Encoding.Default.GetBytes(strCmd);
            return send(achData);
        }
        /// <summary>
        /// Sends "{position}:FetchImage", then polls every 10 ms until OnMessage stores a bitmap
        /// path or an error, or until nFetchTimeOutMS passes. The image is flipped as configured
        /// and copied into pcBmp. pcBmp is reused when its size and format match and is replaced
        /// otherwise. Returns true only when the copy finishes.
        /// </summary>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            bool bState = false;
            if (m_pcClient.IsStarted)
            {
                // The server is addressed by position, so ID VirtualCam03 sends "3:FetchImage"; an
                // ID not in the list sends "-1:FetchImage".
                int id = getPosByID(m_strID);
                //丢弃上一次取图超时后才到达的回复
                m_BmpFilePath = "";
                m_ErrMsg = "";
                // A send failure returns false, with LastError set inside send.
                if (sendCommand(string.Format("{0}:FetchImage", id)))
                {
                    DateTime dt = DateTime.Now;

                    while (true)
                    {
                        System.Threading.Thread.Sleep(10);

                        if (m_BmpFilePath.Length > 0 || m_ErrMsg.Length > 0)
                        {
                            if (m_BmpFilePath.Length > 0)
                            {
                                try
                                {
                                    Bitmap srcImg = new Bitmap(m_BmpFilePath);
                                    if (srcImg != null)
                                    {

                                        // Horizontal only uses FlipX. Vertical only uses
                                        // Rotate180FlipX, which equals a vertical flip. Both uses
                                        // Rotate180, which equals flipping on both axes.
                                        if (Params.m_bHerFlip && !Params.m_bVerFlip)
                                        {
                                            srcImg.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                                        }
                                        else if (!Params.m_bHerFlip && Params.m_bVerFlip)
                                        {
                                            srcImg.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                                        }
                                        else if (Params.m_bHerFlip && Params.m_bVerFlip)
                                        {
                                            srcImg.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                                        }

                                        // The target format follows m_bGrayOrDIB: 8-bit indexed
                                        // for gray, 24-bit RGB otherwise. A bitmap with a
                                        // different size or format is disposed and reallocated
                                        // below.
                                        if (pcBmp != null)
                                        {
                                            if (Params.m_bGrayOrDIB)
                                            {
                                                if (pcBmp.Width != srcImg.Width || pcBmp.Height != srcImg.Height || pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                                                {
                                                    pcBmp.Dispose();
                                                    pcBmp = null;
                                                }
                                            }
                                            else
                                            {
                                                if (pcBmp.Width != srcImg.Width || pcBmp.Height != srcImg.Height || pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                                                {
                                                    pcBmp.Dispose();
                                                    pcBmp = null;
                                                }
                                            }
                                        }

                                        if (pcBmp == null)
                                        {
                                            if (Params.m_bGrayOrDIB)
                                            {
                                                pcBmp = new Bitmap(srcImg.Width, srcImg.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                                                System.Drawing.Imaging.ColorPalette pcPallet = pcBmp.Palette;
                                                // This builds a linear gray palette where index i is
                                                // the color (i, i, i), so 0 is black and 255 is
                                                // white.
                                                for (int i = 0; i < pcPallet.Entries.Length; i++)
                                                {
                                                    pcPallet.Entries[i] = Color.FromArgb(i, i, i);
                                                }
                                                pcBmp.Palette = pcPallet;
                                            }
                                            else
                                            {
                                                pcBmp = new Bitmap(srcImg.Width, srcImg.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                            }
                                        }

                                        try
                                        {
                                            // With the same format and size the strides match, so
                                            // one block copy moves every row. For example, 640×480
                                            // at 8 bpp with stride 640 copies 307200 bytes.
                                            if (srcImg.PixelFormat == pcBmp.PixelFormat)
                                            {
                                                System.Drawing.Imaging.BitmapData pcSrcData = srcImg.LockBits(new Rectangle(0, 0, srcImg.Width, srcImg.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, srcImg.PixelFormat);
                                                System.Drawing.Imaging.BitmapData pcDstData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                                                memcpy(pcDstData.Scan0, pcSrcData.Scan0, (uint)(pcSrcData.Stride * pcSrcData.Height));
                                                srcImg.UnlockBits(pcSrcData);
                                                pcBmp.UnlockBits(pcDstData);
                                            }
                                            else
                                            {
                                                System.Drawing.Imaging.BitmapData pcSrcData = srcImg.LockBits(new Rectangle(0, 0, srcImg.Width, srcImg.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, srcImg.PixelFormat);
                                                System.Drawing.Imaging.BitmapData pcDstData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                                                // Formats differ here, so the conversion direction
                                                // is chosen by whether the loaded file is 8-bit
                                                // indexed.
                                                if (srcImg.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                                                {
                                                    PictureFormatTransformCaller.PictureFormatTransform.Instance.Gray8_To_DIB(true, pcSrcData.Scan0, pcDstData.Scan0, pcSrcData.Width, pcSrcData.Height);
                                                }
                                                else
                                                {
                                                    PictureFormatTransformCaller.PictureFormatTransform.Instance.DIB_To_Gray8(true, pcSrcData.Scan0, pcDstData.Scan0, pcSrcData.Width, pcSrcData.Height);
                                                }
                                                srcImg.UnlockBits(pcSrcData);
                                                pcBmp.UnlockBits(pcDstData);
                                            }
                                            bState = true;
                                        }
                                        catch (Exception ex1)
                                        {
                                            LastError = ex1.Message;
                                        }
                                        srcImg.Dispose();
                                    }
                                    else
                                    {
                                        LastError = "Image Read Failure.";

                                    }
                                }
                                catch (Exception ex)
                                {
                                    LastError = ex.Message;
                                }
                            }
                            else if (m_ErrMsg.Length > 0)
                            {
                                LastError = m_ErrMsg;
                            }
                            // Both fields are cleared whatever the outcome, so a result is
                            // consumed only once.
                            m_BmpFilePath = "";
                            m_ErrMsg = "";
                            break;
                        }
                        TimeSpan span = DateTime.Now - dt;
                        // The time is measured from just after the send; when it runs out, the
                        // loop leaves with bState still false.
                        if (span.TotalMilliseconds > nFetchTimeOutMS)
                        {
                            LastError = "Fetch Timeout";
                            break;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // This branch is taken whenever the TCP client is not running, for example before
                // start or after stop.
                LastError = "No Internet.";
                return false;
            }

            return bState;
        }
        public override void showConfigWindow()
        {
            frmConfig pcFrmConfig = new frmConfig(this);
            // Parameters are written to disk only when the dialog closes with OK.
            if (pcFrmConfig.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
        }
        public override void saveSetting()
        {
            // Writes the current Params to the camera's settings file without showing a dialog.
            Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
        }
        public override void updateCameraSetting()
        {
            storeParam();
        }

        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            // GPIO calls and trigger do nothing and always report success.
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
