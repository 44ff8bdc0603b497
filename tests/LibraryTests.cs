/*
 * Calls the imaging libraries' public methods on small drawn images and checks exact results:
 * calibration strings, blob and object centres, template search, barcode reading, gray conversion,
 * mask erosion, and the laser 3D camera's configuration window. Images are drawn in 24-bit colour
 * and turned into 8-bit gray with QrImages.Gray where a method needs gray input. Several tests
 * also pass the colour image, to check the refusal and its LastError text. The laser 3D tests
 * write their camera list into CameraMgr under the start-up folder and point
 * CameraCaller.SettingBasePath there.
 */
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using BarCodeCaller;
using CalibrationArithmCaller;
using Xunit;
using ZXing;
using ZXing.Common;

namespace CameraLevel.Tests
{
    /// <summary>The libraries' public calls over their native stand-ins.</summary>
    [Collection("ui")]
    public class LibraryTests
    {
        /// <summary>
        /// Disposes the colour image it is given and returns only the gray one, so callers pass a
        /// freshly drawn bitmap.
        /// </summary>
        static Bitmap gray(Bitmap colour)
        {
            using (colour)
                return QrImages.Gray(colour);
        }

        /// <summary>
        /// Renders the text as a barcode with ZXing, with a 10-module quiet margin.
        /// </summary>
        static Bitmap code(BarcodeFormat format, string text, int width, int height) =>
            new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = width, Height = height, Margin = 10 } }.Write(text);

        /// <summary>
        /// Three pixel-to-physical pairs define the mapping: (0,0)→(5,3), (100,0)→(15,3) and
        /// (0,50)→(5,-7). Pixel (40,20) gives 0.1·40+5 = 9 and -0.2·20+3 = -1. The moved-CCD form
        /// adds the offset (100,200), giving (109,199). The flipped y axis is what makes the "same"
        /// flag false.
        /// </summary>
        [Fact]
        public void TranslationCalibrationConvertsPixelsToPhysical()
        {
            // phy = (0.1 px + 5, -0.2 py + 3)
            string calibration = CalibrationArithm.countCalibrationStringForTranslate(
                new PointF(0, 0), new PointF(5, 3), new PointF(100, 0), new PointF(15, 3), new PointF(0, 50), new PointF(5, -7));
            PointF phy = PointF.Empty;
            Assert.True(CalibrationArithm.countPhysicalPosForTranslationFixedCCD(calibration, new PointF(40, 20), ref phy));
            Assert.Equal(9, phy.X, 3);
            Assert.Equal(-1, phy.Y, 3);
            Assert.True(CalibrationArithm.countPhysicalPosForTranslationMovedCCD(calibration, new PointF(40, 20), new PointF(100, 200), ref phy));
            Assert.Equal(109, phy.X, 3);
            Assert.Equal(199, phy.Y, 3);

            double angle = 0;
            bool same = true;
            Assert.True(CalibrationArithm.getInfoFromCalibrationStringOfTranslate(calibration, ref angle, ref same));
            Assert.False(same);

            // A string that is not a calibration fails, and three pairs whose pixels and physical
            // points both lie on one line give no string.
            Assert.False(CalibrationArithm.countPhysicalPosForTranslationFixedCCD("not a calibration", new PointF(1, 1), ref phy));
            Assert.Null(CalibrationArithm.countCalibrationStringForTranslate(
                new PointF(0, 0), new PointF(0, 0), new PointF(1, 1), new PointF(1, 1), new PointF(2, 2), new PointF(2, 2)));
        }

        /// <summary>
        /// The two 3x3 squares give centres (11,11) and (41,21); the 20x8 block is not reported.
        /// The colour image returns nothing and sets LastError.
        /// </summary>
        [Fact]
        public void SmallPointsAreBlobCentresAndColourIsRefused()
        {
            using (Bitmap colour = new Bitmap(60, 40, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(colour))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, 10, 10, 3, 3);
                    g.FillRectangle(Brushes.White, 40, 20, 3, 3);
                    g.FillRectangle(Brushes.White, 5, 30, 20, 8);
                }
                Assert.Empty(CalibrationArithm.getSmallPoints(colour, 4, 128));
                Assert.Equal("图片只支持8位灰度格式.", CalibrationArithm.LastError);
                using (Bitmap g8 = QrImages.Gray(colour))
                    Assert.Equal(new[] { new PointF(11, 11), new PointF(41, 21) }, CalibrationArithm.getSmallPoints(g8, 4, 128));
            }
        }

        /// <summary>
        /// The 16x16 checker mark is drawn at (70,30), and its centre, 8 further on each axis, is
        /// expected at (78,38) with a score above 0.9. Passing the colour scene as the mark returns
        /// -1.
        /// </summary>
        [Fact]
        public void FindMarkLocatesTheTemplate()
        {
            using (Bitmap scene = new Bitmap(120, 80, PixelFormat.Format24bppRgb))
            using (Bitmap markColour = new Bitmap(16, 16, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(markColour))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 0, 0, 8, 8);
                    g.FillRectangle(Brushes.Black, 8, 8, 8, 8);
                }
                using (Graphics g = Graphics.FromImage(scene))
                {
                    g.Clear(Color.Gray);
                    g.DrawImageUnscaled(markColour, 70, 30);
                }
                float x = 0, y = 0;
                using (Bitmap s8 = QrImages.Gray(scene))
                using (Bitmap m8 = QrImages.Gray(markColour))
                {
                    Assert.True(CalibrationArithm.findMark(s8, m8, 0, 2, ref x, ref y, false, false) > 0.9f);
                    Assert.Equal(new PointF(78, 38), new PointF(x, y));
                    Assert.Equal(-1, CalibrationArithm.findMark(s8, scene, 0, 2, ref x, ref y, false, false));
                }
            }
        }

        /// <summary>
        /// Asking for QR-Code on a CODE-128 image leaves the text empty. The colour barcode is
        /// refused with the gray-image error.
        /// </summary>
        [Fact]
        public void BarcodesAndDataMatrixAreRead()
        {
            using (Bitmap bar = gray(code(BarcodeFormat.CODE_128, "LEVEL-42", 300, 80)))
            using (Bitmap dpm = gray(code(BarcodeFormat.DATA_MATRIX, "DPM 7", 120, 120)))
            using (Bitmap colour = code(BarcodeFormat.CODE_128, "X", 200, 60))
            {
                Assert.True(BarCodeArithm.scan(bar, false, false, "CODE-128", out string text));
                Assert.Equal("LEVEL-42", text);
                BarCodeArithm.scan(bar, false, false, "QR-Code", out string none);
                Assert.Equal("", none);
                Assert.True(BarCodeArithm.scanDPM(dpm, false, false, out string dpmText));
                Assert.Equal("DPM 7", dpmText);
                Assert.False(BarCodeArithm.scan(colour, false, false, "", out _));
                Assert.Equal("图片不是8位灰度图片", BarCodeArithm.LastError);
            }
        }

        /// <summary>
        /// Result pairs are x,y: the 11x11 square at (10,10) has its centre at (15,15), and the 9x9
        /// square at (50,30) at (54,34). The 2x2 square is not reported.
        /// </summary>
        [Fact]
        public void CommonMethodFindsObjectCentresAndRoundTripsRectangles()
        {
            using (Bitmap colour = new Bitmap(80, 60, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(colour))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, 10, 10, 11, 11);
                    g.FillRectangle(Brushes.White, 50, 30, 9, 9);
                    g.FillRectangle(Brushes.White, 70, 2, 2, 2);
                }
                using (Bitmap g8 = QrImages.Gray(colour))
                    Assert.Equal(new[] { 15, 15, 54, 34 }, CommonMethod.CalibrationArithm.getObjectsCenter(g8, 2, 128, 5, 20));
            }
            // a width that is not a multiple of four: the rows reach the native code packed
            using (Bitmap colour = new Bitmap(30, 20, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(colour))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, 20, 10, 3, 3);
                }
                double cx = 0, cy = 0;
                float px = 0, py = 0;
                using (Bitmap g8 = QrImages.Gray(colour))
                {
                    // Both calls must find the 3x3 square at (20,10) at its centre, (21,11).
                    CommonMethod.CalibrationArithm.getObjectCenter(g8, 1, 128, 2, ref cx, ref cy);
                    CommonMethod.CalibrationArithm.getOneSmallPoint(g8, 4, 128, ref px, ref py);
                }
                Assert.Equal(new[] { 21.0, 11.0, 21.0, 11.0 }, new[] { cx, cy, px, py });
            }
            Rectangle rect = new Rectangle(3, -4, 50, 60);
            // The string form is x_y_width_height joined by '_'. A string with only two parts
            // gives Rectangle.Empty.
            Assert.Equal("3_-4_50_60", CommonMethod.StringMethod.RectToString(rect));
            Assert.Equal(rect, CommonMethod.StringMethod.StringToRect(CommonMethod.StringMethod.RectToString(rect)));
            Assert.Equal(Rectangle.Empty, CommonMethod.StringMethod.StringToRect("3_4"));

            // two-point calibration: phy = 0.5 * pix, y against the image
            string calibration = CommonMethod.CalibrationArithm.countYMDRectifyString1(0, 0, 0, 0, 10, 10, 5, -5, false);
            double x = 0, y = 0;
            // Pixel (20,4) scales to 10 and, against the image's y, to -2.
            CommonMethod.CalibrationArithm.getPhyPos1(calibration, 20, 4, ref x, ref y);
            Assert.Equal(10, x, 6);
            Assert.Equal(-2, y, 6);
        }

        [Fact]
        public void GrayConversionsGiveLuminanceWithAGrayPalette()
        {
            using (Bitmap colour = new Bitmap(10, 3, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(colour))
                    g.Clear(Color.FromArgb(200, 100, 50));
                // 0.299 R + 0.587 G + 0.114 B = 124, shown as that gray
                foreach (Bitmap gray in new[] { CalibrationArithm.DIB2Gray(colour), CommonMethod.CalibrationArithm.DIB2Gray(colour), CommonMethod.SingleMethod.DIB2Gray(colour) })
                    using (gray)
                        Assert.Equal(Color.FromArgb(124, 124, 124).ToArgb(), gray.GetPixel(9, 2).ToArgb());
            }
        }

        /// <summary>
        /// A one-row mask five wide: the run 1,1,1 erodes to its middle pixel, in both the int and
        /// the byte overload.
        /// </summary>
        [Fact]
        public void MaskErosionRemovesTheEdgePixels()
        {
            int[] ints = { 0, 1, 1, 1, 0 };
            byte[] bytes = { 0, 1, 1, 1, 0 };
            CommonMethod.PictureProcess.toMono(ints, 5, 1, 1);
            CommonMethod.PictureProcess.toMono(bytes, 5, 1, 1);
            Assert.Equal(new[] { 0, 0, 1, 0, 0 }, ints);
            Assert.Equal(new byte[] { 0, 0, 1, 0, 0 }, bytes);
        }

        /// <summary>
        /// The image is white on its left half and black on its right. The expected 255 is the full
        /// white-to-black difference, with the lone negative triangle not taken into account.
        /// </summary>
        [Fact]
        public void NegativeRegionsWithoutAPositivePolygonAreLeftOut()
        {
            using (Bitmap colour = new Bitmap(8, 8, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(colour))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, 0, 0, 4, 8);
                }
                var match = new CommonMethod.MatchArithm();
                Point[] line = { new Point(0, 0), new Point(7, 7) };
                var negatives = new System.Collections.ArrayList { new[] { new Point(1, 1), new Point(5, 1), new Point(3, 5) } };
                using (Bitmap g8 = QrImages.Gray(colour))
                {
                    match.loadTemplate(1, g8, 10, 5, 4, line, negatives);
                    Assert.Equal(255, match.assessContrast(g8, line, negatives));
                }
            }
        }

        /// <summary>
        /// The window must list the one LocalFile entry from L3DCameras.txt, and confirming with "确
        /// 定" (one space) must create L3D-CameraSetting.txt.
        /// </summary>
        [Fact]
        public void Laser3DConfigListsItsLocalFileCameraAndSaves()
        {
            string dir = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "CameraMgr");
            IndependentLaser3DCamCaller.CameraCaller.SettingBasePath = dir;
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "L3DCameras.txt"), "<Cam>[LocalFile]L3D0</Cam>");
            System.IO.File.Delete(System.IO.Path.Combine(dir, "L3D-CameraSetting.txt"));
            string[] listed = null;
            Ui.Drive(() => IndependentLaser3DCamCaller.CameraCaller.getInstanceByID("L3D").showConfigWindow(),
                dlg =>
                {
                    listed = Ui.Find<System.Windows.Forms.ListBox>(dlg, l => l.Name == "lstCameras").Items.Cast<string>().ToArray();
                    Ui.Button(dlg, "确 定").PerformClick();
                });
            Assert.Equal(new[] { "[LocalFile]L3D0" }, listed);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dir, "L3D-CameraSetting.txt")));

            // a settings folder not made yet is made on saving
            string fresh = System.IO.Path.Combine(dir, "L3DFresh");
            try
            {
                // The finally block restores the base path, so later tests use CameraMgr again.
                IndependentLaser3DCamCaller.CameraCaller.SettingBasePath = fresh;
                System.IO.Directory.Delete(fresh, true);
                Ui.Drive(() => IndependentLaser3DCamCaller.CameraCaller.getInstanceByID("L3D").showConfigWindow(),
                    dlg => Ui.Button(dlg, "确 定").PerformClick());
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(fresh, "L3D-CameraSetting.txt")));
            }
            finally { IndependentLaser3DCamCaller.CameraCaller.SettingBasePath = dir; }
        }

        /// <summary>
        /// With the saved laser lines loaded but no frame analysed for them, pressing 标定 between
        /// 启动所有 and 停止所有 must raise a message about failed laser lines. Cancel then closes the
        /// window.
        /// </summary>
        [Fact]
        public void Laser3DCalibrationRefusesLaserLinesWithoutTheirFrames()
        {
            string dir = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "CameraMgr");
            IndependentLaser3DCamCaller.CameraCaller.SettingBasePath = dir;
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "L3DCameras.txt"), "<Cam>[LocalFile]L3D0</Cam>");
            // two tops and one bottom, loaded at start; no frame was analysed for them
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "altiutde.txt"),
                "StartInstance\r\n10,1\r\n20,-1\r\n30,1\r\n");
            string text = null;
            Ui.Drive(() => IndependentLaser3DCamCaller.CameraCaller.getInstanceByID("L3D").showConfigWindow(),
                dlg => Ui.Button(dlg, "启动所有").PerformClick(),
                dlg => Ui.Button(dlg, "标定").PerformClick(),
                box => { text = QrImages.MessageText(box); box.Close(); },
                dlg => Ui.Button(dlg, "停止所有").PerformClick(),
                dlg => Ui.Button(dlg, "取 消").PerformClick());
            Assert.Contains("存在生成失败的激光线信息", text);
        }
    }
}
