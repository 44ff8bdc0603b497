/*
 * Keeps a list of configured cameras and sends each operation to the vendor caller library that
 * owns the camera. getInstance creates one Environment per ID and caches it in a static
 * dictionary. The constructor, and later refresh, read that ID's camera string from
 * StaticDefine.Instance. refresh cuts the string into <Cam> blocks, splits each block into a
 * bracketed brand and an ID, and keeps only the blocks whose caller's getInstanceByID returns an
 * object. Every public operation takes a list position, looks the caller up again by brand and ID,
 * and forwards the call. On failure it copies that caller's static LastError into this object's
 * LastError.
 */
using BaslerCameraCaller;
using DahuaCameraCaller;
using HikVisionCameraCaller;
using SysaLix.Do3ThinkCaller;
using SysaLix.MindVisionCaller;
using SysaLix.MultiLanguage;
using LocalFileCameraCaller;
using PointGrayCaller;
using SpinnakerCaller;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VirtualCamCaller;

namespace CameraMgr
{
    // 相机管理器
    public class Environment
    {
        // 相机品牌
        public enum CameraBrand
        {
            /// <summary>
            /// Default enum value. refresh never assigns it, so no list entry carries Unknown and
            /// no dispatch switch has a case for it. configCamera's default branch is the only
            /// place it could land.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// The numbers are explicit, so reordering the members does not change which brand a
            /// stored or cast integer maps to.
            /// </summary>
            DaHua = 1,
            HikVision = 2,
            Basler = 3,
            PtGrey = 4,
            Spinnaker = 5,
            LocalFiles = 6,
            VirtualCam = 7,
            Do3Think = 8,
            /// <summary>
            /// Nine brands besides Unknown. refresh sets exactly these nine, and initCamera,
            /// uninitCamera, startCamera, stopCamera, fetchImage, triggerCamera, IsStarted,
            /// IsInited and configCamera each have a case for every one of them.
            /// </summary>
            MindVision = 9
        }

        // 相机其他信息
        public class CameraInfo
        {
            /// <summary>
            /// Chooses the branch in every dispatch switch. refresh sets it from whichever caller's
            /// Brand text matched the bracketed brand in the block.
            /// </summary>
            public CameraBrand brand;
            /// <summary>
            /// Holds the text left in a &lt;Cam&gt; block after the bracketed brand is cut out. It
            /// is the key passed to each caller's getInstanceByID and the value configCamera
            /// compares against.
            /// </summary>
            public string ID = "";
        }

        // 摄像机最后一次错误信息
        public string LastError { get; set; }

        // 相机数量
        public int Count
        {
            get
            {
                // Counts the entries that survived the last refresh, not the <Cam> blocks in the
                // settings string. Valid positions for the position-based methods run from 0 to
                // Count - 1.
                return m_lstCameras.Count;
            }
        }
        // 创建一个相机管理器
        public static Environment getInstance(string strID)
        {
            // Fast path without the lock: once an ID has an instance, every later call returns
            // that same object. A null strID makes ContainsKey throw ArgumentNullException before
            // any lock is taken.
            if ( !s_mapCamMgr.ContainsKey(strID))
            {
                // One lock object serves all IDs, so creating instances for two different IDs is
                // also serialized. The constructor runs refresh, so vendor getInstanceByID calls
                // happen while this lock is held.
                lock (s_pcLocker)
                {
                    // The check is repeated under the lock so two threads that both missed above
                    // cannot both construct and add the same ID.
                    if (!s_mapCamMgr.ContainsKey(strID))
                    {
                        // Construction reads the settings and builds the camera list before the
                        // instance is published in the dictionary, so other threads never see a
                        // half-built list from this step.
                        Environment pcEnv = new Environment(strID);
                        // The add cannot be lost here: the inner check ran under the same lock,
                        // and this is the only place in the class that inserts into s_mapCamMgr.
                        s_mapCamMgr.TryAdd(strID, pcEnv);
                    }
                }
            }
            // Reached only after the key is known to be present, so the indexer does not throw
            // KeyNotFoundException. Nothing in this class removes entries, so an instance lives as
            // long as the process.
            return s_mapCamMgr[strID];
        }

        //多语言接口
        private LanguageManager languageManager =
            MultiLanguageManager.GetInstance(
                Assembly.GetExecutingAssembly().GetName().Name);

        // 静态变量
        private static System.Collections.Concurrent.ConcurrentDictionary<string, Environment> s_mapCamMgr = new System.Collections.Concurrent.ConcurrentDictionary<string, Environment>();
        /// <summary>
        /// Guards only the create-and-add step in getInstance. Plain lookups go through the
        /// concurrent dictionary without taking it.
        /// </summary>
        private static object s_pcLocker = new object();

        // 变量
        private string m_strID = "";
        // 相机列表
        private List<CameraInfo> m_lstCameras = new List<CameraInfo>();

        // 构造方法
        private Environment(string strID)
        {
            // m_strID must be assigned before refresh, because refresh uses it as the key for
            // StaticDefine.Instance.getCameras.
            m_strID = strID;
            // Called ahead of refresh, so whatever initCamSettingPath sets up on
            // StaticDefine.Instance is in place when refresh first reads the camera string.
            StaticDefine.Instance.initCamSettingPath();
            // A new instance therefore already has its positions filled in. Count is meaningful as
            // soon as getInstance returns.
            refresh();
        }

        // 设置保存路径
        public string SettingBasePath
        {
            // Write-only property: it has no getter, so the current base path can only be read
            // from StaticDefine.Instance directly.
            set
            {
                // The path is stored on the shared StaticDefine.Instance, not on this object.
                // Other Environment instances read from the same singleton, and only this instance
                // is rebuilt here.
                StaticDefine.Instance.SettingBasePath = value;
                // Rebuilding after a path change clears and refills m_lstCameras. Positions a
                // caller held before may now name another camera or fall outside 0..Count-1.
                refresh();
            }
        }

