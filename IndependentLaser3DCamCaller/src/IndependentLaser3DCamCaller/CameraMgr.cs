/*
 * Keeps one camera manager per station key and maps camera positions on that station to camera
 * driver instances of several brands. When getCam first sees a key, it builds a manager and calls
 * refresh. refresh parses that station's configuration text into an ordered list of brand and ID
 * entries. Every later call takes a position in that list, looks the entry up under one shared
 * static lock, fetches the brand's driver instance by ID again, and forwards the call to it.
 * Positions come from the order of the configuration text, so the configuration fixes which nPos
 * addresses which camera.
 */
using System.Drawing;
using System.Collections.Generic;
using BaslerCameraCaller;//相机库
using DahuaCameraCaller;//相机库
using LocalFileCameraCaller;//相机库
using HikVisionCameraCaller;//相机库
using PointGrayCaller;//相机库
using SpinnakerCaller;//相机库

namespace IndependentLaser3DCamCaller
{
    /// <summary>
    /// Instances are created only through getCam, because the constructor is private. All instances
    /// share one static lock, so list lookups on different stations also wait for each other.
    /// </summary>
    class CameraMgr
    {
        /// <summary>
        /// Tags which driver library handles a list entry. refresh only stores entries with brands
        /// 1 to 6. Unknown is the default value and matches no switch case, so every call on such
        /// an entry falls through and returns false or does nothing.
        /// </summary>
        public enum CameraBrand
        {
            Unknown = 0,
            DaHua = 1,
            HikVision = 2,
            Basler = 3,
            PtGrey = 4,
            Spinnaker = 5,
            LocalFiles = 6,
        };

        /// <summary>
        /// One parsed configuration entry: the brand taken from the square brackets, and the
        /// remaining text used as the driver ID. Its index in the manager's list is the nPos that
        /// callers pass in.
        /// </summary>
        public class CameraInfo
        {
            public CameraBrand brand = CameraBrand.Unknown;
            public string ID = "";
        };

        /// <summary>
        /// Returns the cached manager for strID, creating and filling it on first use. The check,
        /// create, refresh and add steps all run under the lock, so two threads asking for a new
        /// key get the same instance. Managers are never removed from the map, so a station's
        /// camera list changes only when refresh is called again.
        /// </summary>
        public static CameraMgr getCam(string strID)
        {
            CameraMgr cam = null;
            lock (s_pcLocker)
            {
                //判断有没有相机
                if (!s_mapCams.ContainsKey(strID))
                {
                    // The lock is already held here, and refresh takes the same lock again. C#
                    // lock is re-entrant on the same thread, so this does not deadlock.
                    CameraMgr newCamera = new CameraMgr(strID);//new Camera
                    // The manager is filled before it is added to the map. No caller can ever get
                    // a manager from the map whose list has not been built.
                    newCamera.refresh();//update Cams Source
                    s_mapCams.Add(strID, newCamera);//添加
                }
                cam = s_mapCams[strID];
            }
            return cam;
        }
        /// <summary>
        /// Station key passed to Definer.StaticDefine.getCameras each time refresh runs. It is set
        /// once, in the constructor.
        /// </summary>
        private string m_strID = "";
        /// <summary>
        /// Ordered camera entries for this manager only. The list is cleared
        /// and refilled only inside the lock. The public methods read it only inside the lock, by
        /// index or by ID.
        /// </summary>
        private List<CameraInfo> m_lstCameras = new List<CameraInfo>();

        /// <summary>
        /// Only stores the key. The list stays empty until refresh runs, which getCam does straight
        /// after construction.
        /// </summary>
        private CameraMgr(string strID)
        {
            m_strID = strID;
        }

        /// <summary>
        /// Cuts the first head-tag to tail-tag span out of str and returns the text between the
        /// tags. Both tags are searched from the start of the string. If the head is missing, the
        /// tail is missing, or the first tail comes before the first head, it returns "" and leaves
        /// str unchanged. Callers rely on that empty result as their stop signal.
        /// </summary>
        private string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strBody = "";
            int iHead = str.IndexOf(strHeadTag);//查找起始标记
            int iTail = str.IndexOf(strTailTag);//查找结束标记

