/*
 * Runs one capture thread per camera plus a pool of processing threads, and passes frames and
 * height lines between them through locked idle and prepared queues. When asked, it assembles
 * those lines into a 16-bit height image. initExt must succeed first: it fills the camera list
 * and, for each camera, the X and Y calibration maps from files. startEx then opens the cameras
 * and starts the threads, and stopEx stops them. Capture threads grab frames only while
 * fetchImageExt holds the start event set, and each queued frame is tagged with its camera and a
 * per-camera sequence number that later serves as its row. fetchImageExt zeroes its image and
 * clears leftover frames, lines and counters before it returns, so every call builds a fresh
 * image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using Definer;

namespace IndependentLaser3DCamCaller
{
    partial class IndependentLaser3DCam : CameraCaller
    {
        /// <summary>
        /// A captured frame: cam_pos is the camera index stamped by CamProcessor, and line_pos is
        /// the per-camera sequence number given in pushPrepared.
        /// </summary>
        private class BmpInfo
        {
            public int cam_pos;
            public int line_pos;
            public Bitmap bmp;
        }

        /// <summary>
        /// One height profile, with cam_pos and line_pos as in BmpInfo; fetchImageExt uses line_pos
        /// as the target row and treats negative entries in data as no height.
        /// </summary>
        private class LineInfo
        {
            public int cam_pos;
            public int line_pos;
            public float[] data = new float[0];
        }

        public struct SYSTEM_INFO
        {
            public uint dwOemId;
            public uint dwPageSize;
            public uint lpMinimumApplicationAddress;
            public uint lpMaximumApplicationAddress;
            public uint dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public uint dwProcessorLevel;
            public uint dwProcessorRevision;
        }

        [DllImport("kernel32")]
        private extern static void GetSystemInfo(ref SYSTEM_INFO pSI);

        [DllImport("kernel32.dll")]
        private extern static IntPtr SetThreadAffinityMask(IntPtr hThread, IntPtr dwThreadAffinityMask);
        [DllImport("kernel32.dll")]
        private extern static IntPtr GetCurrentThread();
        [DllImport("Laser3DArithm.dll", EntryPoint = "countAltitude", CallingConvention = CallingConvention.Cdecl)]
        protected extern static int countAltitudeDll(IntPtr puchGray, int nWidth, int nHeight, int nMaxLaserPixWidth, int nThresh, IntPtr pfAltitude, int bMirror);

        /// <summary>
        /// Called at the start of every startEx, before any camera is initialised.
        /// </summary>
        [DllImport("Laser3DArithm.dll", EntryPoint = "createEnv", CallingConvention = CallingConvention.Cdecl)]
        protected extern static void createEnvDll();

        /// <summary>
        /// Used by fetchImageExt to zero the whole locked bitmap, Stride times Height bytes.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        protected extern static IntPtr memset(IntPtr _Dst, int _Val, uint _Size);

        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected extern static IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        /// <summary>
        /// Calibration data read in initExt (X floats, map size, Y floats), appended in the order
        /// the cameras are added to m_lstCams.
        /// </summary>
        List<float[]> m_lstMapX = new List<float[]>();
        List<Size> m_lstMapSize = new List<Size>();
        List<float[]> m_lstMapY = new List<float[]>();
        List<string> m_lstCams = new List<string>();
        /// <summary>
        /// Next line_pos for each camera index. It is sized in startEx and reset to zero by stopEx
        /// and clearResource, so rows restart at 0 for each fetch.
        /// </summary>
        int[] m_anCurLine = new int[0];

        /// <summary>
        /// With a maximum count of 1 it only marks that prepared frames exist and does not count
        /// them; a Release while already signalled throws and is swallowed in pushPrepared. Both
        /// semaphores are replaced in startEx.
        /// </summary>
        Semaphore m_pcSemaphore = new Semaphore(0, 1);
        /// <summary>
        /// fetchImageExt waits on this for up to 100 ms whenever no prepared line is queued.
        /// </summary>
        Semaphore m_pcSemaphoreLine = new Semaphore(0, 1);

        /// <summary>
        /// Set by fetchImageExt for the length of one fetch. Capture threads grab frames only while
        /// it is set, and clear the queues each time it stays unset for 500 ms.
        /// </summary>
        ManualResetEvent m_pcStartEvent = new ManualResetEvent(false);
        /// <summary>
        /// Polled by the capture threads' loops; set by stopEx.
        /// </summary>
        bool m_bStop = false;


        /// <summary>
        /// Reusable BmpInfo objects keyed by camera index, so a camera's bitmaps go back to that
        /// same camera.
        /// </summary>
        Dictionary<int, List<BmpInfo>> m_mapCCDIdleBmp = new Dictionary<int, List<BmpInfo>>();
        object m_pcLockerForIdleBmp = new object();

        /// <summary>
        /// FIFO of captured frames; its lock also guards the m_anCurLine update in pushPrepared.
        /// </summary>
        List<BmpInfo> m_lstCCDPreparedBmp = new List<BmpInfo>();
        object m_pcLockerForPreparedBmp = new object();

        /// <summary>
        /// Spent LineInfo objects; fetchImageExt adds each line here after painting it.
        /// </summary>
        List<LineInfo> m_lstIdleLine = new List<LineInfo>();
        object m_pcLockerForIdleLine = new object();

        /// <summary>
        /// FIFO of height lines waiting to be painted by fetchImageExt.
        /// </summary>
        List<LineInfo> m_lstPreparedLine = new List<LineInfo>();
        object m_pcLockerForPreparedLine = new object();

        public IndependentLaser3DCam(string strID)
        {
            m_strID = strID;
        }



        /// <summary>
        /// Parses the &lt;Cam&gt; entries of the camera list and loads one calibration file per
        /// camera. A missing or unreadable file clears every list and fails. A list with no entries
        /// passes with empty lists, which fetchImageExt later rejects.
        /// </summary>
        protected override bool initExt()
        {
            string strCams = StaticDefine.getCameras(ID);
            while (true)
            {
                string strCam = getAndRemoveBody(ref strCams, "<Cam>", "</Cam>");
                // An empty body ends the list. Reaching it means every listed camera had a file,
                // so the settings are stored and init succeeds.
                if(strCam.Length<=0)
                {
                    updateCameraSetting();
                    return true;
                }
                m_lstCams.Add(strCam);

                // Replaces characters Windows forbids in file names; a camera named Line:1/A is
                // looked up as Line-1-A in the calibration folder.
                string tmp = strCam;
                tmp = tmp.Replace('/', '-');
                tmp = tmp.Replace('\\', '-');
                tmp = tmp.Replace(':', '-');
                tmp = tmp.Replace('*', '-');
                tmp = tmp.Replace('?', '-');
                tmp = tmp.Replace('"', '-');
                tmp = tmp.Replace('>', '-');
                tmp = tmp.Replace('<', '-');
                tmp = tmp.Replace('|', '-');
                string strCaliFilePath = StaticDefine.getCalibrationFilePath(ID) + tmp;
                if (!File.Exists(strCaliFilePath))
                {
                    break;
                }
                try
                {
                    FileStream fs = new FileStream(strCaliFilePath, FileMode.Open, FileAccess.Read);
                    BinaryReader reader = new BinaryReader(fs);
                    // File layout: an Int32 width and an Int32 height, then the remaining bytes
                    // split in half, X map floats first and Y map floats second. For a 100 x 50
                    // map the file is 8 + 40000 bytes, so each half is 20000 bytes, or 5000
                    // floats.
                    int nByteCnt = (int)reader.BaseStream.Length - 8;
                    // A file of 8 bytes or fewer leaves the camera in m_lstCams with no map
                    // entries added for it.
                    if (nByteCnt > 0)
                    {
                        Size size = new Size();
                        size.Width = reader.ReadInt32();
                        size.Height = reader.ReadInt32();
                        m_lstMapSize.Add(size);

                        // Each half goes through one unmanaged buffer to become floats; the buffer
                        // is reused for the Y half and freed afterwards.
                        IntPtr pBytes = Marshal.AllocHGlobal(nByteCnt / 2);
                        byte[] abytes = reader.ReadBytes(nByteCnt / 2);
                        Marshal.Copy(abytes, 0, pBytes, nByteCnt / 2);
                        float[] fx = new float[nByteCnt / 2 / 4];
                        Marshal.Copy(pBytes, fx, 0, fx.Length);
                        m_lstMapX.Add(fx);

                        abytes = reader.ReadBytes(nByteCnt / 2);
                        Marshal.Copy(abytes, 0, pBytes, nByteCnt / 2);
                        float[] fy = new float[nByteCnt / 2 / 4];
                        Marshal.Copy(pBytes, fy, 0, fy.Length);
                        m_lstMapY.Add(fy);
                        Marshal.FreeHGlobal(pBytes);
                    }
                    reader.Close();
                    fs.Close();
                }
                catch (Exception ex)
                {
                    // A read error discards everything loaded so far, including cameras whose
                    // files loaded without trouble.
                    m_lstMapX.Clear();
                    m_lstMapSize.Clear();
                    m_lstMapY.Clear();
                    m_lstCams.Clear();
                    LastError = "加载相机标定信息出错, 请重新标定.";
                    return false;
                }
                
            }
            // Reached only through the break taken on a missing calibration file.
            m_lstMapX.Clear();
            m_lstMapSize.Clear();
            m_lstMapY.Clear();
            m_lstCams.Clear();
            LastError = "不存在完整的相机标定信息.";
            return false;
        }

        /// <summary>
        /// Drops the camera list and maps; the cameras themselves are released in stopEx.
        /// </summary>
        protected override void uninitExt()
        {
            m_lstMapX.Clear();
            m_lstMapSize.Clear();
            m_lstMapY.Clear();
            m_lstCams.Clear();
            GC.Collect();
        }


        /// <summary>
        /// Opens every camera by index, then starts them all, before any thread exists. A failure
        /// undoes the earlier steps and reports the zero-based index of the failing camera.
        /// </summary>
        protected override bool startEx()
        {
            createEnvDll();

            m_anCurLine = new int[m_lstCams.Count];

            for(int i=0; i<m_lstCams.Count; i++)
            {
                if(!CameraMgr.getCam(ID).initCamera(i))
                {
                    // Only cameras 0 to i-1 were initialised, so only they are released.
                    for (int n = 0; n < i; n++)
                        CameraMgr.getCam(ID).uninitCamera(n);
                    LastError = string.Format("初始化第{0}个相机失败.", i);
                    return false;
                }
            }
            for (int i = 0; i < m_lstCams.Count; i++)
            {
                if (!CameraMgr.getCam(ID).startCamera(i))
                {
                    // At this point every camera has been initialised, so all are released, while
                    // only the ones already started are stopped.
                    for (int m = 0; m < i; m++)
                        CameraMgr.getCam(ID).stopCamera(m);
                    for (int m = 0; m < m_lstCams.Count; m++)
                        CameraMgr.getCam(ID).uninitCamera(m);
                    LastError = string.Format("启动第{0}个相机失败.", i);
                    return false;
                }
            }

            // Takes any leftover signal from the previous run, then replaces the semaphore with a
            // fresh unsignalled one.
            m_pcSemaphore.WaitOne(0);
            m_pcSemaphore = new Semaphore(0, 1);

            m_pcSemaphoreLine.WaitOne(0);
            m_pcSemaphoreLine = new Semaphore(0, 1);
           
            // Capture threads get positions 0 to N-1, which they use as camera indices; processing
            // threads continue the numbering from N.
            m_bStop = false;
            int nPos = 0;
            for (int i=0; i< m_lstCams.Count; i++)
            {
                Thread thrd = new Thread(new ParameterizedThreadStart(CamProcessor));
                thrd.Priority = ThreadPriority.Highest;
                thrd.Start(nPos);
                nPos++;
            }

            // At least one processing thread is started per camera. With 3 cameras and
            // m_nThreadNum set to 2, three threads start with positions 3, 4 and 5.
            int nThreadNum = Params.m_nThreadNum;
            if (nThreadNum < m_lstCams.Count)
                nThreadNum = m_lstCams.Count;
            for (int i = 0; i < nThreadNum; i++)
            {
                Thread thrd = new Thread(new ParameterizedThreadStart(PicProcessor));
                thrd.Start(nPos);
                nPos++;
            }
            
            

            return true;
        }

        /// <summary>
        /// The 1 s pause lets capture threads, which may be inside a fetch of up to 1000 ms, see
        /// m_bStop before their cameras are stopped and released.
        /// </summary>
        protected override bool stopEx()
        {
            m_bStop = true;
            System.Threading.Thread.Sleep(1000);
            for (int i = 0; i < m_lstCams.Count; i++)
            {
                CameraMgr.getCam(ID).stopCamera(i);
            }
            for (int i = 0; i < m_lstCams.Count; i++)
            {
                CameraMgr.getCam(ID).uninitCamera(i);
            }
            // Queued frames go back to their cameras' idle pools and queued lines to the idle line
            // list, so a later start reuses them.
            while(true)
            {
                BmpInfo bmpInfo = popPrepared();
                if (bmpInfo == null)
                    break;
                pushIdle(bmpInfo);
            }

            // Takes the idle-line lock before the prepared-line lock, the same order clearResource
            // uses.
            lock(m_pcLockerForIdleLine)
            {
                lock(m_pcLockerForPreparedLine)
                {
                    while (m_lstPreparedLine.Count > 0)
                    {
                        m_lstIdleLine.Add(m_lstPreparedLine[0]);
                        m_lstPreparedLine.RemoveAt(0);
                    }
                }
            }
            for(int i=0; i<m_anCurLine.Length; i++)
            {
                m_anCurLine[i] = 0;
            }
            return true;
        }

        /// <summary>
        /// Takes the oldest spare BmpInfo for a camera. If the pool or a spare is missing, it
        /// creates one with a null bitmap, which the caller's fetch then fills.
        /// </summary>
        BmpInfo popIdle(int CCDPos)
        {
            lock (m_pcLockerForIdleBmp)
            {
                if (!m_mapCCDIdleBmp.ContainsKey(CCDPos))
                    m_mapCCDIdleBmp.Add(CCDPos, new List<BmpInfo>());
                if (m_mapCCDIdleBmp[CCDPos].Count == 0)
                    m_mapCCDIdleBmp[CCDPos].Add(new BmpInfo());
                BmpInfo pcBmp = m_mapCCDIdleBmp[CCDPos][0];
                m_mapCCDIdleBmp[CCDPos].RemoveAt(0);
                return pcBmp;
            }
        }
        /// <summary>
        /// Keyed by the cam_pos already stored in the object.
        /// </summary>
        void pushIdle(BmpInfo bi)
        {
            lock (m_pcLockerForIdleBmp)
            {
                if (!m_mapCCDIdleBmp.ContainsKey(bi.cam_pos))
                    m_mapCCDIdleBmp.Add(bi.cam_pos, new List<BmpInfo>());
                m_mapCCDIdleBmp[bi.cam_pos].Add(bi);
            }
        }

        /// <summary>
        /// Returns the oldest prepared frame, or null when the queue is empty.
        /// </summary>
        BmpInfo popPrepared()
        {
            BmpInfo pcBi = null;
            lock (m_pcLockerForPreparedBmp)
            {
                if (m_lstCCDPreparedBmp.Count>0)
                {
                    pcBi = m_lstCCDPreparedBmp[0];
                    m_lstCCDPreparedBmp.RemoveAt(0);
                }
            }
            return pcBi;
        }
        /// <summary>
        /// Numbers frames per camera in arrival order; the third frame from camera 1 gets line_pos
        /// 2. The number is taken under the queue lock, so within each camera it matches queue
        /// order.
        /// </summary>
        void pushPrepared(BmpInfo bi)
        {
            lock (m_pcLockerForPreparedBmp)
            {
                // A frame that arrives after its fetch has ended belongs to no image.
                if (!m_pcStartEvent.WaitOne(0))
                {
                    pushIdle(bi);
                    return;
                }
                bi.line_pos = m_anCurLine[bi.cam_pos]++;
                m_lstCCDPreparedBmp.Add(bi);
            }
            // Because the semaphore is capped at 1, a release while it is already signalled throws
            // and is ignored, so several queued frames can share one signal.
            try
            {
                m_pcSemaphore.Release();
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns every queued frame and line to the idle pools and resets the row numbering. Idle
        /// capture threads and each fetch call it, so frames captured outside a fetch never reach
        /// the next image.
        /// </summary>
        void clearResource()
        {
            // The count is read without the lock only as a quick skip; the loop re-checks it under
            // both locks.
            if(m_lstCCDPreparedBmp.Count>0)
            {
                lock(m_pcLockerForPreparedBmp)
                {
                    // Takes the prepared lock before the idle lock; any code taking both must keep
                    // this order.
                    lock(m_pcLockerForIdleBmp)
                    {
                        while(m_lstCCDPreparedBmp.Count>0)
                        {
                            BmpInfo pcBi = m_lstCCDPreparedBmp[0];
                            m_lstCCDPreparedBmp.RemoveAt(0);
                            if(!m_mapCCDIdleBmp.ContainsKey(pcBi.cam_pos))
                                m_mapCCDIdleBmp.Add(pcBi.cam_pos, new List<BmpInfo>());
                            m_mapCCDIdleBmp[pcBi.cam_pos].Add(pcBi);
                        }
                    }
                }
            }
            if(m_lstPreparedLine.Count>0)
            {
                lock(m_pcLockerForIdleLine)
                {
                    lock(m_pcLockerForPreparedLine)
                    {
                        while (m_lstPreparedLine.Count > 0)
                        {
                            m_lstIdleLine.Add(m_lstPreparedLine[0]);
                            m_lstPreparedLine.RemoveAt(0);
                        }
                    }
                }
            }
            // Under the queue lock, so a pushPrepared never numbers a frame from a half-reset row.
            lock(m_pcLockerForPreparedBmp)
            {
                for(int i=0; i<m_anCurLine.Length; i++)
                {
                    m_anCurLine[i] = 0;
                }
            }
        }


        /// <summary>
        /// Capture loop for camera nPos. It holds one BmpInfo until a fetch yields a bitmap, so
        /// failed or timed-out fetches reuse it instead of drawing another from the pool.
        /// </summary>
        void CamProcessor(object nPos)
        {
            int nCCDPos = (int)nPos;

            string camID = ID;
            uint nFrameIndex = 0;
            BmpInfo curBmpInfo = null;
            Bitmap bmpRGB = null;
            while (!m_bStop)
            {
                // Outside a fetch the loop does nothing but clear the queues every 500 ms.
                if(!m_pcStartEvent.WaitOne(500))
                {
                    clearResource();
                    continue;
                }
                if (curBmpInfo == null)
                    curBmpInfo = popIdle(nCCDPos);
                // bmp is passed by reference, so the camera layer can fill the pooled bitmap or
                // hand back another one. A successful call that leaves it null keeps the object
                // for the next try.
                if(CameraMgr.getCam(camID).fetchImage(nCCDPos, ref curBmpInfo.bmp, ref nFrameIndex, 1000)!=false)
                {
                    if (curBmpInfo.bmp != null)
                    {
                        curBmpInfo.cam_pos = nCCDPos;
                        pushPrepared(curBmpInfo);
                        curBmpInfo = null;
                    }
                }
                
            }
            if (bmpRGB != null)
            {
                bmpRGB.Dispose();
                bmpRGB = null;
            }
            // A frame not yet queued goes back to its pool when the loop ends.
            if(curBmpInfo != null)
            {
                pushIdle(curBmpInfo);
            }
        }

        #region overrides
        /// <summary>
        /// Network settings are not handled for this camera type, so both calls report failure.
        /// </summary>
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

        /// <summary>
        /// Triggers the cameras in index order and stops at the first failure; the cameras before
        /// it have already been triggered.
        /// </summary>
        public override bool trigger()
        {
            for(int i=0; i<m_lstCams.Count; i++)
            {
                if( !CameraMgr.getCam(ID).triggerCamera(i))
                {
                    LastError = "触发失败.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one Params.m_nColNum x m_nLineNum height image from queued lines. The start event
        /// lets capture threads run for the length of the call, and each line is painted into the
        /// row given by its line_pos.
        /// </summary>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            m_pcStartEvent.Set();

            bool bRet = true;
            if (m_lstMapX.Count > 0)
            {
                // A passed bitmap is reused only if its size and 16-bit grayscale format match the
                // current parameters. Otherwise it is disposed and replaced, which changes the
                // caller's reference.
                if (pcBmp != null)
                {
                    if(pcBmp.Height != Params.m_nLineNum || pcBmp.Width != Params.m_nColNum || pcBmp.PixelFormat!= System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
                    {
                        pcBmp.Dispose();
                        pcBmp = null;
                    }
                }
                if (pcBmp == null)
                {
                    pcBmp = new Bitmap(Params.m_nColNum, Params.m_nLineNum, System.Drawing.Imaging.PixelFormat.Format16bppGrayScale);
                }
                
                unsafe
                {
                    System.Drawing.Imaging.BitmapData bmData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                    // The image starts at zero, which is also the floor for the maximum merge
                    // below.
                    memset(bmData.Scan0, 0, (uint)(bmData.Stride * bmData.Height));
                    int nDoneCnt = 0;
                    byte* scan0 = (byte*)bmData.Scan0.ToPointer();
                    DateTime dtStart = DateTime.Now;
                    // One line per row is expected from every camera; 1000 rows and 3 cameras need
                    // 3000 lines.
                    int nNeedCnt = bmData.Height * m_lstCams.Count;
                    while (true)
                    {
                        bool bFound = false;
                        if (m_lstPreparedLine.Count > 0)
                        {
                            bFound = true;
                            LineInfo pcLine = null;
                            lock(m_pcLockerForPreparedLine)
                            {
                                pcLine = m_lstPreparedLine[0];
                                m_lstPreparedLine.RemoveAt(0);
                            }
                            // Lines numbered past the last row are discarded without counting
                            // toward nNeedCnt and without a timeout check.
                            if (pcLine.line_pos >= bmData.Height)
                                continue;

                            ushort* pLine = (ushort*)(scan0 + bmData.Stride * pcLine.line_pos);
                            int nCnt = bmData.Width;
                            // Copies no more columns than both the row and the line hold.
                            if (pcLine.data.Length < nCnt)
                                nCnt = pcLine.data.Length;
                            for(int i=0; i<nCnt; i++)
                            {
                                // A negative height leaves the pixel as it is.
                                if (pcLine.data[i] < 0)
                                    continue;
                                // Heights are stored in hundredths, so 12.345 becomes 1234; 655.35
                                // is the largest height that fits in 16 bits.
                                ushort val = (ushort)(pcLine.data[i] * 100);
                                // Where several cameras cover the same pixel, the higher value
                                // wins.
                                if (val > *(pLine + i))
                                    *(pLine + i) = val;
                            }
                            lock (m_pcLockerForIdleLine)
                            {
                                m_lstIdleLine.Add(pcLine);
                            }
                            nDoneCnt++;
                        }
                        else
                        {
                            // Waits up to 100 ms for a line instead of spinning.
                            m_pcSemaphoreLine.WaitOne(100);
                        }

                        if(nNeedCnt == nDoneCnt)
                        {
                            break;
                        }
                        // The timeout runs from the last line received, not from the start of the
                        // call, so a steady stream of lines can take longer than nFetchTimeOutMS
                        // in total.
                        if (bFound)
                        {
                            dtStart = DateTime.Now;
                        }
                        else
                        {
                            TimeSpan ts = DateTime.Now - dtStart;
                            if ( ts.TotalMilliseconds > nFetchTimeOutMS)
                            {
                                // Only a fetch that received no line at all fails; a partial image
                                // is returned as success.
                                if(nDoneCnt == 0)
                                {
                                    LastError = "获取图片超时";
                                    bRet = false;
                                }
                                break;
                            }
                        }
                    }
                    pcBmp.UnlockBits(bmData);
                }
            }
            else
            {
                LastError = "无完整的相机标定信息.";
                bRet = false;
            }
            // Stops capture and discards everything left over, so the next call starts again from
            // row 0.
            m_pcStartEvent.Reset();
            clearResource();
            return bRet;
        }

        /// <summary>
        /// Lets frmConfig edit Params. A copy taken beforehand restores the values if the dialog is
        /// not confirmed; OK saves Params as the camera's setting text.
        /// </summary>
        public override void showConfigWindow()
        {
            
            if (!Inited)
                init();

            CameraParams pcParams = new CameraParams();
            pcParams.m_fCaliTriangleHeightMM = Params.m_fCaliTriangleHeightMM;
            pcParams.m_fCaliTriangleWidthMM = Params.m_fCaliTriangleWidthMM;
            pcParams.m_nLaserWidthPix = Params.m_nLaserWidthPix;
            pcParams.m_nLineNum = Params.m_nLineNum;
            pcParams.m_nColNum = Params.m_nColNum;
            pcParams.m_fMMPerPixHer = Params.m_fMMPerPixHer;
            pcParams.m_nThreadNum = Params.m_nThreadNum;
            frmConfig frm = new frmConfig(this);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
            else
            {
                Params.m_fCaliTriangleHeightMM = pcParams.m_fCaliTriangleHeightMM;
                Params.m_fCaliTriangleWidthMM = pcParams.m_fCaliTriangleWidthMM;
                Params.m_nLaserWidthPix = pcParams.m_nLaserWidthPix;
                Params.m_nLineNum= pcParams.m_nLineNum;
                Params.m_nColNum = pcParams.m_nColNum;
                Params.m_fMMPerPixHer = pcParams.m_fMMPerPixHer;
                Params.m_nThreadNum = pcParams.m_nThreadNum;
                storeParam();
            }
        }


        public override void updateCameraSetting()
        {
            storeParam();
        }

        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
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
        #endregion


        public void loadParam()
        {

        }

        public void storeParam()
        {

        }

    }
}