        // 弹出配置相机的窗口
        public void showConfigWnd(bool CanConfigCameraSetting = true)
        {
            // 保存关闭窗口前的数据
            string strOrgSetting = StaticDefine.Instance.getCameras(m_strID);
            // 弹出对话框
            frmCamMgrConfig pcForm = new frmCamMgrConfig(m_strID, CanConfigCameraSetting);
            // Only Cancel restores the snapshot taken before the dialog and rebuilds the list. For
            // any other result, whatever the dialog stored stays in place, and this method does
            // not call refresh itself.
            if (pcForm.ShowDialog() == DialogResult.Cancel)
            {
                // Writes back the exact string read before the dialog opened. This discards every
                // camera edit the dialog made for this ID, and then refresh re-parses the restored
                // text.
                StaticDefine.Instance.setCameras(m_strID, strOrgSetting);
                // 重建刷新
                refresh();
            }
            // The form is disposed once the dialog has closed, on both the Cancel path and the
            // other path.
            pcForm.Dispose();
        }
        // 获取字符串中间内容，并删除
        private string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            // Returns the text between the first head tag and the first tail tag and deletes that
            // whole tagged span, tags included, from str. Example: str "<Cam>[X]id1</Cam>" gives
            // nHead 0 and nTail 11. The body is Substring(5, 6) = "[X]id1", and Remove(0, 17)
            // leaves str empty.
            string strBody = "";
            // Both searches start at index 0 and run independently. The tail found is the first
            // tail in the whole string, not the first one after the head.
            int nHead = str.IndexOf(strHeadTag);
            int nTail = str.IndexOf(strTailTag);
            // A missing tag makes IndexOf return -1. A missing head fails nHead >= 0, and a
            // missing tail gives nTail -1, which fails nHead < nTail. A tail that appears before
            // the head also fails. In every failing case str is left unchanged and the method
            // returns "".
            if (nHead < nTail &&
                nHead >= 0 &&
                nTail < str.Length)
            {
                // The start skips the head tag, and the length stops just before the tail tag. In
                // the example that is 11 - 0 - 5 = 6 characters starting at index 5.
                strBody = str.Substring(nHead + strHeadTag.Length, nTail - nHead - strHeadTag.Length);
                // The removed count adds the tail tag's length so both tags go: 11 - 0 + 6 = 17 in
                // the example. Text before the head tag survives, so str "a[X]b" with tags "[" and
                // "]" gives body "X" and leaves "ab".
                str = str.Remove(nHead, (nTail - nHead + strTailTag.Length));
            }
            return strBody;
        }
        // 构建所有相机信息
        internal void refresh()
        {
            // Clearing first makes every refresh a full rebuild rather than an append. Positions
            // are recomputed from scratch each time.
            m_lstCameras.Clear();
            // strCameras is a local string. The parsing below shortens only this local variable
            // and never writes back to StaticDefine.
            string strCameras = StaticDefine.Instance.getCameras(m_strID);
            // Each pass consumes one "<Cam>...</Cam>" block from strCameras. The loop stops when
            // extraction returns "".
            while (true)
            {
                // 提取"<Cam>"与"</Cam>"中间的内容
                string strDev = getAndRemoveBody(ref strCameras, "<Cam>", "</Cam>");
                // 再提取"["与"]"中间内容，检测品牌
                if (strDev.Length == 0)
                {
                    // Ends the scan once no further <Cam>...</Cam> block is extracted from what
                    // remains of strCameras.
                    break;
                } 
                // Cuts the first bracket pair out of the block. strBrand gets the bracket text and
                // strDev keeps the rest as the camera ID. Example: "[X]cam1" gives strBrand "X"
                // and strDev "cam1". Text on both sides of the brackets stays joined in strDev.
                string strBrand = getAndRemoveBody(ref strDev, "[", "]");
                // string.CompareTo is culture-sensitive, and a result of 0 counts as a match. The
                // branches are tried in this order and the first Brand that matches decides. A
                // block that matches no caller's Brand adds nothing and the loop moves on.
                if (strBrand.CompareTo(BaslerCameraCaller.CameraCaller.Brand) == 0)
                {
                    // The lookup serves only as a check and its result is not kept. Each later
                    // operation calls getInstanceByID again with the stored ID. A null result
                    // drops the block, so that camera gets no position at all.
                    BaslerCameraCaller.CameraCaller pcCam = BaslerCameraCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.Basler;
                        // Two blocks with the same brand and ID each get their own position. Both
                        // positions resolve to whatever getInstanceByID returns for that ID.
                        pcInfo.ID = strDev;
                        // Positions follow the order of the surviving blocks. With blocks A, B and
                        // C, where B's caller lookup returns null, A becomes position 0 and C
                        // becomes position 1.
                        m_lstCameras.Add(pcInfo);
                    }
                }
                else if (strBrand.CompareTo(DahuaCameraCaller.CameraCaller.Brand) == 0)
                {
                    // DaHua blocks follow the same rule: the entry is kept only when the Dahua
                    // caller returns an instance for strDev.
                    DahuaCameraCaller.CameraCaller pcCam = DahuaCameraCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.DaHua;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                }
                else if (strBrand.CompareTo(LocalFileCameraCaller.CameraCaller.Brand) == 0)
                {
                    // LocalFiles blocks get positions like hardware cameras and pass through the
                    // same getInstanceByID test before being listed.
                    LocalFileCameraCaller.CameraCaller pcCam = LocalFileCameraCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.LocalFiles;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                }
                else if (strBrand.CompareTo(VirtualCamCaller.CameraCaller.Brand) == 0)
                {
                    // VirtualCam entries are listed only when the virtual caller accepts the ID.
                    // After that the dispatch methods treat them like any other brand.
                    VirtualCamCaller.CameraCaller pcCam = VirtualCamCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.VirtualCam;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                } 
                else if (strBrand.CompareTo(HikVisionCameraCaller.CameraCaller.Brand) == 0)
                {
                    // HikVision entries are checked the same way. Later, getParam and setParam
                    // copy three extra fields for this brand.
                    HikVisionCameraCaller.CameraCaller pcCam = HikVisionCameraCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.HikVision;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                }
                else if (strBrand.CompareTo(PointGrayCaller.CameraCaller.Brand) == 0)
                {
                    // A match on the PointGrayCaller Brand is stored as CameraBrand.PtGrey, which
                    // is the name every dispatch switch selects on.
                    PointGrayCaller.CameraCaller pcCam = PointGrayCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.PtGrey;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                }
                else if (strBrand.CompareTo(SpinnakerCaller.CameraCaller.Brand) == 0)
                {
                    // Spinnaker blocks go through the same ID check before they take the next free
                    // position.
                    SpinnakerCaller.CameraCaller pcCam = SpinnakerCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.Spinnaker;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                }else if (strBrand.CompareTo(SysaLix.Do3ThinkCaller.CameraCaller.Brand) == 0){
                    // Do3Think blocks are kept only when its caller returns an instance for
                    // strDev.
                    SysaLix.Do3ThinkCaller.CameraCaller pcCam = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.Do3Think;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                }
                else if (strBrand.CompareTo(SysaLix.MindVisionCaller.CameraCaller.Brand) == 0)
                {
                    // Last branch tried. Text equal to none of the nine Brand values falls
                    // through, nothing is added, and parsing continues with the next block.
                    SysaLix.MindVisionCaller.CameraCaller pcCam = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(strDev);
                    if (pcCam != null)
                    {
                        // 添加相机
                        CameraInfo pcInfo = new CameraInfo();
                        pcInfo.brand = CameraBrand.MindVision;
                        pcInfo.ID = strDev;
                        m_lstCameras.Add(pcInfo);
                    }
                }
            }
        }

        // 获取摄像机序列号
        public string getCameraSN(int nPos)
        {
            // Returns the stored ID for the position, or "" when nPos is negative or not below
            // Count. The value is the ID text parsed from the settings string, and no caller
            // library is contacted.
            string strSN = "";
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                strSN = m_lstCameras[nPos].ID;
            }
            return strSN;
        }

        // 初始化相机
        public bool initCamera(int nPos)
        {
            // Every position-based method begins with this bounds check. A null pcCam afterwards
            // means nPos was outside 0..Count-1.
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            // Starts true so only the branches below can turn it false. Every list entry carries
            // one of the nine brands refresh assigns, and each of them has a case here.
            bool bSuccess = true;
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    // The caller is fetched again by ID instead of from a cache. If the lookup now
                    // returns null, the call fails and LastError takes the Dahua caller's static
                    // message.
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // init's own result becomes the return value. On false, the brand
                                // library's error text is copied so the caller can read it from
                                // this object.
                                bSuccess = pcCamCaller.init();
                                if ( !bSuccess)
                                {
                                    // LastError is a static member of the caller class, so it is
                                    // shared by every camera of that brand. It should be read
                                    // right after the failing call, before another camera of the
                                    // same brand overwrites it.
                                    LastError = DahuaCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = DahuaCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Basler follows the Dahua pattern: look up by ID, call init, and take the
                    // static Basler LastError on failure or on a null lookup.
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.init();
                                if (!bSuccess)
                                {
                                    LastError = BaslerCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = BaslerCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // HikVision init uses the same look-up, init and error-copy steps. No extra
                    // brand-specific work is done here.
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.init();
                                if (!bSuccess)
                                {
                                    LastError = HikVisionCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = HikVisionCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // PtGrey entries map to PointGrayCaller. The error text therefore comes from
                    // PointGrayCaller.CameraCaller.LastError.
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.init();
                                if (!bSuccess)
                                {
                                    LastError = PointGrayCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = PointGrayCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Spinnaker init mirrors the other brands, with failures reported through
                    // SpinnakerCaller's static LastError.
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.init();
                                if (!bSuccess)
                                {
                                    LastError = SpinnakerCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = SpinnakerCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // LocalFiles entries are initialized through the same interface as hardware
                    // cameras, and failures are reported the same way.
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.init();
                                if (!bSuccess)
                                {
                                    LastError = LocalFileCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = LocalFileCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // VirtualCam init follows the same contract: the return value is the caller's
                    // result, or false when the ID no longer resolves.
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.init();
                                if (!bSuccess)
                                {
                                    LastError = VirtualCamCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = VirtualCamCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Do3Think is dispatched through its own caller class, and errors come from
                    // that class's static LastError.
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.init();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                    // MindVision is the last case. After the switch, bSuccess holds the outcome of
                    // whichever branch ran.
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.init();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                }
            }
            else
            {
                // A bad position fails with a localized message looked up under
                // frmCamMgrConfig.ErrNoIndexCamera, falling back to the built-in text. initCamera,
                // startCamera, stopCamera, getParam, setParam and saveParam use this same key.
                bSuccess = false;
                LastError = languageManager.GetValueOrDefault(
                    "frmCamMgrConfig.ErrNoIndexCamera", "指定序号不存在相机.");
            }
            return bSuccess;
        }
        // 反初始化相机
        public void uninitCamera(int nPos)
        {
            // Returns nothing and never sets LastError. A bad position or a null caller is
            // silently ignored, and uninit's outcome is not examined.
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    // Each brand case only calls uninit when the lookup by ID succeeds. A camera
                    // whose ID no longer resolves is skipped without notice.
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.uninit();
                            }
                        }
                        break;
                    // Basler uninit is forwarded with no arguments and no result check.
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.uninit();
                            }
                        }
                        break;
                    // HikVision follows the same silent pattern as the other uninit branches.
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.uninit();
                            }
                        }
                        break;
                    // PtGrey positions reach PointGrayCaller's uninit.
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.uninit();
                            }
                        }
                        break;
                    // Spinnaker uninit is forwarded in the same way.
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.uninit();
                            }
                        }
                        break;
                    // LocalFiles positions are released through their caller like any camera.
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.uninit();
                            }
                        }
                        break;
                    // VirtualCam positions are released through the virtual caller.
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.uninit();
                            }
                        }
                        break;
                    // Do3Think uninit is dispatched through its own caller class.
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pcCamCaller.uninit();
                        }
                    }
                    break;
                    // MindVision uninit closes the list of brands handled here.
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pcCamCaller.uninit();
                        }
                    }
                    break;
                }
            }
        }
        // 启动相机
        public bool startCamera(int nPos)
        {
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            // Same skeleton as initCamera, with start in place of init: true by default, false
            // only from a failed start, a null caller, or a bad position.
            bool bSuccess = true;
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // Every brand is started with the same two arguments, null and
                                // 1000. The caller's start result becomes this method's return
                                // value.
                                bSuccess = pcCamCaller.start(null, 1000);
                                if (!bSuccess)
                                {
                                        LastError = DahuaCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = DahuaCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Basler start takes the same arguments and error handling as Dahua.
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.start(null, 1000);
                                if (!bSuccess)
                                {
                                    LastError = BaslerCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = BaslerCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // HikVision start is forwarded unchanged, and a false result copies the
                    // HikVision static LastError.
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.start(null, 1000);
                                if (!bSuccess)
                                {
                                    LastError = HikVisionCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = HikVisionCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // PtGrey positions are started through PointGrayCaller with the same
                    // arguments.
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.start(null, 1000);
                                if (!bSuccess)
                                {
                                    LastError = PointGrayCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = PointGrayCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Spinnaker start uses the same arguments as every other brand.
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.start(null, 1000);
                                if (!bSuccess)
                                {
                                    LastError = SpinnakerCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = SpinnakerCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // LocalFiles sources are started through the same call as hardware cameras.
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.start(null, 1000);
                                if (!bSuccess)
                                {
                                    LastError = LocalFileCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = LocalFileCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // VirtualCam start follows the shared pattern.
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.start(null, 1000);
                                if (!bSuccess)
                                {
                                    LastError = VirtualCamCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = VirtualCamCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Do3Think start reports failures through its own caller's LastError.
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.start(null, 1000);
                            if (!bSuccess)
                            {
                                LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                    // MindVision start is the last case handled.
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.start(null, 1000);
                            if (!bSuccess)
                            {
                                LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                }
            }
            else
            {
                // A bad position fails with the same localized message as initCamera, leaving
                // every camera untouched.
                bSuccess = false;
                LastError = languageManager.GetValueOrDefault(
                    "frmCamMgrConfig.ErrNoIndexCamera", "指定序号不存在相机.");
            }
            return bSuccess;
        }
        // 停止相机
        public bool stopCamera(int nPos)
        {
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            // Mirrors startCamera: true by default, and set false by a failed stop, a null caller,
            // or a bad position.
            bool bSuccess = true;
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // stop takes no arguments. Its result is returned directly, and
                                // LastError is copied only when it reports false.
                                bSuccess = pcCamCaller.stop();
                                if (!bSuccess)
                                {
                                    LastError = DahuaCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = DahuaCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Basler stop follows the Dahua pattern.
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.stop();
                                if (!bSuccess)
                                {
                                    LastError = BaslerCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = BaslerCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // HikVision stop is forwarded the same way.
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.stop();
                                if (!bSuccess)
                                {
                                    LastError = HikVisionCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = HikVisionCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // PtGrey positions reach PointGrayCaller's stop.
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.stop();
                                if (!bSuccess)
                                {
                                    LastError = PointGrayCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = PointGrayCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Spinnaker stop reports failures through SpinnakerCaller's static LastError.
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.stop();
                                if (!bSuccess)
                                {
                                    LastError = SpinnakerCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = SpinnakerCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // LocalFiles stop is handled like a camera stop.
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.stop();
                                if (!bSuccess)
                                {
                                    LastError = LocalFileCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = LocalFileCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // VirtualCam stop follows the shared pattern.
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.stop();
                                if (!bSuccess)
                                {
                                    LastError = VirtualCamCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = VirtualCamCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Do3Think stop is dispatched through its own caller class.
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.stop();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                    // MindVision stop is the last case.
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.stop();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                }
            }
            else
            {
                bSuccess = false;
                LastError = languageManager.GetValueOrDefault(
                    "frmCamMgrConfig.ErrNoIndexCamera", "指定序号不存在相机.");
            }
            return bSuccess;
        }
        // 获取相机参数
        public bool getParam(int nPos, ref CameraParams pcParam)
        {
            // pcParam is filled in place from the caller's stored setting text. It must be
            // non-null with its arrays already allocated, because the copy loops read
            // pcParam.m_afGamma.Length and pcParam.m_afWhiteBalance.Length.
            bool bSuccess = true;
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 获取相机参数
                                DahuaCameraCaller.CameraParams pcDahuaParam = new DahuaCameraCaller.CameraParams();
                                // The setting comes back from getSetting as a string and is parsed
                                // by fromString into a brand-specific CameraParams before any
                                // field is copied to pcParam.
                                pcDahuaParam.fromString(pcCamCaller.getSetting());
                                // 传递参数到接口对象
                                for (int i = 0; i < pcParam.m_afGamma.Length; i ++)
                                {
                                    if (i >= pcDahuaParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afGamma[i] = pcDahuaParam.m_afGamma[i];
                                }
                                // White balance is copied with the same rule: the shorter array
                                // sets how many values move, and the rest of pcParam's array is
                                // left as it was.
                                for (int i = 0; i < pcParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcDahuaParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afWhiteBalance[i] = pcDahuaParam.m_afWhiteBalance[i];
                                }
                                // Scalar fields are copied one by one by name. A new field on
                                // either CameraParams type has to be added here and in setParam,
                                // branch by branch, to travel through this layer.
                                pcParam.m_bFlipH                = pcDahuaParam.m_bFlipH;
                                pcParam.m_bFlipV                = pcDahuaParam.m_bFlipV;
                                pcParam.m_bTrigger              = pcDahuaParam.m_bTrigger;
                                pcParam.m_fGain                 = pcDahuaParam.m_fGain;
                                pcParam.m_nExposureUs           = pcDahuaParam.m_nExposureUs;
                                pcParam.m_nTriggerDelayUs       = pcDahuaParam.m_nTriggerDelayUs;
                                pcParam.m_pcROI                 = pcDahuaParam.m_pcROI;
                                pcParam.m_strPixFmt             = pcDahuaParam.m_strPixFmt;
                                pcParam.m_strTriggerSource      = pcDahuaParam.m_strTriggerSource;
                                pcParam.m_strWhiteBalanceAuto   = pcDahuaParam.m_strWhiteBalanceAuto;
                            }
                            else
                            {
                                // A null caller fails the call, sets LastError from the Dahua
                                // caller, and leaves pcParam untouched.
                                bSuccess = false;
                                LastError = DahuaCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 获取相机参数
                                BaslerCameraCaller.CameraParams pcBaslerParam = new BaslerCameraCaller.CameraParams();
                                // Basler settings are parsed from the caller's string exactly as
                                // in the Dahua branch.
                                pcBaslerParam.fromString(pcCamCaller.getSetting());
                                // 传递参数到接口对象
                                for (int i = 0; i < pcParam.m_afGamma.Length; i++)
                                {
                                    if (i >= pcBaslerParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afGamma[i] = pcBaslerParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcBaslerParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afWhiteBalance[i] = pcBaslerParam.m_afWhiteBalance[i];
                                }
                                pcParam.m_bFlipH = pcBaslerParam.m_bFlipH;
                                pcParam.m_bFlipV = pcBaslerParam.m_bFlipV;
                                pcParam.m_bTrigger = pcBaslerParam.m_bTrigger;
                                pcParam.m_fGain = pcBaslerParam.m_fGain;
                                pcParam.m_nExposureUs = pcBaslerParam.m_nExposureUs;
                                pcParam.m_nTriggerDelayUs = pcBaslerParam.m_nTriggerDelayUs;
                                pcParam.m_pcROI = pcBaslerParam.m_pcROI;
                                pcParam.m_strPixFmt = pcBaslerParam.m_strPixFmt;
                                pcParam.m_strTriggerSource = pcBaslerParam.m_strTriggerSource;
                                pcParam.m_strWhiteBalanceAuto = pcBaslerParam.m_strWhiteBalanceAuto;
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = BaslerCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 获取相机参数
                                HikVisionCameraCaller.CameraParams pcHikVisionParam = new HikVisionCameraCaller.CameraParams();
                                // HikVision settings are parsed the same way, but the brand type
                                // also carries binning and black level.
                                pcHikVisionParam.fromString(pcCamCaller.getSetting());
                                // 传递参数到接口对象
                                for (int i = 0; i < pcParam.m_afGamma.Length; i++)
                                {
                                    if (i >= pcHikVisionParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afGamma[i] = pcHikVisionParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcHikVisionParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afWhiteBalance[i] = pcHikVisionParam.m_afWhiteBalance[i];
                                }
                                pcParam.m_bFlipH = pcHikVisionParam.m_bFlipH;
                                pcParam.m_bFlipV = pcHikVisionParam.m_bFlipV;
                                pcParam.m_bTrigger = pcHikVisionParam.m_bTrigger;
                                pcParam.m_fGain = pcHikVisionParam.m_fGain;
                                pcParam.m_nExposureUs = pcHikVisionParam.m_nExposureUs;
                                pcParam.m_nTriggerDelayUs = pcHikVisionParam.m_nTriggerDelayUs;
                                pcParam.m_pcROI = pcHikVisionParam.m_pcROI;
                                pcParam.m_strPixFmt = pcHikVisionParam.m_strPixFmt;
                                pcParam.m_strTriggerSource = pcHikVisionParam.m_strTriggerSource;
                                pcParam.m_strWhiteBalanceAuto = pcHikVisionParam.m_strWhiteBalanceAuto;
                                // Only the HikVision branch fills m_nBinningHer, m_nBinningVer and
                                // m_fBlackLevel. For every other brand these pcParam fields keep
                                // whatever they held before the call.
                                pcParam.m_nBinningHer = pcHikVisionParam.m_nBinningHer;
                                pcParam.m_nBinningVer = pcHikVisionParam.m_nBinningVer;
                                pcParam.m_fBlackLevel = pcHikVisionParam.m_fBlackLevel;
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = HikVisionCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 获取相机参数
                                PointGrayCaller.CameraParams pcPointGrayParam = new PointGrayCaller.CameraParams();
                                // PtGrey positions parse PointGrayCaller's setting string into
                                // PointGrayCaller.CameraParams.
                                pcPointGrayParam.fromString(pcCamCaller.getSetting());
                                // 传递参数到接口对象
                                for (int i = 0; i < pcParam.m_afGamma.Length; i++)
                                {
                                    if (i >= pcPointGrayParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afGamma[i] = pcPointGrayParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcPointGrayParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afWhiteBalance[i] = pcPointGrayParam.m_afWhiteBalance[i];
                                }
                                pcParam.m_bFlipH = pcPointGrayParam.m_bFlipH;
                                pcParam.m_bFlipV = pcPointGrayParam.m_bFlipV;
                                pcParam.m_bTrigger = pcPointGrayParam.m_bTrigger;
                                pcParam.m_fGain = pcPointGrayParam.m_fGain;
                                pcParam.m_nExposureUs = pcPointGrayParam.m_nExposureUs;
                                pcParam.m_nTriggerDelayUs = pcPointGrayParam.m_nTriggerDelayUs;
                                pcParam.m_pcROI = pcPointGrayParam.m_pcROI;
                                pcParam.m_strPixFmt = pcPointGrayParam.m_strPixFmt;
                                pcParam.m_strTriggerSource = pcPointGrayParam.m_strTriggerSource;
                                pcParam.m_strWhiteBalanceAuto = pcPointGrayParam.m_strWhiteBalanceAuto;
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = PointGrayCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 获取相机参数
                                SpinnakerCaller.CameraParams pcSpinnakerParam = new SpinnakerCaller.CameraParams();
                                // Spinnaker settings are parsed and copied with the same shared
                                // field list as Basler.
                                pcSpinnakerParam.fromString(pcCamCaller.getSetting());
                                // 传递参数到接口对象
                                for (int i = 0; i < pcParam.m_afGamma.Length; i++)
                                {
                                    if (i >= pcSpinnakerParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afGamma[i] = pcSpinnakerParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcSpinnakerParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcParam.m_afWhiteBalance[i] = pcSpinnakerParam.m_afWhiteBalance[i];
                                }
                                pcParam.m_bFlipH = pcSpinnakerParam.m_bFlipH;
                                pcParam.m_bFlipV = pcSpinnakerParam.m_bFlipV;
                                pcParam.m_bTrigger = pcSpinnakerParam.m_bTrigger;
                                pcParam.m_fGain = pcSpinnakerParam.m_fGain;
                                pcParam.m_nExposureUs = pcSpinnakerParam.m_nExposureUs;
                                pcParam.m_nTriggerDelayUs = pcSpinnakerParam.m_nTriggerDelayUs;
                                pcParam.m_pcROI = pcSpinnakerParam.m_pcROI;
                                pcParam.m_strPixFmt = pcSpinnakerParam.m_strPixFmt;
                                pcParam.m_strTriggerSource = pcSpinnakerParam.m_strTriggerSource;
                                pcParam.m_strWhiteBalanceAuto = pcSpinnakerParam.m_strWhiteBalanceAuto;
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = SpinnakerCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            // 获取相机参数
                            SysaLix.Do3ThinkCaller.CameraParams pcDo3ThinkParam = new SysaLix.Do3ThinkCaller.CameraParams();
                            // Do3Think uses its own CameraParams type, filled from getSetting the
                            // same way.
                            pcDo3ThinkParam.fromString(pcCamCaller.getSetting());
                            // 传递参数到接口对象
                            for (int i = 0; i < pcParam.m_afGamma.Length; i++)
                            {
                                if (i >= pcDo3ThinkParam.m_afGamma.Length)
                                {
                                    break;
                                }
                                pcParam.m_afGamma[i] = pcDo3ThinkParam.m_afGamma[i];
                            }
                            for (int i = 0; i < pcParam.m_afWhiteBalance.Length; ++i)
                            {
                                if (i >= pcDo3ThinkParam.m_afWhiteBalance.Length)
                                {
                                    break;
                                }
                                pcParam.m_afWhiteBalance[i] = pcDo3ThinkParam.m_afWhiteBalance[i];
                            }
                            pcParam.m_bFlipH = pcDo3ThinkParam.m_bFlipH;
                            pcParam.m_bFlipV = pcDo3ThinkParam.m_bFlipV;
                            pcParam.m_bTrigger = pcDo3ThinkParam.m_bTrigger;
                            pcParam.m_fGain = pcDo3ThinkParam.m_fGain;
                            pcParam.m_nExposureUs = pcDo3ThinkParam.m_nExposureUs;
                            pcParam.m_nTriggerDelayUs = pcDo3ThinkParam.m_nTriggerDelayUs;
                            pcParam.m_pcROI = pcDo3ThinkParam.m_pcROI;
                            pcParam.m_strPixFmt = pcDo3ThinkParam.m_strPixFmt;
                            pcParam.m_strTriggerSource = pcDo3ThinkParam.m_strTriggerSource;
                            pcParam.m_strWhiteBalanceAuto = pcDo3ThinkParam.m_strWhiteBalanceAuto;
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            // 获取相机参数
                            SysaLix.MindVisionCaller.CameraParams pcMindVisionParam = new SysaLix.MindVisionCaller.CameraParams();
                            // MindVision is parsed into its own CameraParams and copied with the
                            // shared field list.
                            pcMindVisionParam.fromString(pcCamCaller.getSetting());
                            // 传递参数到接口对象
                            for (int i = 0; i < pcParam.m_afGamma.Length; i++)
                            {
                                if (i >= pcMindVisionParam.m_afGamma.Length)
                                {
                                    break;
                                }
                                pcParam.m_afGamma[i] = pcMindVisionParam.m_afGamma[i];
                            }
                            for (int i = 0; i < pcParam.m_afWhiteBalance.Length; ++i)
                            {
                                if (i >= pcMindVisionParam.m_afWhiteBalance.Length)
                                {
                                    break;
                                }
                                pcParam.m_afWhiteBalance[i] = pcMindVisionParam.m_afWhiteBalance[i];
                            }
                            pcParam.m_bFlipH = pcMindVisionParam.m_bFlipH;
                            pcParam.m_bFlipV = pcMindVisionParam.m_bFlipV;
                            pcParam.m_bTrigger = pcMindVisionParam.m_bTrigger;
                            pcParam.m_fGain = pcMindVisionParam.m_fGain;
                            pcParam.m_nExposureUs = pcMindVisionParam.m_nExposureUs;
                            pcParam.m_nTriggerDelayUs = pcMindVisionParam.m_nTriggerDelayUs;
                            pcParam.m_pcROI = pcMindVisionParam.m_pcROI;
                            pcParam.m_strPixFmt = pcMindVisionParam.m_strPixFmt;
                            pcParam.m_strTriggerSource = pcMindVisionParam.m_strTriggerSource;
                            pcParam.m_strWhiteBalanceAuto = pcMindVisionParam.m_strWhiteBalanceAuto;
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                }
            }
            else
            {
                // A bad position fails with the localized message and pcParam is not modified.
                bSuccess = false;
                LastError = languageManager.GetValueOrDefault(
                    "frmCamMgrConfig.ErrNoIndexCamera", "指定序号不存在相机.");
            }
            return bSuccess;
        }
        // 设置相机参数
        public bool setParam(int nPos, CameraParams pcParam)
        {
            // Works in the opposite direction from getParam. A new brand CameraParams is filled
            // from pcParam, turned into a string by toString, and handed to the caller's
            // setSetting.
            bool bSuccess = true;
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 传递参数到接口对象
                                DahuaCameraCaller.CameraParams pcDahuaParam = new DahuaCameraCaller.CameraParams();
                                // The loop bound is the brand array's length, so the new brand
                                // object decides how many values are taken. With 2 brand slots and
                                // 3 caller values, values 0 and 1 are written and the third is not
                                // sent. Slots the loop does not reach keep their initial values.
                                for (int i = 0; i < pcDahuaParam.m_afGamma.Length; ++i)
                                {
                                    if (i >= pcParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcDahuaParam.m_afGamma[i] = pcParam.m_afGamma[i];
                                }
                                // White balance uses the same bound: the brand array's length caps
                                // the count, and a shorter pcParam array stops the copy early.
                                for (int i = 0; i < pcDahuaParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcDahuaParam.m_afWhiteBalance[i] = pcParam.m_afWhiteBalance[i];
                                }
                                // Nothing is read from getSetting first. Every field not assigned
                                // below reaches setSetting with the value a freshly constructed
                                // brand CameraParams starts with, not the camera's current value.
                                pcDahuaParam.m_bFlipH                   = pcParam.m_bFlipH;
                                pcDahuaParam.m_bFlipV                   = pcParam.m_bFlipV;
                                pcDahuaParam.m_bTrigger                 = pcParam.m_bTrigger;
                                pcDahuaParam.m_fGain                    = pcParam.m_fGain;
                                pcDahuaParam.m_nExposureUs              = pcParam.m_nExposureUs;
                                pcDahuaParam.m_nTriggerDelayUs          = pcParam.m_nTriggerDelayUs;
                                pcDahuaParam.m_pcROI                    = pcParam.m_pcROI;
                                pcDahuaParam.m_strPixFmt                = pcParam.m_strPixFmt;
                                pcDahuaParam.m_strTriggerSource         = pcParam.m_strTriggerSource;
                                pcDahuaParam.m_strWhiteBalanceAuto      = pcParam.m_strWhiteBalanceAuto;
                                // 设置相机参数
                                pcCamCaller.setSetting(pcDahuaParam.toString());
                            }
                            else
                            {
                                // A null caller fails the call with the Dahua caller's static
                                // LastError, and no setting is written.
                                bSuccess = false;
                                LastError = DahuaCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 传递参数到接口对象
                                BaslerCameraCaller.CameraParams pcBaslerParam = new BaslerCameraCaller.CameraParams();
                                for (int i = 0; i < pcBaslerParam.m_afGamma.Length; ++i)
                                {
                                    if (i >= pcParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcBaslerParam.m_afGamma[i] = pcParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcBaslerParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcBaslerParam.m_afWhiteBalance[i] = pcParam.m_afWhiteBalance[i];
                                }
                                pcBaslerParam.m_bFlipH = pcParam.m_bFlipH;
                                pcBaslerParam.m_bFlipV = pcParam.m_bFlipV;
                                pcBaslerParam.m_bTrigger = pcParam.m_bTrigger;
                                pcBaslerParam.m_fGain = pcParam.m_fGain;
                                pcBaslerParam.m_nExposureUs = pcParam.m_nExposureUs;
                                pcBaslerParam.m_nTriggerDelayUs = pcParam.m_nTriggerDelayUs;
                                pcBaslerParam.m_pcROI = pcParam.m_pcROI;
                                pcBaslerParam.m_strPixFmt = pcParam.m_strPixFmt;
                                pcBaslerParam.m_strTriggerSource = pcParam.m_strTriggerSource;
                                pcBaslerParam.m_strWhiteBalanceAuto = pcParam.m_strWhiteBalanceAuto;
                                // 设置相机参数
                                pcCamCaller.setSetting(pcBaslerParam.toString());
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = BaslerCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 传递参数到接口对象
                                HikVisionCameraCaller.CameraParams pcHikVisionParam = new HikVisionCameraCaller.CameraParams();
                                for (int i = 0; i < pcHikVisionParam.m_afGamma.Length; ++i)
                                {
                                    if (i >= pcParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcHikVisionParam.m_afGamma[i] = pcParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcHikVisionParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcHikVisionParam.m_afWhiteBalance[i] = pcParam.m_afWhiteBalance[i];
                                }
                                pcHikVisionParam.m_bFlipH = pcParam.m_bFlipH;
                                pcHikVisionParam.m_bFlipV = pcParam.m_bFlipV;
                                pcHikVisionParam.m_bTrigger = pcParam.m_bTrigger;
                                pcHikVisionParam.m_fGain = pcParam.m_fGain;
                                pcHikVisionParam.m_nExposureUs = pcParam.m_nExposureUs;
                                pcHikVisionParam.m_nTriggerDelayUs = pcParam.m_nTriggerDelayUs;
                                pcHikVisionParam.m_pcROI = pcParam.m_pcROI;
                                pcHikVisionParam.m_strPixFmt = pcParam.m_strPixFmt;
                                pcHikVisionParam.m_strTriggerSource = pcParam.m_strTriggerSource;
                                pcHikVisionParam.m_strWhiteBalanceAuto = pcParam.m_strWhiteBalanceAuto;
                                // These three fields are taken from pcParam only for HikVision.
                                // For the other brands, pcParam's values for them are ignored.
                                pcHikVisionParam.m_nBinningHer = pcParam.m_nBinningHer;
                                pcHikVisionParam.m_nBinningVer = pcParam.m_nBinningVer;
                                pcHikVisionParam.m_fBlackLevel = pcParam.m_fBlackLevel;
                                // 设置相机参数
                                pcCamCaller.setSetting(pcHikVisionParam.toString());
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = HikVisionCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 传递参数到接口对象
                                PointGrayCaller.CameraParams pcPointGrayParam = new PointGrayCaller.CameraParams();
                                for (int i = 0; i < pcPointGrayParam.m_afGamma.Length; ++i)
                                {
                                    if (i >= pcParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcPointGrayParam.m_afGamma[i] = pcParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcPointGrayParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcPointGrayParam.m_afWhiteBalance[i] = pcParam.m_afWhiteBalance[i];
                                }
                                pcPointGrayParam.m_bFlipH = pcParam.m_bFlipH;
                                pcPointGrayParam.m_bFlipV = pcParam.m_bFlipV;
                                pcPointGrayParam.m_bTrigger = pcParam.m_bTrigger;
                                pcPointGrayParam.m_fGain = pcParam.m_fGain;
                                pcPointGrayParam.m_nExposureUs = pcParam.m_nExposureUs;
                                pcPointGrayParam.m_nTriggerDelayUs = pcParam.m_nTriggerDelayUs;
                                pcPointGrayParam.m_pcROI = pcParam.m_pcROI;
                                pcPointGrayParam.m_strPixFmt = pcParam.m_strPixFmt;
                                pcPointGrayParam.m_strTriggerSource = pcParam.m_strTriggerSource;
                                pcPointGrayParam.m_strWhiteBalanceAuto = pcParam.m_strWhiteBalanceAuto;
                                // 设置相机参数
                                pcCamCaller.setSetting(pcPointGrayParam.toString());
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = PointGrayCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // 传递参数到接口对象
                                SpinnakerCaller.CameraParams pcSpinnakerParam = new SpinnakerCaller.CameraParams();
                                for (int i = 0; i < pcSpinnakerParam.m_afGamma.Length; ++i)
                                {
                                    if (i >= pcParam.m_afGamma.Length)
                                    {
                                        break;
                                    }
                                    pcSpinnakerParam.m_afGamma[i] = pcParam.m_afGamma[i];
                                }
                                for (int i = 0; i < pcSpinnakerParam.m_afWhiteBalance.Length; ++i)
                                {
                                    if (i >= pcParam.m_afWhiteBalance.Length)
                                    {
                                        break;
                                    }
                                    pcSpinnakerParam.m_afWhiteBalance[i] = pcParam.m_afWhiteBalance[i];
                                }
                                pcSpinnakerParam.m_bFlipH = pcParam.m_bFlipH;
                                pcSpinnakerParam.m_bFlipV = pcParam.m_bFlipV;
                                pcSpinnakerParam.m_bTrigger = pcParam.m_bTrigger;
                                pcSpinnakerParam.m_fGain = pcParam.m_fGain;
                                pcSpinnakerParam.m_nExposureUs = pcParam.m_nExposureUs;
                                pcSpinnakerParam.m_nTriggerDelayUs = pcParam.m_nTriggerDelayUs;
                                pcSpinnakerParam.m_pcROI = pcParam.m_pcROI;
                                pcSpinnakerParam.m_strPixFmt = pcParam.m_strPixFmt;
                                pcSpinnakerParam.m_strTriggerSource = pcParam.m_strTriggerSource;
                                pcSpinnakerParam.m_strWhiteBalanceAuto = pcParam.m_strWhiteBalanceAuto;
                                // 设置相机参数
                                pcCamCaller.setSetting(pcSpinnakerParam.toString());
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = SpinnakerCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            // 传递参数到接口对象
                            SysaLix.Do3ThinkCaller.CameraParams pcDo3ThinkParam = new SysaLix.Do3ThinkCaller.CameraParams();
                            for (int i = 0; i < pcDo3ThinkParam.m_afGamma.Length; ++i)
                            {
                                if (i >= pcParam.m_afGamma.Length)
                                {
                                    break;
                                }
                                pcDo3ThinkParam.m_afGamma[i] = pcParam.m_afGamma[i];
                            }
                            for (int i = 0; i < pcDo3ThinkParam.m_afWhiteBalance.Length; ++i)
                            {
                                if (i >= pcParam.m_afWhiteBalance.Length)
                                {
                                    break;
                                }
                                pcDo3ThinkParam.m_afWhiteBalance[i] = pcParam.m_afWhiteBalance[i];
                            }
                            pcDo3ThinkParam.m_bFlipH = pcParam.m_bFlipH;
                            pcDo3ThinkParam.m_bFlipV = pcParam.m_bFlipV;
                            pcDo3ThinkParam.m_bTrigger = pcParam.m_bTrigger;
                            pcDo3ThinkParam.m_fGain = pcParam.m_fGain;
                            pcDo3ThinkParam.m_nExposureUs = pcParam.m_nExposureUs;
                            pcDo3ThinkParam.m_nTriggerDelayUs = pcParam.m_nTriggerDelayUs;
                            pcDo3ThinkParam.m_pcROI = pcParam.m_pcROI;
                            pcDo3ThinkParam.m_strPixFmt = pcParam.m_strPixFmt;
                            pcDo3ThinkParam.m_strTriggerSource = pcParam.m_strTriggerSource;
                            pcDo3ThinkParam.m_strWhiteBalanceAuto = pcParam.m_strWhiteBalanceAuto;
                            // 设置相机参数
                            pcCamCaller.setSetting(pcDo3ThinkParam.toString());
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            // 传递参数到接口对象
                            SysaLix.MindVisionCaller.CameraParams pcMindVisionParam = new SysaLix.MindVisionCaller.CameraParams();
                            for (int i = 0; i < pcMindVisionParam.m_afGamma.Length; ++i)
                            {
                                if (i >= pcParam.m_afGamma.Length)
                                {
                                    break;
                                }
                                pcMindVisionParam.m_afGamma[i] = pcParam.m_afGamma[i];
                            }
                            for (int i = 0; i < pcMindVisionParam.m_afWhiteBalance.Length; ++i)
                            {
                                if (i >= pcParam.m_afWhiteBalance.Length)
                                {
                                    break;
                                }
                                pcMindVisionParam.m_afWhiteBalance[i] = pcParam.m_afWhiteBalance[i];
                            }
                            pcMindVisionParam.m_bFlipH = pcParam.m_bFlipH;
                            pcMindVisionParam.m_bFlipV = pcParam.m_bFlipV;
                            pcMindVisionParam.m_bTrigger = pcParam.m_bTrigger;
                            pcMindVisionParam.m_fGain = pcParam.m_fGain;
                            pcMindVisionParam.m_nExposureUs = pcParam.m_nExposureUs;
                            pcMindVisionParam.m_nTriggerDelayUs = pcParam.m_nTriggerDelayUs;
                            pcMindVisionParam.m_pcROI = pcParam.m_pcROI;
                            pcMindVisionParam.m_strPixFmt = pcParam.m_strPixFmt;
                            pcMindVisionParam.m_strTriggerSource = pcParam.m_strTriggerSource;
                            pcMindVisionParam.m_strWhiteBalanceAuto = pcParam.m_strWhiteBalanceAuto;
                            // 设置相机参数
                            pcCamCaller.setSetting(pcMindVisionParam.toString());
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                }
            }
            else
            {
                // A bad position fails with the localized message, and no caller is contacted.
                bSuccess = false;
                LastError = languageManager.GetValueOrDefault(
                    "frmCamMgrConfig.ErrNoIndexCamera", "指定序号不存在相机.");
            }
            return bSuccess;
        }
        // 保存相机参数
        public bool saveParam(int nPos)
        {
            // Asks the brand caller to persist its current setting. Bad positions and null callers
            // return false with LastError set.
            bool bSuccess = true;
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // saveSetting is called with no arguments, so this class does not
                                // pass any path or content. The caller class uses whatever setting
                                // it currently holds.
                                pcCamCaller.saveSetting();
                                if (!bSuccess)
                                {
                                    LastError = DahuaCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                // A null caller is the only per-brand condition that turns the
                                // result false here.
                                bSuccess = false;
                                LastError = DahuaCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Basler save follows the Dahua pattern.
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.saveSetting();
                                if (!bSuccess)
                                {
                                    LastError = BaslerCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = BaslerCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // HikVision save is forwarded the same way.
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.saveSetting();
                                if (!bSuccess)
                                {
                                    LastError = HikVisionCameraCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = HikVisionCameraCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // PtGrey positions save through PointGrayCaller.
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.saveSetting();
                                if (!bSuccess)
                                {
                                    LastError = PointGrayCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = PointGrayCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Spinnaker save follows the shared pattern.
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pcCamCaller.saveSetting();
                                if (!bSuccess)
                                {
                                    LastError = SpinnakerCaller.CameraCaller.LastError;
                                }
                            }
                            else
                            {
                                bSuccess = false;
                                LastError = SpinnakerCaller.CameraCaller.LastError;
                            }
                        }
                        break;
                    // Do3Think save is dispatched through its own caller class.
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pcCamCaller.saveSetting();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                    // MindVision save is the last case handled.
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pcCamCaller.saveSetting();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                            }
                        }
                        else
                        {
                            bSuccess = false;
                            LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                        }
                    }
                    break;
                }
            }
            else
            {
                // A bad position fails with the same localized message used by the other lifecycle
                // methods.
                bSuccess = false;
                LastError = languageManager.GetValueOrDefault(
                    "frmCamMgrConfig.ErrNoIndexCamera", "指定序号不存在相机.");
            }
            return bSuccess;
        }
        // 获取图像
        public bool fetchImage(int nPos, ref Bitmap pcBmp, ref uint nFrameIdx, uint nTimeOutMS)
        {
            CameraInfo pcCam = null;
            if (nPos >= 0 && nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            // Starts false, unlike initCamera, so a bad position or a null caller returns false
            // without touching LastError. A stale LastError may therefore be left over from an
            // earlier call.
            bool bSuccess = false;
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // pcBmp and nFrameIdx are passed straight through by ref, so the
                                // caller library writes them. nTimeOutMS is forwarded unchanged,
                                // and the result comes from fetchImage alone.
                                bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                                if (!bSuccess)
                                {
                                    // LastError is copied only when the caller itself reports
                                    // failure, not when the lookup fails.
                                    LastError = DahuaCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // Basler fetches use the same ref pass-through as Dahua.
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                                if (!bSuccess)
                                {
                                    LastError = BaslerCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // HikVision fetches pass the bitmap, frame index and timeout unchanged.
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                                if (!bSuccess)
                                {
                                    LastError = HikVisionCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // PtGrey positions fetch through PointGrayCaller.
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                                if (!bSuccess)
                                {
                                    LastError = PointGrayCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // Spinnaker fetch follows the shared pattern.
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                                if (!bSuccess)
                                {
                                    LastError = SpinnakerCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // LocalFiles positions deliver images through the same fetchImage signature as
                    // cameras.
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                                if (!bSuccess)
                                {
                                    LastError = LocalFileCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // VirtualCam images come back through the same ref parameters.
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                                if (!bSuccess)
                                {
                                    LastError = VirtualCamCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // Do3Think fetch is dispatched through its own caller class.
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            if (!bSuccess)
                            {
                                LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                            }
                        }
                    }
                    break;
                    // MindVision fetch is the last case.
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            if (!bSuccess)
                            {
                                LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                            }
                        }
                    }
                    break;
                }
            }
            return bSuccess;
        }
        // 触发相机采图
        public bool triggerCamera(int nPos)
        {
            CameraInfo pcCam = null;
            if (nPos >= 0 && nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            // Like fetchImage, this starts false and leaves LastError alone on a bad position or a
            // null caller. Only a false from trigger copies the brand's error text.
            bool bSuccess = false;
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // trigger takes no arguments. Its boolean result becomes the
                                // return value.
                                bSuccess = pcCamCaller.trigger();
                                if (!bSuccess)
                                {
                                    LastError = DahuaCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // Basler trigger follows the Dahua pattern.
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.trigger();
                                if (!bSuccess)
                                {
                                    LastError = BaslerCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // HikVision trigger is forwarded the same way.
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.trigger();
                                if (!bSuccess)
                                {
                                    LastError = HikVisionCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // PtGrey positions trigger through PointGrayCaller.
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.trigger();
                                if (!bSuccess)
                                {
                                    LastError = PointGrayCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // Spinnaker trigger follows the shared pattern.
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.trigger();
                                if (!bSuccess)
                                {
                                    LastError = SpinnakerCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // LocalFiles positions accept a trigger like cameras do.
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.trigger();
                                if (!bSuccess)
                                {
                                    LastError = LocalFileCameraCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // VirtualCam trigger uses the same call.
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bSuccess = pcCamCaller.trigger();
                                if (!bSuccess)
                                {
                                    LastError = VirtualCamCaller.CameraCaller.LastError;
                                }
                            }
                        }
                        break;
                    // Do3Think trigger is dispatched through its own caller.
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.trigger();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.Do3ThinkCaller.CameraCaller.LastError;
                            }
                        }
                    }
                    break;
                    // MindVision trigger is the last case.
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bSuccess = pcCamCaller.trigger();
                            if (!bSuccess)
                            {
                                LastError = SysaLix.MindVisionCaller.CameraCaller.LastError;
                            }
                        }
                    }
                    break;
                }
            }
            return bSuccess;
        }
        // 相机是否开启
        public bool IsStarted(int nPos)
        {
            CameraInfo pcCam = null;
            if (nPos >= 0 && nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            // Reports false for a bad position or a null caller. Those cases cannot be told apart
            // from a camera that exists but is not started.
            bool bStarted = false;
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // Reads the caller's Started property. Nothing is called on the
                                // device and LastError is never set.
                                bStarted = pcCamCaller.Started;
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bStarted = pcCamCaller.Started;
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bStarted = pcCamCaller.Started;
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bStarted = pcCamCaller.Started;
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bStarted = pcCamCaller.Started;
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bStarted = pcCamCaller.Started;
                            }
                        }
                        break;
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bStarted = pcCamCaller.Started;
                            }
                        }
                        break;
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bStarted = pcCamCaller.Started;
                        }
                    }
                    break;
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bStarted = pcCamCaller.Started;
                        }
                    }
                    break;
                }
            }
            return bStarted;
        }
        // 相机是否初始化
        public bool IsInited(int nPos)
        {
            CameraInfo pcCam = null;
            if (nPos >= 0 && nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            // Like IsStarted, this returns false both for cameras not initialized and for
            // positions that do not resolve to a caller.
            bool bInited = false;
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // Reads the caller's Inited property without side effects.
                                bInited = pcCamCaller.Inited;
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bInited = pcCamCaller.Inited;
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bInited = pcCamCaller.Inited;
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bInited = pcCamCaller.Inited;
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bInited = pcCamCaller.Inited;
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bInited = pcCamCaller.Inited;
                            }
                        }
                        break;
                    case CameraBrand.VirtualCam:
                        {
                            VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                bInited = pcCamCaller.Inited;
                            }
                        }
                        break;
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bInited = pcCamCaller.Inited;
                        }
                    }
                    break;
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            bInited = pcCamCaller.Inited;
                        }
                    }
                    break;
                }
            }
            return bInited;
        }
        // 获取相机支持的图像模式
        public string[] getFormatSupported(int nPos)
        {
            // Starts with an empty array, so a position that yields no caller answer returns zero
            // formats rather than null.
            string[] pasFormats = new string[] {  };
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // The caller's array is returned to the caller of this method as
                                // the caller library gave it.
                                pasFormats = pcCamCaller.getFormatSupported();
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasFormats = pcCamCaller.getFormatSupported();
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasFormats = pcCamCaller.getFormatSupported();
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasFormats = pcCamCaller.getFormatSupported();
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasFormats = pcCamCaller.getFormatSupported();
                            }
                        }
                        break;
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pasFormats = pcCamCaller.getFormatSupported();
                        }
                    }
                    break;
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pasFormats = pcCamCaller.getFormatSupported();
                        }
                    }
                    break;
                }
            }
            return pasFormats;
        }
        // 获取相机支持的触发来源
        public string[] getTriggerSourceSupported(int nPos)
        {
            // Same fallback as getFormatSupported: an empty array unless a caller supplies its own
            // list.
            string[] pasTriggerSource = new string[] { };
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // The trigger sources come straight from the brand caller, with no
                                // filtering or merging across brands.
                                pasTriggerSource = pcCamCaller.getTriggerSourceSupported();
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasTriggerSource = pcCamCaller.getTriggerSourceSupported();
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasTriggerSource = pcCamCaller.getTriggerSourceSupported();
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasTriggerSource = pcCamCaller.getTriggerSourceSupported();
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasTriggerSource = pcCamCaller.getTriggerSourceSupported();
                            }
                        }
                        break;
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pasTriggerSource = pcCamCaller.getTriggerSourceSupported();
                        }
                    }
                    break;
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pasTriggerSource = pcCamCaller.getTriggerSourceSupported();
                        }
                    }
                    break;
                }
            }
            return pasTriggerSource;
        }
        // 获取相机支持的白平衡模式
        public string[] getWhiteBalanceModeSupported(int nPos)
        {
            // Same empty-array fallback for white balance modes.
            string[] pasWhiteBalance = new string[] { };
            CameraInfo pcCam = null;
            if (nPos >= 0 &&
                nPos < m_lstCameras.Count)
            {
                pcCam = m_lstCameras[nPos];
            }
            if (pcCam != null)
            {
                switch (pcCam.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                // The modes listed are whatever the brand caller reports for this
                                // ID.
                                pasWhiteBalance = pcCamCaller.getWhiteBalanceModeSupported();
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasWhiteBalance = pcCamCaller.getWhiteBalanceModeSupported();
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasWhiteBalance = pcCamCaller.getWhiteBalanceModeSupported();
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasWhiteBalance = pcCamCaller.getWhiteBalanceModeSupported();
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcCam.ID);
                            if (pcCamCaller != null)
                            {
                                pasWhiteBalance = pcCamCaller.getWhiteBalanceModeSupported();
                            }
                        }
                        break;
                    case CameraBrand.Do3Think:
                    {
                        SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pasWhiteBalance = pcCamCaller.getWhiteBalanceModeSupported();
                        }
                    }
                    break;
                    case CameraBrand.MindVision:
                    {
                        SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcCam.ID);
                        if (pcCamCaller != null)
                        {
                            pasWhiteBalance = pcCamCaller.getWhiteBalanceModeSupported();
                        }
                    }
                    break;
                }
            }
            return pasWhiteBalance;
        }
        // 根据相机ID配置相机
        internal void configCamera(string strID)
        {
            // strID is a local copy, so stripping the first bracket pair changes only this
            // method's value. "[X]cam1" becomes "cam1", and an ID with no brackets is compared as
            // given.
            getAndRemoveBody(ref strID, "[", "]");
            // Searches by ID rather than by position. The first entry whose ID equals the stripped
            // text decides, and every branch returns, so later entries with the same ID are never
            // reached.
            foreach (CameraInfo pcInfo in m_lstCameras)
            {
                // The brand text was discarded before this compare, so the match uses the ID
                // alone. The brand comes from the matched entry, and the comparison is
                // culture-sensitive like the one in refresh.
                if (pcInfo.ID.CompareTo(strID) == 0)
                {
                    switch (pcInfo.brand)
                    {
                        case CameraBrand.DaHua:
                            {
                                DahuaCameraCaller.CameraCaller pcCamCaller = DahuaCameraCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                                if (pcCamCaller != null)
                                {
                                    // Opens the caller's configuration window and returns. A null
                                    // caller falls to the return after the block, so nothing is
                                    // shown.
                                    pcCamCaller.showConfigWindow();
                                    return;
                                }
                            }
                            return;
                        case CameraBrand.Basler:
                            {
                                BaslerCameraCaller.CameraCaller pcCamCaller = BaslerCameraCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                                if (pcCamCaller != null)
                                {
                                    // Basler configuration follows the Dahua pattern.
                                    pcCamCaller.showConfigWindow();
                                    return;
                                }
                            }
                            return;
                        case CameraBrand.HikVision:
                            {
                                HikVisionCameraCaller.CameraCaller pcCamCaller = HikVisionCameraCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                                if (pcCamCaller != null)
                                {
                                    // HikVision configuration opens its caller's window the same
                                    // way.
                                    pcCamCaller.showConfigWindow();
                                    return;
                                }
                            }
                            return;
                        case CameraBrand.PtGrey:
                            {
                                PointGrayCaller.CameraCaller pcCamCaller = PointGrayCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                                if (pcCamCaller != null)
                                {
                                    // PtGrey entries open PointGrayCaller's configuration window.
                                    pcCamCaller.showConfigWindow();
                                    return;
                                }
                            }
                            return;
                        case CameraBrand.Spinnaker:
                            {
                                SpinnakerCaller.CameraCaller pcCamCaller = SpinnakerCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                                if (pcCamCaller != null)
                                {
                                    // Spinnaker configuration follows the shared pattern.
                                    pcCamCaller.showConfigWindow();
                                    return;
                                }
                            }
                            return;
                        case CameraBrand.LocalFiles:
                            {
                                LocalFileCameraCaller.CameraCaller pcCamCaller = LocalFileCameraCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                                if (pcCamCaller != null)
                                {
                                    // LocalFiles entries open their own caller's configuration
                                    // window.
                                    pcCamCaller.showConfigWindow();
                                    return;
                                }
                            }
                            return;
                        case CameraBrand.VirtualCam:
                            {
                                VirtualCamCaller.CameraCaller pcCamCaller = VirtualCamCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                                if (pcCamCaller != null)
                                {
                                    // VirtualCam configuration uses the same call.
                                    pcCamCaller.showConfigWindow();
                                    return;
                                }
                            }
                            return;
                        case CameraBrand.Do3Think:
                        {
                            SysaLix.Do3ThinkCaller.CameraCaller pcCamCaller = SysaLix.Do3ThinkCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                            if (pcCamCaller != null)
                            {
                                // Do3Think configuration is dispatched through its own caller.
                                pcCamCaller.showConfigWindow();
                                return;
                            }
                        }
                        return;
                        case CameraBrand.MindVision:
                        {
                            SysaLix.MindVisionCaller.CameraCaller pcCamCaller = SysaLix.MindVisionCaller.CameraCaller.getInstanceByID(pcInfo.ID);
                            if (pcCamCaller != null)
                            {
                                // MindVision configuration is the last brand case.
                                pcCamCaller.showConfigWindow();
                                return;
                            }
                        }
                        return;
                        // Reached only by brands without a case above. refresh never assigns such
                        // a brand, and this branch returns like all the others.
                        default:
                            return;
                    }
                }
            }
        }
    }
}
