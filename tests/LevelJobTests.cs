/*
 * Exercises the QR search and then the levelling run end to end, with LocalFile cameras fed
 * generated images. setLocalFiles saves the frames as PNG files and writes the
 * <id>-CameraSetting.txt that lists them, and Station.Set puts that camera on the station before a
 * test uses the manager or the main window. The window tests reach private state (m_lstROIs,
 * m_apcPhy) and protected mouse handlers by reflection. pumpUntil keeps the message loop turning
 * while a run fills the result list. Stopping must leave the camera uninitialised and the run
 * button reading 开始运行 again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CalibrationArithmCaller;
using GarvaNex;
using Xunit;

namespace CameraLevel.Tests
{
    [Collection("ui")]
    public class LevelJobTests
    {
        /// <summary>Saves the images as PNG files and sets LocalFile camera id to read them.</summary>
        static void setLocalFiles(string id, bool loop, params Bitmap[] frames)
        {
            // Files are named <id>-<index>.png; for example, id Level with two frames gives
            // Level-0.png and Level-1.png.
            string[] files = frames.Select((b, i) => Path.Combine(Station.Dir, id + "-" + i + ".png")).ToArray();
            for (int i = 0; i < frames.Length; i++) frames[i].Save(files[i], ImageFormat.Png);
            // Files joins the paths with '|' in frame order, and the next test shows this is the
            // order in which the camera delivers them.
            File.WriteAllText(Path.Combine(Station.Dir, id + "-CameraSetting.txt"),
                "<Loop>" + (loop ? 1 : 0) + "</Loop><Trigger>0</Trigger><Gray>1</Gray><Files>" + string.Join("|", files) + "</Files>");
        }

        /// <summary>
        /// Each code's text is its physical "x,y". The code at pixel (300, 90) lies on the higher
        /// row, so it is listed before the one at (100, 200). Pixel centres must fall within 2 of
        /// where the codes were drawn.
        /// </summary>
        [Fact]
        public void QrSearchFindsBothCodesSortedByRowThenColumn()
        {
            using (Bitmap gray = QrImages.Gray(new Size(400, 300), ("10,20", new Point(100, 200)), ("30,5", new Point(300, 90))))
            {
                PointF[] phy = null, pix = null;
                Assert.Equal(2, CalibrationArithm.countPosWithQRFast(gray, ref phy, ref pix, 5, false));
                Assert.Equal(new[] { new PointF(30, 5), new PointF(10, 20) }, phy);
                Assert.InRange(pix[0].X, 298, 302); Assert.InRange(pix[0].Y, 88, 92);
                Assert.InRange(pix[1].X, 98, 102); Assert.InRange(pix[1].Y, 198, 202);
            }
        }

        /// <summary>
        /// With the last argument true, the refusal shows a message box, which the step reads and
        /// closes. The count is 0 and phy stays null.
        /// </summary>
        [Fact]
        public void QrSearchRefusesAColourImage()
        {
            using (Bitmap colour = QrImages.Colour(new Size(200, 200), ("1,2", new Point(100, 100))))
            {
                PointF[] phy = null, pix = null;
                int found = -1;
                string text = null;
                Ui.Drive(() => found = CalibrationArithm.countPosWithQRFast(colour, ref phy, ref pix, 5, true),
                    box => { text = QrImages.MessageText(box); box.Close(); });
                Assert.Equal(0, found);
                Assert.Null(phy);
                Assert.Contains("图片不是8位灰度图片", text);
            }
        }

        /// <summary>
        /// With Loop on, three fetches over two files give 64x48, 80x40 and then 64x48 again, each
        /// as 8-bit indexed. The same manager is then reused for a single file without looping.
        /// </summary>
        [Fact]
        public void LocalFileCameraDeliversItsFilesInTurnAndLoops()
        {
            setLocalFiles("FilesInTurn", true, new Bitmap(64, 48), new Bitmap(80, 40));
            Station.Set("[LocalFile]FilesInTurn");
            CameraMgr.Environment mgr = CameraMgr.Environment.getInstance("0");
            Assert.True(mgr.initCamera(0), mgr.LastError);
            Assert.True(mgr.startCamera(0), mgr.LastError);
            var sizes = new List<Size>();
            for (int i = 0; i < 3; i++)
            {
                Bitmap bmp = null;
                uint index = 0;
                Assert.True(mgr.triggerCamera(0));
                Assert.True(mgr.fetchImage(0, ref bmp, ref index, 1000), mgr.LastError);
                Assert.Equal(PixelFormat.Format8bppIndexed, bmp.PixelFormat);
                sizes.Add(bmp.Size);
            }
            mgr.stopCamera(0);
            mgr.uninitCamera(0);
            Assert.Equal(new[] { new Size(64, 48), new Size(80, 40), new Size(64, 48) }, sizes);

            // without looping the camera stops delivering after its last file
            setLocalFiles("FilesOnce", false, new Bitmap(64, 48));
            Station.Set("[LocalFile]FilesOnce");
            Assert.True(mgr.initCamera(0) && mgr.startCamera(0), mgr.LastError);
            Bitmap once = null;
            uint onceIndex = 0;
            Assert.True(mgr.fetchImage(0, ref once, ref onceIndex, 500), mgr.LastError);
            // The second fetch finds no file left and fails within its 500 ms wait.
            Assert.False(mgr.fetchImage(0, ref once, ref onceIndex, 500));
            mgr.stopCamera(0);
            mgr.uninitCamera(0);
        }

        /// <summary>
        /// Calls the control's protected OnMouse* handler by reflection with a left-button event,
        /// so no real mouse input is needed.
        /// </summary>
        static void mouse(Control c, string method, int x, int y) =>
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
             .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });

        /// <summary>
        /// Press at the top-left, move to the bottom-right and release there. A negative width puts
        /// Right left of Left.
        /// </summary>
        static void drag(PictureBox view, Rectangle r)
        {
            mouse(view, "OnMouseDown", r.Left, r.Top);
            mouse(view, "OnMouseMove", r.Right, r.Bottom);
            mouse(view, "OnMouseUp", r.Right, r.Bottom);
        }

        static List<Rectangle> rois(MainApp app) =>
            (List<Rectangle>)typeof(MainApp).GetField("m_lstROIs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app);

        /// <summary>
        /// Polls every 10 ms while pumping window messages and returns quietly on timeout, so
        /// callers assert afterwards.
        /// </summary>
        static void pumpUntil(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        /// <summary>
        /// Codes sit 150 and 130 pixels in from the corners of the view. Their texts come from i %
        /// 2 * 50 + 10 and i / 2 * 50 + 10: for i = 3 that gives "60,60". The second frame moves
        /// every code 3 pixels right and 1 down, and the looping camera alternates the two frames.
        /// </summary>
        [Fact]
        public void LevellingRunsOnFourRegionsAndStops()
        {
            using (MainApp app = new MainApp())
            {
                app.Show();
                Application.DoEvents();
                PictureBox view = Ui.Find<PictureBox>(app);
                Size size = view.Size;
                Point[] corners = { new Point(150, 130), new Point(size.Width - 150, 130),
                                    new Point(150, size.Height - 130), new Point(size.Width - 150, size.Height - 130) };
                var codes = corners.Select((p, i) => (i % 2 * 50 + 10 + "," + (i / 2 * 50 + 10), p)).ToArray();
                var moved = codes.Select(c => (c.Item1, new Point(c.p.X + 3, c.p.Y + 1))).ToArray();
                setLocalFiles("Level", true, QrImages.Colour(size, codes), QrImages.Colour(size, moved));
                Station.Set("[LocalFile]Level");

                Ui.Tool(app, "+识别区").PerformClick();
                // Four 200x200 regions centred on the codes. The fifth drag, with width -5, must
                // not add a region, so the count stays 4.
                foreach (Point p in corners) drag(view, new Rectangle(p.X - 100, p.Y - 100, 200, 200));
                drag(view, new Rectangle(10, 10, -5, 20));
                Assert.Equal(4, rois(app).Count);

                ListBox list = Ui.Find<ListBox>(app);
                // Cleared so that only lines from this run are counted.
                list.Items.Clear();
                ToolStripItem run = Ui.Tool(app, "开始运行");
                run.PerformClick();
                pumpUntil(() => list.Items.Count >= 3, 20);
                // A second click stops the run; the wait then lasts until the camera is
                // uninitialised.
                run.PerformClick();
                pumpUntil(() => CameraMgr.Environment.getInstance("0").IsInited(0) == false, 5);

                Assert.True(list.Items.Count >= 3);
                foreach (string line in list.Items.Cast<string>())
                    Assert.Equal(4, Regex.Matches(line, @"\(\d\.\d,\d\.\d\)").Count);
                // The physical points follow the region order, matching the code texts placed at
                // the four corners.
                Assert.Equal(new[] { new PointF(10, 10), new PointF(60, 10), new PointF(10, 60), new PointF(60, 60) },
                    (PointF[])typeof(MainApp).GetField("m_apcPhy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app));
                Assert.Equal("开始运行", run.Text);
                Assert.False(CameraMgr.Environment.getInstance("0").IsInited(0));

                // In removal mode, pressing inside the first region deletes it. 清空区域 asks for
                // confirmation, and OK empties the list.
                Ui.Tool(app, "-识别区").PerformClick();
                mouse(view, "OnMouseDown", corners[0].X, corners[0].Y);
                Assert.Equal(3, rois(app).Count);
                Ui.Drive(() => Ui.Tool(app, "清空区域").PerformClick(), box => Ui.Button(box, "OK").PerformClick());
                Assert.Empty(rois(app));
            }
        }

        /// <summary>
        /// One file without looping, so every fetch after the first fails.
        /// </summary>
        [Fact]
        public void StopDuringFetchRetriesWaitsForTheRunnerToCloseTheCamera()
        {
            using (MainApp app = new MainApp())
            {
                app.Show();
                setLocalFiles("Once", false, new Bitmap(64, 48));
                Station.Set("[LocalFile]Once");
                ListBox list = Ui.Find<ListBox>(app);
                list.Items.Clear();
                ToolStripItem run = Ui.Tool(app, "开始运行");
                run.PerformClick();
                pumpUntil(() => list.Items.Count >= 1, 10);
                // the one file is shown; the runner now retries fetching for 1.5 s
                System.Threading.Thread.Sleep(300);
                bool initedAfterStop = true;
                string text = null;
                // IsInited is read straight after the stop click returns, so it can only be false
                // if the stop waited for the runner to close the camera. The fetch failure message
                // still appears afterwards.
                Ui.Drive(() => { run.PerformClick(); initedAfterStop = CameraMgr.Environment.getInstance("0").IsInited(0); pumpUntil(() => text != null, 5); },
                    box => { text = QrImages.MessageText(box); box.Close(); });
                Assert.False(initedAfterStop);
                Assert.Contains("获取图片失败.", text);
                Assert.Equal("开始运行", run.Text);
            }
        }

        /// <summary>
        /// Station.Set() here gives no camera id, so starting the run must report the camera error
        /// and give the button back.
        /// </summary>
        [Fact]
        public void RunWithoutCameraShowsTheCameraError()
        {
            Station.Set();
            using (MainApp app = new MainApp())
            {
                app.Show();
                ToolStripItem run = Ui.Tool(app, "开始运行");
                string text = null;
                Ui.Drive(() => { run.PerformClick(); pumpUntil(() => text != null && run.Text == "开始运行", 10); },
                    box => { text = QrImages.MessageText(box); box.Close(); });
                Assert.Contains("初始化相机失败.", text);
            }
        }
    }
}