            // IndexOf returns -1 or an index inside the string, so iTail < str.Length always holds
            // when the tail is found. iHead < iTail together with iHead >= 0 also rules out a
            // missing tail.
            if (iHead < iTail && iHead >= 0 && iTail < str.Length)//两个标记都找到
            {
                // Example: str = "<Cam>[B]c1</Cam>rest". Here iHead = 0 and iTail = 10. The body
                // is Substring(5, 10 - 0 - 5) = "[B]c1".
                strBody = str.Substring(iHead + strHeadTag.Length, iTail - iHead - strHeadTag.Length);//保留标记之内的
                // Removes from the head through the end of the tail tag: Remove(0, 10 + 6) leaves
                // "rest". The next call therefore finds the next block, and the loop in refresh
                // shrinks str on every round.
                str = str.Remove(iHead, iTail - iHead + strTailTag.Length);//Del
            }
                //把需要的从总体中一点点删除
                return strBody;
            }

        /// <summary>
        /// Rebuilds this manager's camera list from the station's configuration text. The text is a
        /// series of &lt;Cam&gt;...&lt;/Cam&gt; blocks, each holding a bracketed brand and then an
        /// ID. An entry is kept only when its brand matches one of the six driver libraries and
        /// that library returns an instance for the ID. The whole rebuild runs under the shared
        /// lock, including the driver lookups.
        /// </summary>
        public void refresh()
        {
            lock (s_pcLocker)
            {
                // The list is cleared before parsing. Positions used before a refresh may point to
                // a different camera, or to none, afterwards.
                m_lstCameras.Clear();

                string strCameras = Definer.StaticDefine.getCameras(m_strID);//加载此Computer包含的相机
                string strCam;

                // Each round removes one block from strCameras. The loop ends once no further
                // head and tail pair can be found.
                while (true)
                {
                    strCam = getAndRemoveBody(ref strCameras, "<Cam>", "</Cam>");//一部部从总剧情截取来读取
                    // An empty result also comes from an empty <Cam></Cam> block. That stops
                    // parsing, so blocks after it are not read.
                    if (strCam.Length == 0)
                    {
                        break;
                    }

                    // The brand is cut out of the block, and what remains becomes the ID. Example:
                    // "[B]c1" gives brand "B" and strCam "c1". If the brackets sit in the
                    // middle, the text on both sides is joined to form the ID.
                    var brand = getAndRemoveBody(ref strCam, "[", "]");//根据[]区分品牌

                    // The brand must equal a library's Brand value exactly under CompareTo. A
                    // block whose brand matches none of them adds no entry and does not stop the
                    // loop.
                    if (brand.CompareTo(BaslerCameraCaller.CameraCaller.Brand) == 0)
                    {
                        var camID = strCam;
                        //提前获取相机配置
                        var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(camID);
                        // An ID for which the library returns no instance is skipped. Later blocks
                        // then move up one position, so nPos values depend on which cameras
                        // resolved. The same ID listed twice yields two positions that share one
                        // instance.
                        if (cam != null)
                        {
                            var ci = new CameraInfo();
                            ci.brand = CameraBrand.Basler;//记录品牌
                            ci.ID = camID;//获取ID
                            m_lstCameras.Add(ci);//List记录下来
                        }
                    }
                    else if (brand.CompareTo(DahuaCameraCaller.CameraCaller.Brand) == 0)
                    {
                        var camID = strCam;
                        var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(camID);
                        if (cam != null)
                        {
                            var ci = new CameraInfo();
                            ci.brand = CameraBrand.DaHua;
                            ci.ID = camID;

                            m_lstCameras.Add(ci);
                        }
                    }
                    else if (brand.CompareTo(LocalFileCameraCaller.CameraCaller.Brand) == 0)
                    {
                        var camID = strCam;
                        var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(camID);
                        if (cam != null)
                        {
                            var ci = new CameraInfo();
                            ci.brand = CameraBrand.LocalFiles;
                            ci.ID = camID;
                            m_lstCameras.Add(ci);
                        }
                    }
                    else if (brand.CompareTo(HikVisionCameraCaller.CameraCaller.Brand) == 0)
                    {
                        var camID = strCam;
                        var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(camID);
                        if (cam != null)
                        {
                            var ci = new CameraInfo();
                            ci.brand = CameraBrand.HikVision;
                            ci.ID = camID;
                            m_lstCameras.Add(ci);
                        }
                    }
                    else if (brand.CompareTo(PointGrayCaller.CameraCaller.Brand) == 0)
                    {
                        var camID = strCam;
                        var cam = PointGrayCaller.CameraCaller.getInstanceByID(camID);
                        if (cam != null)
                        {
                            var ci = new CameraInfo();
                            ci.brand = CameraBrand.PtGrey;
                            ci.ID = camID;

                            m_lstCameras.Add(ci);
                        }
                    }
                    else if (brand.CompareTo(SpinnakerCaller.CameraCaller.Brand) == 0)
                    {
                        var camID = strCam;
                        var cam = SpinnakerCaller.CameraCaller.getInstanceByID(camID);
                        if (cam != null)
                        {
                            var ci = new CameraInfo();
                            ci.brand = CameraBrand.Spinnaker;
                            ci.ID = camID;
                            m_lstCameras.Add(ci);
                        }
                    }

                }
            }
        }

