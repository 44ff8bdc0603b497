/*
 * Runs a camera capture loop on a worker thread. On each frame it finds a QR-code position inside
 * each of up to four rectangles the user drew on the view, keeps the last ten frames of pixel
 * positions, and paints an averaged position and a per-corner distance figure for each corner.
 * tsbRun_Click starts Runner and stops it by setting m_bStopRunner and joining it while pumping
 * messages. Runner sends all UI work to the form through BeginInvoke or Invoke and hands each
 * bitmap to pbView. m_lstROIs is shared under m_pcLockerForROI. Runner writes m_apcPhy and
 * m_apcPix, and pbView_Paint reads them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using CameraMgr;
using CalibrationArithmCaller;

namespace GarvaNex
{
    public partial class MainApp : Form
    {
        [DllImport("ntdll.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memset(IntPtr _Dst, int _Val, uint _Size);

        /// <summary>
        /// True from a start to the end of the following stop on the UI thread; FormClosing refuses
        /// to close while it is set.
        /// </summary>
        private bool m_bRunning;
        /// <summary>
        /// The capture thread running Runner; null before the first start and after each stop.
        /// </summary>
        private Thread m_pcRunner;
        /// <summary>
        /// Written by the UI thread, and Runner checks it once per loop iteration; it is reset
        /// before the thread starts so that a value left over from the last stop cannot end the new
        /// run at once.
        /// </summary>
        private bool m_bStopRunner;
        /// <summary>
        /// Runner sets this on each of its exit paths; a start resets it to false.
        /// </summary>
        private bool m_bRunnerStopped;

        /// <summary>
        /// Ring index 0 to 9 into the rows of m_apcPix. It advances once per fetched frame, whether
        /// or not any code was found.
        /// </summary>
        private int m_nCurPos;

        /// <summary>
        /// Physical positions from the latest frame, one per corner slot, overwritten every frame.
        /// </summary>
        private PointF[] m_apcPhy = new PointF[4];
        /// <summary>
        /// Ten frames by four corners of pixel positions in full-image coordinates. A corner with
        /// no code found holds (0,0).
        /// </summary>
        private PointF[,] m_apcPix = new PointF[10, 4];

        /// <summary>
        /// Rectangles in pbView client coordinates, in the order they were drawn; the list index is
        /// the corner slot.
        /// </summary>
        private List<Rectangle> m_lstROIs = new List<Rectangle>();
        /// <summary>
        /// The UI-thread edits, pbView_Paint and the runner's copy take this lock around m_lstROIs.
        /// </summary>
        private object m_pcLockerForROI = new object();

        /// <summary>
        /// Add and remove modes are mutually exclusive, and the two toolbar toggles keep them that
        /// way.
        /// </summary>
        private bool m_bAddROI;
        private bool m_bRemoveROI;

        /// <summary>
        /// Mouse-down point and current drag point in pbView client coordinates; m_bDown is true
        /// only while an add-mode drag is in progress.
        /// </summary>
        private Point m_pcClick;
        private Point m_pcCur;
        private bool m_bDown;

        public MainApp()
        {
            InitializeComponent();
        }

        private void MainApp_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while running, so the user must first stop through tsbRun_Click,
            // which joins the runner and lets it shut the camera down.
            if (m_bRunning)
            {
                MessageBox.Show("请先停止运行后再关闭.");
                e.Cancel = true;
                return;
            }
        }

        private void tsbCameraSetting_Click(object sender, EventArgs e)
        {
            // Disabled while running, so the configuration window is opened only when the runner
            // is not using camera 0.
            CameraMgr.Environment.getInstance("0").showConfigWnd(true);
        }

        private void tsbRun_Click(object sender, EventArgs e)
        {
            if (m_bRunning)
            {
                // Held true only for the length of this stop sequence.
                GlobalVal.StopTaskClicked = true;
                if (m_pcRunner != null)
                {
                    // The runner sees this flag at the top of its loop. Messages are pumped until it
                    // has ended, as it may wait on Invoke; what it posted before ending runs here too.
                    m_bStopRunner = true;
                    // A local reference is kept because delegates the runner posted call
                    // tsbRun_Click while DoEvents pumps messages, and that nested stop can set
                    // m_pcRunner to null before this loop ends.
                    Thread pcRunner = m_pcRunner;
                    while (!pcRunner.Join(10))
                    {
                        Application.DoEvents();
                    }
                    Application.DoEvents();
                    m_pcRunner = null;
                }
                tsbRun.Text = "开始运行";
                tsbRun.Image = global::GarvaNex.Properties.Resources.run;
                m_bRunning = false;

                tsbCameraSetting.Enabled = true;

                GlobalVal.StopTaskClicked = false;
            }
            else
            {
                // Cleared first, because Runner breaks out on its first iteration if this is still
                // set.
                GlobalVal.StopTask = false;
                tsbRun.Text = "停止运行";
                tsbRun.Image = global::GarvaNex.Properties.Resources.stop;
                m_pcRunner = new Thread(new ThreadStart(Runner));
                m_bStopRunner = false;
                m_pcRunner.Start();
                m_bRunning = true;
                m_bRunnerStopped = false;

                tsbCameraSetting.Enabled = false;
            }

            // Runs after either branch; after a stop m_bRunning is false, so FormClosing lets the
            // form close.
            if (GlobalVal.IsExitApp)
            {
                Close();
            }
        }

        /// <summary>
        /// Worker-thread body: ensures camera 0 is initialized and started, then repeats trigger,
        /// fetch, locate, store and hand-over until stopped. Every failure or stop request is
        /// reported by posting a call to tsbRun_Click, so the stop itself always runs on the UI
        /// thread.
        /// </summary>
        private void Runner()
        {
            if (!CameraMgr.Environment.getInstance("0").IsInited(0))
            {
                if (!CameraMgr.Environment.getInstance("0").initCamera(0))
                {
                    // Posted rather than awaited, and this thread returns right away, so the Join
                    // in the resulting stop finishes.
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        MessageBox.Show("初始化相机失败.");
                        tsbRun_Click(null, null);
                    })
                    );
                    m_bRunnerStopped = true;
                    return;
                }
            }

            if (!CameraMgr.Environment.getInstance("0").IsStarted(0))
            {
                if (!CameraMgr.Environment.getInstance("0").startCamera(0))
                {
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        MessageBox.Show("启动相机失败.");
                        tsbRun_Click(null, null);
                    })
                    );
                    m_bRunnerStopped = true;
                    // Start failed, so the camera initialized above is uninitialized before
                    // returning.
                    CameraMgr.Environment.getInstance("0").uninitCamera(0);
                    return;
                }
            }

            Bitmap bmp = null;
            uint nIndex = 0;

            float ratiow = 1.0f;
            float ratioh = 1.0f;
            CameraParams pcParam = new CameraParams();
            // The fetch timeout is 2000 ms by default, or the exposure converted from µs to ms
            // when parameters can be read; each fetch waits 500 ms more, e.g. an exposure of 20000
            // µs gives a 520 ms wait.
            uint nTimeout = 2000;
            if (CameraMgr.Environment.getInstance("0").getParam(0, ref pcParam))
            {
                nTimeout = (uint)(pcParam.m_nExposureUs / 1000);
            }
            while (!m_bStopRunner)
            {
                // Ratios map ROI client coordinates to image pixels, because the view stretches
                // the image to its size; e.g. a 2448 px wide image in a 765 px wide box gives 3.2.
                // They stay 1.0 until an image is shown, and the captured locals are updated on
                // the UI thread.
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    if (pbView.Image != null)
                    {
                        ratiow = (float)pbView.Image.Width / pbView.Width;
                        ratioh = (float)pbView.Image.Height / pbView.Height;
                    }
                })
                );
                if (GlobalVal.IsExitApp)
                {
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        tsbRun_Click(null, null);
                    })
                    );
                    break;
                }
                if (GlobalVal.StopTask)
                {
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        tsbRun_Click(null, null);
                    })
                    );
                    break;
                }

                bool bFetched = false;
                // Up to three trigger-and-fetch attempts; after three failures the run is ended.
                for (int nRetryTimes = 0; nRetryTimes < 3; ++nRetryTimes)
                {
                    CameraMgr.Environment.getInstance("0").triggerCamera(0);
                    if (CameraMgr.Environment.getInstance("0").fetchImage(0, ref bmp, ref nIndex, nTimeout + 500))
                    {
                        bFetched = true;
                        break;
                    }
                }
                
                if (!bFetched)
                {
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        MessageBox.Show("获取图片失败.");
                        tsbRun_Click(null, null);
                    })
                    );
                    break;
                }

                PointF[] pts = new PointF[4];
                PointF[] ptPix = new PointF[4];
                for (int i = 0; i < 4; ++i)
                {
                    pts[i] = PointF.Empty;
                    ptPix[i] = PointF.Empty;
                }
                // Only the first four ROIs are used, and ROI i fills corner slot i. Corners with
                // no code found stay PointF.Empty. The UI may edit the list meanwhile, so a copy is read.
                Rectangle[] aROIs;
                lock (m_pcLockerForROI)
                {
                    aROIs = m_lstROIs.ToArray();
                }
                for (int i = 0; i < aROIs.Length; ++i)
                {
                    if (i > 3)
                    {
                        break;
                    }
                    Rectangle rt = aROIs[i];
                    PointF[] ptsPhyOut = new PointF[0];
                    PointF[] ptsPixOut = new PointF[0];

                    // Each ROI is scaled into image pixels and then clamped. The width is capped
                    // at the image width, and the box is shifted left so that its right edge fits:
                    // with an image 2448 wide, x = 2400 and w = 100 gives x = 2348. x is then
                    // floored at 0. The height is handled in the same way.
                    int x = (int)(rt.X * ratiow);
                    int y = (int)(rt.Y * ratioh);
                    int w = (int)(rt.Width * ratiow);
                    int h = (int)(rt.Height * ratioh);

                    if (w > bmp.Width)
                    {
                        w = bmp.Width;
                    }

                    if (x + w >= bmp.Width)
                    {
                        x = bmp.Width - w;
                    }
                    if (x < 0)
                    {
                        x = 0;
                    }

                    if (h > bmp.Height)
                    {
                        h = bmp.Height;
                    }
                    if (y + h >= bmp.Height)
                    {
                        y = bmp.Height - h;
                    }
                    if (y < 0)
                    {
                        y = 0;
                    }

                    // The clip is cropped from the frame and disposed after each ROI.
                    Bitmap bmpClip = bmp.Clone(new Rectangle(x, y, w, h), bmp.PixelFormat);
                    // Only the first result is used. The returned pixel position is relative to
                    // the clip, so the clip origin is added back to get full-image coordinates.
                    if (CalibrationArithmCaller.CalibrationArithm.countPosWithQRFast(bmpClip, ref ptsPhyOut, ref ptsPixOut, 5, true) >= 1)
                    {
                        pts[i] = ptsPhyOut[0];
                        ptPix[i].X = ptsPixOut[0].X + x;
                        ptPix[i].Y = ptsPixOut[0].Y + y;
                    }
                    if (bmpClip != null)
                    {
                        bmpClip.Dispose();
                        bmpClip = null;
                    }
                }
                // 已经识别了四个位置
                string strPixes = "";
                if (pts.Length == 4)
                {
                    // All four slots are written every frame, including corners left at
                    // PointF.Empty.
                    for (int i = 0; i < 4; ++i)
                    {
                        m_apcPhy[i] = pts[i];
                        m_apcPix[m_nCurPos, i] = ptPix[i];

                        // The text keeps only the last integer digit plus the fraction, e.g.
                        // 1234.56 becomes 4.56 and shows as "4.6"; a missing corner shows as
                        // (0.0,0.0).
                        int nPixIntX = (int)ptPix[i].X;
                        int nPixIntY = (int)ptPix[i].Y;
                        float fPixFloatX = ptPix[i].X - nPixIntX;
                        float fPixFloatY = ptPix[i].Y - nPixIntY;

                        nPixIntX = nPixIntX % 10;
                        nPixIntY = nPixIntY % 10;
                        
                        strPixes += string.Format("({0:F1},{1:F1}) ", nPixIntX + fPixFloatX, nPixIntY+fPixFloatY);                      
                    }
                }
                // After ten frames the oldest row is overwritten.
                m_nCurPos = (m_nCurPos + 1) % 10;
                // A synchronous call, so the bitmap is handed over before the next fetch. The UI
                // thread disposes the previous image and takes ownership of bmp. Setting bmp to
                // null keeps the cleanup after the loop from disposing the image now shown.
                this.Invoke(new MethodInvoker(delegate
                {
                    if (strPixes.Length > 0)
                    {
                        lbPos.Items.Add(strPixes);
                        // Once there are more than 100 lines, the 50 oldest are removed, leaving
                        // 51.
                        if (lbPos.Items.Count > 100)
                        {
                            for (int i = 0; i < 50; ++i)
                            {
                                lbPos.Items.RemoveAt(0);
                            }
                        }
                    }

                    if (pbView.Image != null)
                    {
                        pbView.Image.Dispose();
                    }
                    pbView.Image = bmp;
                    bmp = null;
                    pbView.Invalidate();
                }));

                // Pause of 50 ms between frames.
                Thread.Sleep(50);
            }

            // Disposes only a bitmap that was never handed to the view, e.g. when the loop broke
            // after a failed fetch.
            if (bmp != null)
            {
                bmp.Dispose();
            }
            m_bRunnerStopped = true;
            // Normal exit stops and uninitializes the camera on this thread, after the flag above
            // is set.
            CameraMgr.Environment.getInstance("0").stopCamera(0);
            CameraMgr.Environment.getInstance("0").uninitCamera(0);
        }


        /// <summary>
        /// Averages each corner over the ring rows whose corner 0 has positive X and Y. A row that
        /// fails this test is skipped whole, while the other corners of a counted row are added
        /// even if they are (0,0). For example, corner 0 at X = 100 and X = 102 in two counted rows
        /// averages to 101. When no row counts, all four points stay (0,0).
        /// </summary>
        private PointF[] getAvgPixPos()
        {
            int nCounted = 0;
            PointF[] pts = new PointF[4];
            for (int i = 0; i < 10; ++i)
            {
                if (m_apcPix[i, 0].X <= 0 || m_apcPix[i, 0].Y <= 0)
                {
                    continue;
                }
                nCounted++;
                for (int j = 0; j < 4; ++j)
                {
                    pts[j].X += m_apcPix[i, j].X;
                    pts[j].Y += m_apcPix[i, j].Y;
                }
            }

            if (nCounted > 0)
            {
                for (int i = 0; i < 4; ++i)
                {
                    pts[i].X /= nCounted;
                    pts[i].Y /= nCounted;
                }
            }
            return pts;
        }

        private void MainApp_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Draws the drag rectangle and the ROIs first. Then, for each averaged corner, it picks
        /// the two nearest other corners by pixel distance and sets fSizes to the mean of their
        /// physical distances and fDists to the mean of their pixel distances. The figure drawn is
        /// the pixel mean minus the physical mean converted to pixels at the overall ratio.
        /// </summary>
        private void pbView_Paint(object sender, PaintEventArgs e)
        {
            if (m_bDown)
            {
                e.Graphics.DrawRectangle(Pens.Green, 
                    m_pcClick.X, 
                    m_pcClick.Y, 
                    m_pcCur.X - m_pcClick.X, 
                    m_pcCur.Y - m_pcClick.Y);
            }

            if (m_lstROIs.Count > 0)
            {
                lock (m_pcLockerForROI)
                {
                    for (int i = 0; i < m_lstROIs.Count; ++i)
                    {
                        Rectangle rt = m_lstROIs[i];
                        e.Graphics.DrawRectangle(Pens.Green, rt);
                    }
                }
            }

            if (pbView.Image == null)
            {
                return;
            }

            // Frames narrower than 10 px get no markers.
            if (pbView.Image.Width < 10)
            {
                return;
            }

            // The opposite of the runner's ratios: these map image pixels back to view
            // coordinates.
            float fXRatio = (float)pbView.Width / pbView.Image.Width;
            float fYRatio = (float)pbView.Height / pbView.Image.Height;

            float[] fDists = new float[4];
            float[] fSizes = new float[4];
            PointF[] pcAvgPixes = getAvgPixPos();
            // 算距离
            for (int i = 0; i < 4; ++i)
            {
                // If any averaged corner is missing, no markers are drawn for any corner.
                if (pcAvgPixes[i].X <= 0 || pcAvgPixes[i].Y <= 0)
                {
                    return;
                }
                float[] acfDist = new float[] { float.MaxValue, float.MaxValue };
                float[] acfPhySize = new float[] { float.MaxValue, float.MaxValue };

                for (int j = 0; j < 4; ++j)
                {
                    if (i == j)
                    {
                        continue;
                    }

                    // 先计算物理距离
                    float vx = m_apcPhy[i].X - m_apcPhy[j].X;
                    float vy = m_apcPhy[i].Y - m_apcPhy[j].Y;
                    float fPhySize = (float)Math.Sqrt(vx * vx + vy * vy);

                    // 再计算像素距离
                    vx = pcAvgPixes[i].X - pcAvgPixes[j].X;
                    vy = pcAvgPixes[i].Y - pcAvgPixes[j].Y;
                    float fPixSize = (float)Math.Sqrt(vx * vx + vy * vy);

                    // Insertion keeps the two smallest pixel distances with their matching
                    // physical distances; ties replace the nearest.
                    if (fPixSize <= acfDist[0])
                    {
                        acfDist[1] = acfDist[0];
                        acfDist[0] = fPixSize;
                        acfPhySize[1] = acfPhySize[0];
                        acfPhySize[0] = fPhySize;
                    }
                    else if (fPixSize <= acfDist[1])
                    {
                        acfDist[1] = fPixSize;
                        acfPhySize[1] = fPhySize;
                    }
                }
                fSizes[i] = (acfPhySize[0] + acfPhySize[1]) / 2;
                fDists[i] = (acfDist[0] + acfDist[1]) / 2;
            }

            float fPhySizeAvg = (fSizes[0] + fSizes[1] + fSizes[2] + fSizes[3]) / 4;
            float fPixDistAvg = (fDists[0] + fDists[1] + fDists[2] + fDists[3]) / 4;

            // Avoids dividing by a zero mean pixel distance.
            if (Math.Abs(fPixDistAvg) < float.Epsilon)
            {
                return;
            }

            // Physical units per pixel, taken over all four corners.
            float fRatio = fPhySizeAvg / fPixDistAvg;
            for (int i = 0; i < 4; ++i)
            {
                // For example, if fDists = 100, 100, 100, 104 and every fSizes is 50, then fRatio
                // = 50/101. Corner 3 becomes 104·fRatio − 50 ≈ 1.485, and the label divides by
                // fRatio again, showing 3.0000 in red. Corners 0 to 2 show −1.0000 in blue.
                fDists[i] = fDists[i] * fRatio - fSizes[i];
            }


            // 画位置
            for (int i = 0; i < 4; ++i)
            {
                float x = pcAvgPixes[i].X * fXRatio;
                float y = pcAvgPixes[i].Y * fYRatio;

                if (fDists[i] > 0)
                {
                    e.Graphics.DrawString((fDists[i] / fRatio).ToString("F4"),
                        SystemFonts.DefaultFont, Brushes.Red, x + 15, y);
                    e.Graphics.DrawLine(Pens.Red, x - 10, y, x + 10, y);

                    e.Graphics.DrawLine(Pens.Red, x, y - 10, x, y + 10);
                }
                else
                {
                    e.Graphics.DrawString((fDists[i] / fRatio).ToString("F4"),
                        SystemFonts.DefaultFont, Brushes.Blue, x, y);
                    e.Graphics.DrawLine(Pens.Red, x - 10, y, x + 10, y);

                    e.Graphics.DrawLine(Pens.Red, x, y - 10, x, y + 10);
                }
                

                e.Graphics.DrawString(string.Format("Pix={0},{1}", pcAvgPixes[i].X, pcAvgPixes[i].Y),
                    SystemFonts.DefaultFont, Brushes.Green, x+15, y + 30);
                e.Graphics.DrawString(string.Format("Pix={0},{1}", pcAvgPixes[i].X, pcAvgPixes[i].Y),
                    SystemFonts.DefaultFont, Brushes.Blue, x+16, y + 31);
            }
        }

        /// <summary>
        /// The click point is always recorded. In add mode it starts a drag; in remove mode every
        /// ROI containing the point is removed.
        /// </summary>
        private void pbView_MouseDown(object sender, MouseEventArgs e)
        {
            m_pcClick.X = e.X;
            m_pcClick.Y = e.Y;
            if (m_bAddROI)
            {
                m_bDown = true;
                m_pcCur = m_pcClick;
            }
            if (m_bRemoveROI)
            {
                removeROI(m_pcClick);
            }
        }

        private void pbView_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a drag started in add mode produces an ROI on release.
            if (m_bDown)
            {
                addROI();
                m_bDown = false;
                pbView.Invalidate();
            }
        }

        private void pbView_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_bDown)
            {
                m_pcCur.X = e.X;
                m_pcCur.Y = e.Y;
                pbView.Invalidate();
            }
        }

        private void removeROI(Point pcClickPos)
        {
            lock (m_pcLockerForROI)
            {
                for (int i = 0; i < m_lstROIs.Count; ++i)
                {
                    if (m_lstROIs[i].Contains(pcClickPos))
                    {
                        m_lstROIs.RemoveAt(i);
                        // Steps back so the item that shifted into index i is also tested.
                        i--;
                    }
                }
            }
        }

        private void addROI()
        {
            int w = m_pcCur.X - m_pcClick.X;
            int h = m_pcCur.Y - m_pcClick.Y;
            // Drags that go up or left, or have zero size, add nothing.
            if (w <= 0 || h <= 0)
            {
                return;
            }
            Rectangle rt = new Rectangle(m_pcClick.X, m_pcClick.Y, w, h);
            lock (m_pcLockerForROI)
            {
                m_lstROIs.Add(rt);
            }
        }

        /// <summary>
        /// Clears only the text list; the ring of positions used for painting is kept.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            lbPos.Items.Clear();
        }

        private void tsbAddROI_Click(object sender, EventArgs e)
        {
            // Enabling a mode turns the other off. The button shows blue while active and dark
            // gray, the toolbar colour, while inactive.
            m_bAddROI = !m_bAddROI;
            if (m_bAddROI)
            {
                m_bRemoveROI = false;
            }

            if (m_bAddROI)
            {
                tsbAddROI.BackColor = Color.Blue;
            }
            else
            {
                tsbAddROI.BackColor = Color.FromArgb(64, 64, 64);
            }

            if (m_bRemoveROI)
            {
                tsbRemoveROI.BackColor = Color.Blue;
            }
            else
            {
                tsbRemoveROI.BackColor = Color.FromArgb(64, 64, 64);
            }

        }

        private void tsbRemoveROI_Click(object sender, EventArgs e)
        {
            m_bRemoveROI = !m_bRemoveROI;
            if (m_bRemoveROI)
            {
                m_bAddROI = false;
            }

            if (m_bAddROI)
            {
                tsbAddROI.BackColor = Color.Blue;
            }
            else
            {
                tsbAddROI.BackColor = Color.FromArgb(64, 64, 64);
            }

            if (m_bRemoveROI)
            {
                tsbRemoveROI.BackColor = Color.Blue;
            }
            else
            {
                tsbRemoveROI.BackColor = Color.FromArgb(64, 64, 64);
            }
        }

        private void tsbClearROI_Click(object sender, EventArgs e)
        {
            // ROIs are cleared only after OK is confirmed.
            if (MessageBox.Show("确定要清空ROI区域吗?", "警告", MessageBoxButtons.OKCancel) != DialogResult.OK)
            {
                return;
            }

            lock (m_pcLockerForROI)
            {
                m_lstROIs.Clear();
            }
        }
    }
}
