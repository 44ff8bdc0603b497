/*
 * Hands out one shared camera object per ID. Each object fetches a frame by sending a request that
 * carries its position over a TCP pack connection, waiting for a reply naming a bitmap file or an
 * error, and copying that file's pixels, flipped as configured, into an 8-bit gray or 24-bit
 * colour bitmap. CameraCaller holds the static registries, the lifecycle and an optional callback
 * thread. VirtualCam implements the connection and transfer steps, and CameraParams converts the
 * settings text. Replies reach the fetching thread through two string fields that it polls. Errors
 * go into one static LastError shared by every camera.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using Definer;
using System.Windows.Forms;
using HPSocketCS;

namespace VirtualCamCaller
{
    /// <summary>
    /// Base for the camera objects. Its static methods keep one instance per ID and map positions 0
    /// to 15 onto IDs. Its public lifecycle methods guard the state flags and delegate to the
    /// protected abstract steps, which VirtualCam implements.
    /// </summary>
    public abstract class CameraCaller
    {
        /// <summary>
        /// 根据相机ID返回相机实例
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public static CameraCaller getInstanceByID(string strID)
        {
            CameraCaller pcCamera = null;
            // An empty ID creates nothing and returns null with LastError set. Any non-empty
            // string gets an instance, including one that is not in getCameraIDs.
            if (strID.Length > 0)
            {
                lock (s_pcLockerForIns)
                {
                    // The lock makes the check and the add one step, so two threads asking for the
                    // same ID share one object. That object's constructor reads the settings file
                    // and sets up a TCP client.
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
                LastError = "相机ID未指定或ID不存在";
            }
            return pcCamera;
        }

        /// <summary>
        /// Resolves a position to an ID and then goes through getInstanceByID, so position 3 and
        /// "VirtualCam03" yield the same object. A position outside 0 to 15 gives an empty ID, and
        /// so null with LastError set.
        /// </summary>
        public static CameraCaller getInstanceByPos(int nPos)
        {
            string strID = "";
            lock (s_pcLockerForPosID)
            {
                if (!s_pcPos2ID.ContainsKey(nPos))
                {
                    strID = getIDByPos(nPos);
                    // Only valid IDs are cached, so a bad position is looked up again on every
                    // call rather than stored as an empty entry.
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

            return CameraCaller.getInstanceByID(strID);
        }

        // 图像
        public delegate bool ImageArrived(Bitmap pcBmp, uint nIndex);

        #region 接口的方法,无需重写

        protected string m_strID = "";
        public string ID
        {
            get
            {
                return m_strID;
            }
        }
        /// <summary>
        /// 用于保存相机参数设置的目录
        /// </summary>
        public static string SettingBasePath
        {
            set
            {
                StaticDefine.SettingBasePath = value;
            }
        }

        /// <summary>
        /// Filled from the settings file in the VirtualCam constructor and read on every connect
        /// and fetch. showConfigWindow and saveSetting write it back to the file.
        /// </summary>
        private CameraParams m_pcCameraParams = new CameraParams();
        internal CameraParams Params
        {
            get
            {
                return m_pcCameraParams;
            }
        }

        /// <summary>
        /// LastError is static, so creating any camera clears an error left by another camera or by
        /// a failed lookup.
        /// </summary>
        protected CameraCaller()
        {
            LastError = "";
        }

        // 上次接口调用失败的原因
        public static string LastError { get; set; }

        // 是否完成初始化
        private bool m_bInited;
        public bool Inited
        {
            get
            {
                return m_bInited;
            }
        }

        // 是否已经start
        private bool m_bStarted;
        public bool Started
        {
            get
            {
                return m_bStarted;
            }
        }

        // 宽
        protected uint m_nWidth;
        public uint Width
        {
            get
            {
                return m_nWidth;
            }
        }

        // 高
        protected uint m_nHeight;
        public uint Height
        {
            get
            {
                return m_nHeight;
            }
        }

        // 内部用于超时判断 
        private uint m_nTimeOutMS;
        public uint TimeOutMS
        {
            get
            {
                return m_nTimeOutMS;
            }
        }

        // 图像回调
        private ImageArrived m_fnImageArrived;
        // 取图线程
        private Thread m_pcFetcher;
        /// <summary>
        /// Stop handshake with ImageFetcher: stop sets m_bStopFetcher and then polls
        /// m_bFetcherStopped, which the thread sets as its last action.
        /// </summary>
        private bool m_bStopFetcher;
        private bool m_bFetcherStopped;

        // 对外接口
        public bool init()
        {
            // Repeated calls are harmless, because once initExt has succeeded later calls return
            // true without calling it again. On failure a tag is appended to whatever LastError
            // initExt left, so the text reads from the inner cause outward.
            if (Inited)
            {
                return true;
            }

            if (initExt())
            {
                m_bInited = true;
                return true;
            }
            else
            {
                LastError += "[初始化失败]";
                return false;
            }
        }

        // 对外接口
        public void uninit()
        {
            if (!Inited)
            {
                return;
            }

            // Stopping first ends the fetcher thread and the connection before uninitExt runs, so
            // nothing is still fetching while the camera is torn down.
            stop();

            uninitExt();

            m_bInited = false;
        }

        /// <summary>
        /// 对外接口
        /// </summary>
        /// <param name="fnCallBack">为null的话则不启动取图线程，为非null则启动取图线程并通过回调送出图像</param>
        /// <param name="nFetchTimeOutMS"></param>
        /// <returns></returns>
        public bool start(ImageArrived fnCallBack = null, uint nFetchTimeOutMS = 1000)
        {
            if (Started)
            {
                return true;
            }

            // start can be called without init. It runs init itself and fails, keeping init's
            // LastError, if that fails.
            if (!Inited)
            {
                if (!init())
                {
                    return false;
                }
            }

            // The timeout and callback are stored only after startEx connects, so a failed start
            // keeps the previous values and starts no thread.
            if (startEx())
            {
                m_nTimeOutMS = nFetchTimeOutMS;
                m_fnImageArrived = fnCallBack;
                m_bStarted = true;

                // With no callback the caller polls fetchImage itself. With one, a background
                // thread fetches in a loop and pushes each frame.
                if (m_fnImageArrived != null)
                {
                    m_pcFetcher = new Thread(ImageFetcher);
                    // The flag is cleared before Start so the new thread does not see a stop
                    // request left over from an earlier run.
                    m_bStopFetcher = false;
                    m_pcFetcher.Start();
                }


                return true;
            }
            else
            {
                LastError += "[启动失败]";
                return false;
            }
        }

        // 对外接口
        public bool stop()
        {
            if (!Started)
            {
                return true;
            }

            // Called from inside the image callback, stop does not wait for the thread running
            // it; that thread leaves its loop once the callback returns.
            if (m_pcFetcher != null)
            {
                // The wait lasts at least until the current fetchImage and callback return,
                // checked every 500 ms. m_bStarted stays true meanwhile, so that last fetch still
                // completes normally.
                m_bFetcherStopped = false;
                m_bStopFetcher = true;
                while (!m_bFetcherStopped && m_pcFetcher.IsAlive && m_pcFetcher != Thread.CurrentThread)
                {
                    Thread.Sleep(500);
                }
                m_pcFetcher = null;
            }

            // If stopEx fails, Started stays true. A later stop then repeats only the stopEx step,
            // because the fetcher reference is already null.
            if (stopEx())
            {
                m_bStarted = false;
                return true;
            }
            else
            {
                LastError += "[停止失败]";
                return false;
            }
        }

        /// <summary>
        /// Serialises fetches per camera, so the background thread and a direct caller never have
        /// two FetchImage requests outstanding on the same connection and reply fields.
        /// </summary>
        private object m_pcLockerForFetch = new object();

        /// <summary>
        /// 对外接口
        /// </summary>
        /// <param name="pcBmp"></param>
        /// <returns></returns>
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

        // 抓取图像，内部线程实现
        private void ImageFetcher()
        {
            // pcBmp lives across iterations so that fetchImageExt can refill the same bitmap while
            // its size and format still match.
            Bitmap pcBmp = null;
            UInt32 nIndex = 0;
            // A failed fetch, such as a timeout, is simply retried. The stop flag is checked only
            // between fetches.
            while (!m_bStopFetcher)
            {
                if (fetchImage(ref pcBmp, ref nIndex, TimeOutMS))
                {
                    bool bUsePcBmp = m_fnImageArrived.Invoke(pcBmp, nIndex);
                    // A true return hands the bitmap to the callback. Clearing the reference makes
                    // the next fetch allocate a new one instead of overwriting or disposing the
                    // frame the callback kept. A false return lets the next frame reuse the same
                    // bitmap.
                    if (bUsePcBmp)
                    {
                        pcBmp = null;
                    }
                }
            }

            if (pcBmp != null)
            {
                pcBmp.Dispose();
            }
            m_bFetcherStopped = true;
        }


        // 根据给定的分隔符
        protected string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strBody = "";
            int nHeadStart = str.IndexOf(strHeadTag);
            int nTailStart = str.IndexOf(strTailTag);
            // A missing tag gives index -1, and a tail found before the head fails the first test.
            // Either way the result is "" and str is left untouched.
            if (nHeadStart < nTailStart && nHeadStart >= 0 && nTailStart < str.Length)
            {
                strBody = str.Substring(nHeadStart + strHeadTag.Length, nTailStart - nHeadStart - strHeadTag.Length);
                str = str.Remove(nHeadStart, (nTailStart - nHeadStart + strTailTag.Length));  // 删除去掉的部分
            }
            return strBody;
        }

        // 虚构一个存放相机实例的集合
        static private Dictionary<int, string> s_pcPos2ID = new Dictionary<int, string>();
        static private object s_pcLockerForPosID = new object();
        /// <summary>
        /// Holds every instance created during the process lifetime. Entries are never removed, so
        /// after uninit the same object is returned again for its ID.
        /// </summary>
        static private Dictionary<string, CameraCaller> s_pcCamInstances = new Dictionary<string, CameraCaller>();
        static private object s_pcLockerForIns = new object();

        private static CameraCaller getInstanceByIDEx(string strID)
        {
            // Every ID maps to the virtual camera type.
            return new VirtualCam(strID);
        }
        private static string getIDByPos(int nPos)
        {
            string strID = "";
            // The ID list is rebuilt on each call. A position is just the index into it, so
            // VirtualCam05 is position 5.
            string[] astrIDs = getCameraIDs();
            if (nPos >= 0 && nPos < astrIDs.Length)
            {
                strID = astrIDs[nPos];
            }
            return strID;
        }
        /// <summary>
        /// Linear search that returns -1 for an ID not in the list. fetchImageExt uses this index
        /// as the prefix of its request.
        /// </summary>
        public static int getPosByID(string strID)
        {
            int nPos = -1;
            string[] astrIDs = getCameraIDs();
            for (int i = 0; i < astrIDs.Length; i++)
            {
                if (astrIDs[i] == strID)
                {
                    nPos = i;
                    break;
                }
            }
            return nPos;
        }

        /// <summary>
        /// 获取所有虚拟相机的ID
        /// </summary>
        /// <returns></returns>
        public static string[] getCameraIDs()
        {
            // Fixed list of sixteen IDs. Its order defines the positions used by getInstanceByPos
            // and in FetchImage requests.
            return new string[] { "VirtualCam00", "VirtualCam01", "VirtualCam02", "VirtualCam03",
                                  "VirtualCam04", "VirtualCam05", "VirtualCam06", "VirtualCam07",
                                  "VirtualCam08", "VirtualCam09", "VirtualCam10", "VirtualCam11",
                                  "VirtualCam12", "VirtualCam13", "VirtualCam14", "VirtualCam15" };
        }

        public static string Brand
        {
            get { return "VirtualCam"; }
        }
        #endregion

        #region 接口的虚方法，需要重写
        // 设置GIGE相机的IP地址、子网掩码和默认网关信息
        public abstract bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay);
        // 获取GIGE相机的IP地址、子网掩码和默认网关信息
        public abstract bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay);

        // 时各相机不一样的初始化操作
        protected abstract bool initExt();

        // 时各相机不一样的销毁操作
        protected abstract void uninitExt();

        // 启动
        protected abstract bool startEx();

        // 结束
        protected abstract bool stopEx();

        /// <summary>
        /// 采集一帧，主要是通过软触发的方式进行采集
        /// </summary>
        /// <returns></returns>
        public abstract bool trigger();

        // 设置IO
        public abstract bool setGPIOOutput(int nPos, bool bTrue);
        // 获取IO
        public abstract bool getGPIOInput(int nPos, ref bool bTrue);

        public abstract bool getGPIOOutput(int nPos, ref bool bTrue);
        // 从缓冲区里抓取一张图            
        protected abstract bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS);


        /// <summary>
        /// 界面
        /// </summary>
        public abstract void showConfigWindow();

        /// <summary>
        /// 保存参数
        /// </summary>
        public abstract void saveSetting();


        /// <summary>
        /// 通知相机业务层修改了pcWorkSet内某些参数，起到某种保护作用
        /// </summary>
        public abstract void updateCameraSetting();



        #endregion
    }
    /// <summary>
    /// Settings of one camera: gray or colour output, server address and port, and the two flip
    /// switches. toString writes them as tagged text and fromString parses that text back.
    /// </summary>
    class CameraParams
    {
        public bool m_bGrayOrDIB = true;
        public string m_strIP = "127.0.0.1";
        public ushort m_nPort = 2016;
        public bool m_bHerFlip = false;
        public bool m_bVerFlip = false;

        public void fromString(string str)
        {
            try
            {
                // Any value other than 1, such as 0 or 2, selects colour output. The same rule
                // applies to both flip tags.
                if (Convert.ToInt32(getAndRemoveBody(ref str, @"<Gray>", @"</Gray>")) == 1)
                {
                    m_bGrayOrDIB = true;
                }
                else
                {
                    m_bGrayOrDIB = false;
                }

                // If the IP tag is absent, the IP becomes "" and the empty port text then makes
                // UInt16.Parse throw, so the flips are not read.
                m_strIP = getAndRemoveBody(ref str, @"<IP>", @"</IP>");
                string strTmp = getAndRemoveBody(ref str, @"<Port>", @"</Port>");
                // Port text outside 0 to 65535 throws an OverflowException here, ending the parse
                // with the old port and flips kept.
                m_nPort = UInt16.Parse(strTmp);

                if (Convert.ToInt32(getAndRemoveBody(ref str, @"<HerFlip>", @"</HerFlip>")) == 1)
                {
                    m_bHerFlip = true;
                }
                else
                {
                    m_bHerFlip = false;
                }

                if (Convert.ToInt32(getAndRemoveBody(ref str, @"<VerFlip>", @"</VerFlip>")) == 1)
                {
                    m_bVerFlip = true;
                }
                else
                {
                    m_bVerFlip = false;
                }

            }
            catch (Exception)
            {

            }
        }

        public string toString()
        {
            string strOutTxt = "";
            if (m_bGrayOrDIB)
            {
                strOutTxt += "<Gray>1</Gray>";
            }
            else
            {
                strOutTxt += "<Gray>0</Gray>";
            }

            strOutTxt += "<IP>" + m_strIP + @"</IP>";
            strOutTxt += "<Port>" + m_nPort.ToString() + "</Port>";

            if (m_bHerFlip)
            {
                strOutTxt += "<HerFlip>1</HerFlip>";
            }
            else
            {
                strOutTxt += "<HerFlip>0</HerFlip>";
            }

            if (m_bVerFlip)
            {
                strOutTxt += "<VerFlip>1</VerFlip>";
            }
            else
            {
                strOutTxt += "<VerFlip>0</VerFlip>";
            }

            return strOutTxt;
        }

        // 根据给定的分隔符
        private string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            // Same first-occurrence extraction and removal as CameraCaller.getAndRemoveBody;
            // CameraParams does not derive from that class.
            string strBody = "";
            int nHeadStart = str.IndexOf(strHeadTag);
            int nTailStart = str.IndexOf(strTailTag);
            if (nHeadStart < nTailStart && nHeadStart >= 0 && nTailStart < str.Length)
            {
                strBody = str.Substring(nHeadStart + strHeadTag.Length, nTailStart - nHeadStart - strHeadTag.Length);
                str = str.Remove(nHeadStart, (nTailStart - nHeadStart + strTailTag.Length));  // 删除去掉的部分
            }
            return strBody;
        }
    }

    /// <summary>
    /// Transfers frames over TCP. Each fetch sends a request carrying the camera's position. The
    /// reply handler stores either a file path or an error text for the waiting fetch to pick up.
    /// </summary>
    class VirtualCam : CameraCaller
    {
        /// <summary>
        /// Raw block copy, used when the source and target bitmaps share a pixel format.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, UInt32 _Size);

        private Semaphore m_pcSemaphore = new Semaphore(0, 3);
        /// <summary>
        /// Pack-mode client. With the header flag and maximum size set in the constructor, the
        /// server must use the same header flag and a message may not exceed 4096 bytes. Each
        /// OnReceive gets one whole message.
        /// </summary>
        private TcpPackClient m_pcClient = new TcpPackClient();

        /// <summary>
        /// Written by the client's receive thread in OnMessage, then polled and cleared by
        /// fetchImageExt on the fetching thread. A non-empty value means a reply is waiting.
        /// </summary>
        private string m_BmpFilePath = "";
        private string m_ErrMsg = "";


        public VirtualCam(string strID)
        {
            m_strID = strID;

            // Settings are read here, before any connection, so startEx already uses the stored IP
            // and port. A custom settings directory has to be set before the first instance is
            // created to apply to it.
            Params.fromString(StaticDefine.getCameraSetting(m_strID));

            try
            {
                m_pcClient.OnPrepareConnect += new TcpClientEvent.OnPrepareConnectEventHandler(OnPrepareConnect);
                m_pcClient.OnConnect += new TcpClientEvent.OnConnectEventHandler(OnConnect);
                m_pcClient.OnSend += new TcpClientEvent.OnSendEventHandler(OnSend);
                m_pcClient.OnReceive += new TcpClientEvent.OnReceiveEventHandler(OnReceive);
                m_pcClient.OnClose += new TcpClientEvent.OnCloseEventHandler(OnClose);
                m_pcClient.PackHeaderFlag = 0xFF;
                m_pcClient.MaxPackSize = 4096;
                m_pcClient.KeepAliveTime = 10 * 1000;
                m_pcClient.KeepAliveInterval = 1 * 1000;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private HandleResult OnPrepareConnect(TcpClient sender, IntPtr socket)
        {
            return HandleResult.Ok;
        }
        private HandleResult OnConnect(TcpClient sender)
        {
            return HandleResult.Ok;
        }
        private HandleResult OnSend(TcpClient sender, byte[] bytes)
        {
            return HandleResult.Ok;
        }
        /// <summary>
        /// Runs on the client's own thread. Bytes are decoded with the system ANSI code page, the
        /// same encoding sendCommand uses for requests.
        /// </summary>
        private HandleResult OnReceive(TcpClient sender, byte[] bytes)
        {
            string strMsg;
            strMsg = System.Text.Encoding.Default.GetString(bytes);
            OnMessage(strMsg);
            return HandleResult.Ok;
        }
        private HandleResult OnClose(TcpClient sender, SocketOperation enOperation, int errorCode)
        {
            return HandleResult.Ok;
        }


        protected override bool initExt()
        {
            return true;
        }

        protected override void uninitExt()
        {

        }

        /// <summary>
        /// Replies have the form TYPE:content. Splitting at every colon and rejoining the tail
        /// keeps colons inside the content. Example: "BMP:C:\img\a.bmp" splits into "BMP", "C" and
        /// "\img\a.bmp", and the content becomes "C:\img\a.bmp". Other types and text without a
        /// colon are ignored.
        /// </summary>
        private void OnMessage(string str)
        {
            string[] strings = str.Split(new char[] { ':' });
            if (strings.Length >= 2)
            {
                string strContent = strings[1];
                for (int i = 2; i < strings.Length; i++)
                {
                    strContent += ":" + strings[i];
                }

                if (strings[0] == "BMP")
                {
                    m_BmpFilePath = strContent;
                    return;
                }

                if (strings[0] == "ERR")
                {
                    m_ErrMsg = strContent;
                    return;
                }
            }
        }

        /// <summary>
        /// An already-started client means nothing to do, so repeated starts do not reconnect.
        /// </summary>
        protected override bool startEx()
        {
            if (m_pcClient.IsStarted)
            {
                return true;
            }

            bool ret = false;
            try
            {
                // The third argument requests a non-blocking connect. The loop then waits at most
                // ten rounds of 100 ms, about one second, for the state to leave Starting. True is
                // returned after that, whatever state was reached.
                if (m_pcClient.Connect(Params.m_strIP, Params.m_nPort, true))
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (m_pcClient.State != ServiceState.Starting)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                    ret = true;
                }
                else
                {
                    LastError = string.Format("连接服务器失败, 失败信息：{0}, 错误码:{1}", m_pcClient.ErrorMessage, m_pcClient.ErrorCode);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Always reports success. A client that never started is left alone.
        /// </summary>
        protected override bool stopEx()
        {
            if (m_pcClient.IsStarted)
            {
                m_pcClient.Stop();
            }
            return true;
        }

        #region Gige系列相机专用方法，其它相机不可使用
        // 设置GIGE相机的IP地址、子网掩码和默认网关信息
        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {
            return false;
        }

        // 获取GIGE相机的IP地址、子网掩码和默认网关信息
        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";
            return false;
        }
        #endregion

        private void OnConnectLoss(object sender, EventArgs e)
        {
            uninit();
        }

        /// <summary>
        /// 采集一帧，主要是通过软触发的方式进行采集
        /// </summary>
        /// <returns></returns>
        public override bool trigger()
        {
            return true;
        }
        /// <summary>
        /// Failures are reported through the static LastError, with an exception message replacing
        /// the generic text.
        /// </summary>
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
                    LastError = "发送失败.";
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
        /// Sends "position:FetchImage", for example "3:FetchImage" from VirtualCam03. It then polls
        /// every 10 ms for OnMessage to fill the path or error field, until nFetchTimeOutMS
        /// elapses. A path reply leads to loading the file, flipping it and copying its pixels into
        /// pcBmp. pcBmp is reused when its size and the configured format match and rebuilt
        /// otherwise. Only a completed copy returns true.
        /// </summary>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref UInt32 nFrameIndex, uint nFetchTimeOutMS)
        {
            bool ret = false;
            if (m_pcClient.IsStarted)
            {
                int nPos = CameraCaller.getPosByID(m_strID);
                // A reply that came after an earlier fetch timed out is not this request's.
                m_BmpFilePath = "";
                m_ErrMsg = "";
                // When sending fails, the method returns false with LastError already set by send.
                if (sendCommand(string.Format("{0}:FetchImage", nPos)))
                {
                    //等待回复
                    DateTime pcDtStart = DateTime.Now;
                    do
                    {
                        Thread.Sleep(10);
                        // The check comes after the sleep, so even an immediate reply costs at
                        // least 10 ms.
                        if (m_BmpFilePath.Length > 0 || m_ErrMsg.Length > 0)
                        {
                            if (m_BmpFilePath.Length > 0)
                            {
                                try
                                {
                                    Bitmap pcBmpTemp = new Bitmap(m_BmpFilePath);
                                    if (pcBmpTemp != null)
                                    {
                                        // 32-bit and other files are taken as 24-bit colour, which the copy and conversion below read.
                                        if (pcBmpTemp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed && pcBmpTemp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                                        {
                                            Bitmap pcBmp24 = new Bitmap(pcBmpTemp.Width, pcBmpTemp.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                            using (Graphics g = Graphics.FromImage(pcBmp24))
                                                g.DrawImage(pcBmpTemp, new Rectangle(0, 0, pcBmpTemp.Width, pcBmpTemp.Height));
                                            pcBmpTemp.Dispose();
                                            pcBmpTemp = pcBmp24;
                                        }
                                        // 翻转图像
                                        if (Params.m_bHerFlip == true && Params.m_bVerFlip == false)
                                        {
                                            // Flip mapping: horizontal alone mirrors X. Vertical
                                            // alone uses Rotate180FlipX, which equals a flip
                                            // around the horizontal axis. Both together use a 180
                                            // degree rotation, which is the two flips combined.
                                            // Neither leaves the image as loaded.
                                            pcBmpTemp.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                        }
                                        else if (Params.m_bHerFlip == false && Params.m_bVerFlip == true)
                                        {
                                            pcBmpTemp.RotateFlip(RotateFlipType.Rotate180FlipX);
                                        }
                                        else if (Params.m_bHerFlip == true && Params.m_bVerFlip == true)
                                        {
                                            pcBmpTemp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        }

                                        // 内存分配
                                        if (pcBmp != null)
                                        {
                                            // The settings pick the target format: 8-bit indexed
                                            // for gray, 24-bit RGB for colour. A passed-in bitmap
                                            // of another size or format is disposed.
                                            if (Params.m_bGrayOrDIB)
                                            {
                                                if ((pcBmp.Width != pcBmpTemp.Width) || (pcBmp.Height != pcBmpTemp.Height) || (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed))
                                                {
                                                    pcBmp.Dispose();
                                                    pcBmp = null;
                                                }
                                            }
                                            else
                                            {
                                                if ((pcBmp.Width != pcBmpTemp.Width) || (pcBmp.Height != pcBmpTemp.Height) || (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb))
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
                                                pcBmp = new Bitmap(pcBmpTemp.Width, pcBmpTemp.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                                                System.Drawing.Imaging.ColorPalette palette = pcBmp.Palette;
                                                // A new 8bpp bitmap has a 256-entry palette. Setting
                                                // entry i to (i, i, i) makes each pixel byte its own
                                                // gray level, so byte 128 shows as mid gray. The
                                                // Palette property returns a copy, so it must be
                                                // assigned back to take effect.
                                                for (int i = 0; i < palette.Entries.Length; i++)
                                                    palette.Entries[i] = Color.FromArgb(i, i, i);
                                                pcBmp.Palette = palette;
                                            }
                                            else
                                            {
                                                pcBmp = new Bitmap(pcBmpTemp.Width, pcBmpTemp.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                            }
                                        }



                                        // 内存拷贝
                                        try
                                        {
                                            // With equal formats and sizes, both bitmaps have the
                                            // same stride. One block copy of Stride times Height
                                            // bytes therefore moves the whole image with its row
                                            // padding, for example 3072 x 480 bytes for a 1024 x
                                            // 480 colour image.
                                            if (pcBmpTemp.PixelFormat == pcBmp.PixelFormat)
                                            {
                                                System.Drawing.Imaging.BitmapData pcDataBmpTemp = pcBmpTemp.LockBits(new Rectangle(0, 0, pcBmpTemp.Width, pcBmpTemp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmpTemp.PixelFormat);
                                                System.Drawing.Imaging.BitmapData pcDataBmp = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                                                memcpy(pcDataBmp.Scan0, pcDataBmpTemp.Scan0, (UInt32)(pcDataBmpTemp.Stride * pcDataBmpTemp.Height));
                                                pcBmpTemp.UnlockBits(pcDataBmpTemp);
                                                pcBmp.UnlockBits(pcDataBmp);
                                            }
                                            else
                                            {
                                                System.Drawing.Imaging.BitmapData pcDataBmpTemp = pcBmpTemp.LockBits(new Rectangle(0, 0, pcBmpTemp.Width, pcBmpTemp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmpTemp.PixelFormat);
                                                System.Drawing.Imaging.BitmapData pcDataBmp = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                                                // Otherwise the loaded file's format picks the
                                                // converter: an 8-bit indexed source goes through
                                                // Gray8_To_DIB and any other format through
                                                // DIB_To_Gray8, using the file's width and height.
                                                if (pcBmpTemp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                                                {
                                                    PictureFormatTransformCaller.PictureFormatTransform.Instance.Gray8_To_DIB(true, pcDataBmpTemp.Scan0, pcDataBmp.Scan0, pcDataBmpTemp.Width, pcDataBmpTemp.Height);
                                                }
                                                else
                                                {
                                                    PictureFormatTransformCaller.PictureFormatTransform.Instance.DIB_To_Gray8(true, pcDataBmpTemp.Scan0, pcDataBmp.Scan0, pcDataBmpTemp.Width, pcDataBmpTemp.Height);
                                                }
                                                pcBmpTemp.UnlockBits(pcDataBmpTemp);
                                                pcBmp.UnlockBits(pcDataBmp);
                                            }
                                            ret = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            LastError = ex.Message;
                                        }
                                        // Disposing the loaded bitmap releases the image file,
                                        // which GDI+ keeps locked while a Bitmap built from a path
                                        // is alive.
                                        pcBmpTemp.Dispose();
                                    }
                                    else
                                    {
                                        LastError = "图像文件读取失败.";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LastError = ex.Message;
                                }
                            }
                            else
                            {
                                if (m_ErrMsg.Length > 0)
                                {
                                    LastError = m_ErrMsg;
                                }
                            }
                            // Once a reply has been handled, both fields are cleared so the next
                            // request waits for a fresh reply.
                            m_BmpFilePath = "";
                            m_ErrMsg = "";
                            break;
                        }
                        // The elapsed time is checked after each poll. With the default 1000 ms
                        // the loop gives up after about 100 rounds, with LastError set and ret
                        // still false.
                        if ((DateTime.Now - pcDtStart).TotalMilliseconds > nFetchTimeOutMS)
                        {
                            LastError = "取图超时";
                            break;
                        }
                    } while (true);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                LastError = "网络尚未成功连接.";
                return false;
            }
            return ret;
        }

        /// <summary>
        /// 界面
        /// </summary>
        public override void showConfigWindow()
        {
            // The dialog receives this camera object. Only an OK result writes Params to the
            // settings file.
            frmConfig pcFrm = new frmConfig(this);
            if (pcFrm.ShowDialog() == DialogResult.OK)
            {
                StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        public override void saveSetting()
        {
            // Writes the current Params as one tagged line to this camera's settings file.
            StaticDefine.setCameraSetting(m_strID, Params.toString());
        }

        /// <summary>
        /// 通知相机业务层修改了pcWorkSet内某些参数，起到某种保护作用
        /// </summary>
        public override void updateCameraSetting()
        {
            storeParam();
        }

        // 设置IO
        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            return true;
        }
        // 获取IO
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