        //获取相机nPos位置
        public bool initCamera(int nPos)
        {
            // Connects the camera at nPos through its brand library and reports whether init
            // succeeded. It returns false for a position outside 0..Count-1, an Unknown brand, or
            // an ID the library no longer resolves.
            CameraInfo ci = null;
            // Only the list lookup is done under the lock. The driver call below runs outside it,
            // so a slow init does not block other managers.
            lock (s_pcLocker)
            {
                //n更据相机位置取得相机
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }
            }

            //n记录相机状态
            bool bOK = false;
            //打开通过相机的ID好尝试连接相机
            if (ci != null)
            {
                // The instance is fetched by ID again on every call rather than kept in
                // CameraInfo. A refresh between calls therefore cannot leave a stale driver object
                // here.
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.init();
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.init();
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.init();
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.init();
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.init();
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.init();
                            }
                        }
                        break;
                }

            }


            // False here covers both a failed init and a position or instance that could not be
            // found. Callers cannot tell these apart.
            return bOK;
        }

        //同上
        public void uninitCamera(int nPos)
        {
            // Same lookup as initCamera, but gives no result. An invalid position or an unresolved
            // ID makes it do nothing.
            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }
            }
            if (ci != null)
            {
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            // The null-conditional call skips uninit when the library returns no
                            // instance for the ID.
                            cam?.uninit();
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            cam?.uninit();
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            cam?.uninit();
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            cam?.uninit();
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            cam?.uninit();
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            cam?.uninit();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Starts acquisition on the camera at nPos and returns the driver's result. It returns
        /// false when the position, brand or instance cannot be resolved.
        /// </summary>
        public bool startCamera(int nPos)
        {
            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }
            }

            bool bOK = false;
            if (ci != null)
            {
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);//根据ID找到相机
                            if (cam != null)
                            {//start采集
                                // Every brand receives the same arguments, null and 1000. Changing
                                // them here affects only the Dahua driver.
                                bOK = cam.start(null, 1000);
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {//同上，不同的相机
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.start(null, 1000);
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.start(null, 1000);
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.start(null, 1000);
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.start(null, 1000);
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.start(null, 1000);
                            }
                        }
                        break;
                }

            }


            return bOK;
        }

        /// <summary>
        /// Stops acquisition on the camera at nPos. It returns the driver's stop result, or false
        /// when the camera cannot be resolved.
        /// </summary>
        public bool stopCamera(int nPos)
        {

            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }

            }


            bool bOK = false;
            if (ci != null)
            {
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.stop();
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.stop();
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.stop();
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.stop();
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.stop();
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.stop();
                            }
                        }
                        break;
                }

            }


            return bOK;
        }

        /// <summary>
        /// Forwards the caller's ref bitmap and frame index to the brand driver, so any values the
        /// driver writes reach the caller directly. If the position is invalid or no instance
        /// resolves, both refs keep the values the caller passed and the result is false.
        /// nTimeOutMS is passed through unchanged.
        /// </summary>
        public bool fetchImage(int nPos, ref Bitmap pcBmp, ref uint nFrameIdx, uint nTimeOutMS)
        {
            //获取第几个位置的相机
            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }
            }
            bool bOK = false;
            if (ci != null)
            {
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            // Every brand below uses the same three-argument fetchImage call. The
                            // drivers differ only in the library that resolves the ID.
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            //当相机不为空
                            if (cam != null)
                            {
                                //开始提取相机数据的方法
                                bOK = cam.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.fetchImage(ref pcBmp, ref nFrameIdx, nTimeOutMS);
                            }
                        }
                        break;
                }

            }

            //返回是否这个相机是否成功获取图像
            return bOK;
        }

        /// <summary>
        /// Sends a trigger to the camera at nPos. It returns the driver's result, or false when the
        /// camera cannot be resolved.
        /// </summary>
        public bool triggerCamera(int nPos)
        {

            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }
            }
            bool bOK = false;
            if (ci != null)
            {
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.trigger();
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.trigger();
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.trigger();
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.trigger();
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.trigger();
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.trigger();
                            }
                        }
                        break;
                }

            }


            return bOK;
        }

        /// <summary>
        /// Reads the driver's Started flag. A position or ID that cannot be resolved also gives
        /// false, so false does not prove that a real camera is stopped.
        /// </summary>
        public bool IsStarted(int nPos)
        {
            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }
            }

            bool bOK = false;
            if (ci != null)
            {
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Started;
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Started;
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Started;
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Started;
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Started;
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Started;
                            }
                        }
                        break;
                }

            }


            return bOK;
        }

        /// <summary>
        /// Reads the driver's Inited flag, with the same false result for an unresolved camera as
        /// IsStarted.
        /// </summary>
        public bool IsInited(int nPos)
        {
            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                if (nPos >= 0 && nPos < m_lstCameras.Count)
                {
                    ci = m_lstCameras[nPos];
                }
            }

            bool bOK = false;
            if (ci != null)
            {
                switch (ci.brand)
                {
                    case CameraBrand.DaHua:
                        {
                            var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Inited;
                            }
                        }
                        break;
                    case CameraBrand.Basler:
                        {
                            var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Inited;
                            }
                        }
                        break;
                    case CameraBrand.HikVision:
                        {
                            var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Inited;
                            }
                        }
                        break;
                    case CameraBrand.PtGrey:
                        {
                            var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Inited;
                            }
                        }
                        break;
                    case CameraBrand.Spinnaker:
                        {
                            var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Inited;
                            }
                        }
                        break;
                    case CameraBrand.LocalFiles:
                        {
                            var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                            if (cam != null)
                            {
                                bOK = cam.Inited;
                            }
                        }
                        break;
                }

            }


            return bOK;
        }

        /// <summary>
        /// Opens the driver's settings dialog for a camera chosen by ID instead of by position.
        /// First the text of the first bracketed part of strID is cut out: "[B]c1" becomes "c1".
        /// Then the list is searched for an entry whose ID equals the rest. Changes to strID stay
        /// inside this method, because the parameter is a local copy. An ID with no matching entry
        /// does nothing.
        /// </summary>
        public void showConfigWindow(string strID)
        {

            // The returned brand is ignored. The brand used below comes from the matched list
            // entry, not from the text in the brackets.
            getAndRemoveBody(ref strID, "[", "]");

            CameraInfo ci = null;
            lock (s_pcLocker)
            {
                // The first entry with an equal ID wins. With a duplicated ID, the dialog opens
                // for the earliest position.
                foreach (var c in m_lstCameras)
                {
                    if (c.ID.CompareTo(strID) == 0)
                    {
                        ci = c;
                        break;
                    }
                }


                // Unlike the position-based methods, this driver call runs while the shared lock
                // is held. Other managers' methods that take the lock wait until showConfigWindow
                // returns.
                if (ci != null)
                {
                    switch (ci.brand)
                    {
                        case CameraBrand.DaHua:
                            {
                                var cam = DahuaCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                                cam?.showConfigWindow();
                            }
                            break;
                        case CameraBrand.Basler:
                            {
                                var cam = BaslerCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                                cam?.showConfigWindow();
                            }
                            break;
                        case CameraBrand.HikVision:
                            {
                                var cam = HikVisionCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                                cam?.showConfigWindow();
                            }
                            break;
                        case CameraBrand.PtGrey:
                            {
                                var cam = PointGrayCaller.CameraCaller.getInstanceByID(ci.ID);
                                cam?.showConfigWindow();
                            }
                            break;
                        case CameraBrand.Spinnaker:
                            {
                                var cam = SpinnakerCaller.CameraCaller.getInstanceByID(ci.ID);
                                cam?.showConfigWindow();
                            }
                            break;
                        case CameraBrand.LocalFiles:
                            {
                                var cam = LocalFileCameraCaller.CameraCaller.getInstanceByID(ci.ID);
                                cam?.showConfigWindow();
                            }
                            break;
                    }
                }
            }
        }

        //将名字和相机对应存储起来
        private static Dictionary<string, CameraMgr> s_mapCams = new Dictionary<string, CameraMgr>();

        /// <summary>
        /// One lock for every manager. It guards the static key-to-manager map in getCam and each
        /// instance's camera list.
        /// </summary>
        private static object s_pcLocker = new object();
    }

}
