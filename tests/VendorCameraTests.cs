/*
 * Runs every vendor camera through the manager's lifecycle. Each test writes the station file,
 * initialises camera 0, reads and writes parameters, and sometimes starts, triggers and fetches a
 * frame. Stop and uninit happen in finally blocks, and changed settings are put back, so the next
 * test finds the camera free and in its usual state. The "ui" collection keeps these tests from
 * running alongside others in that collection.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CameraLevel.Tests
{
    /// <summary>Each vendor camera through CameraMgr.Environment, on its SDK stand-in (one 640x480 camera).</summary>
    [Collection("ui")]
    public class VendorCameraTests
    {
        /// <summary>Each brand with the ID of its stand-in's one camera.</summary>
        public static readonly TheoryData<string, string> Cameras = new TheoryData<string, string>
        {
            { "Dahua", "DH0001" }, { "HikVision", "HK0001" }, { "PointGray", "10001" }, { "MindVision", "MV0001" },
            { "Do3Think", "DT0001" }, { "Basler", "BS0001" }, { "Spinnaker", "SP0001" },
        };

        /// <summary>
        /// Runs once per brand. A FlipH setting from the per-ID file must show up after init.
        /// Software trigger, a 5000 µs exposure and FlipV are then set. One triggered frame of
        /// 640x480 must arrive within 2000 ms, and the new values must read back.
        /// </summary>
        [Theory]
        [MemberData(nameof(Cameras))]
        public void CameraDeliversFramesAndKeepsItsParameters(string brand, string id)
        {
            CameraMgr.Environment mgr = Station.Set("[" + brand + "]" + id);
            // The settings file is written before initCamera, because the FlipH check relies on
            // init reading it.
            File.WriteAllText(Path.Combine(Station.Dir, id + "-CameraSetting.txt"), "<FlipH>1</FlipH>");
            Assert.True(mgr.initCamera(0), mgr.LastError);
            try
            {
                CameraMgr.CameraParams param = new CameraMgr.CameraParams();
                Assert.True(mgr.getParam(0, ref param), mgr.LastError);
                Assert.True(param.m_bFlipH);
                param.m_bTrigger = true;
                // the software source as the camera names it
                param.m_strTriggerSource = (mgr.getTriggerSourceSupported(0) ?? new string[0])
                    .FirstOrDefault(source => source.ToUpper() == "SOFTWARE") ?? "Software";
                param.m_nExposureUs = 5000;
                param.m_bFlipV = true;
                Assert.True(mgr.setParam(0, param), mgr.LastError);
                // The order is parameters first, then start, then trigger, then fetch.
                Assert.True(mgr.startCamera(0), mgr.LastError);

                Bitmap bmp = null;
                uint index = 0;
                Assert.True(mgr.triggerCamera(0), mgr.LastError);
                // bmp goes in as null, so the manager supplies the bitmap.
                Assert.True(mgr.fetchImage(0, ref bmp, ref index, 2000), mgr.LastError);
                Assert.Equal(new Size(640, 480), bmp.Size);

                CameraMgr.CameraParams back = new CameraMgr.CameraParams();
                Assert.True(mgr.getParam(0, ref back), mgr.LastError);
                Assert.Equal(5000, back.m_nExposureUs);
                Assert.True(back.m_bFlipV);
                Assert.True(back.m_bTrigger);
            }
            finally
            {
                // Results are ignored here, so cleanup still runs after a failed assertion.
                mgr.stopCamera(0);
                mgr.uninitCamera(0);
            }
        }

        /// <summary>
        /// A 638-pixel width pads each bitmap row to a 4-byte stride. If rows were copied without
        /// the stride, row 1 would start shifted and the ramp check would fail.
        /// </summary>
        [Fact]
        public void MindVisionRowsStayApartAtAWidthNotAMultipleOfFour()
        {
            CameraMgr.Environment mgr = Station.Set("[MindVision]MV0001");
            Assert.True(mgr.initCamera(0), mgr.LastError);
            CameraMgr.CameraParams param = new CameraMgr.CameraParams();
            try
            {
                Assert.True(mgr.getParam(0, ref param), mgr.LastError);
                param.m_pcROI = new Rectangle(0, 0, 638, 480);
                // Flips are turned off because FlipV would reverse the ramp, making row 1 two
                // lower than row 0.
                param.m_bFlipH = param.m_bFlipV = false;
                Assert.True(mgr.setParam(0, param), mgr.LastError);
                Assert.True(mgr.startCamera(0), mgr.LastError);
                Bitmap bmp = null;
                uint index = 0;
                // The trigger result is not checked. Only the fetch result is.
                mgr.triggerCamera(0);
                Assert.True(mgr.fetchImage(0, ref bmp, ref index, 2000), mgr.LastError);
                Assert.Equal(638, bmp.Width);
                // the sensor's ramp rises by 2 a row
                Assert.Equal((bmp.GetPixel(0, 0).R + 2) & 0xFF, bmp.GetPixel(0, 1).R);
            }
            finally
            {
                // Restores the full 640x480 ROI that the other tests expect as the frame size.
                param.m_pcROI = new Rectangle(0, 0, 640, 480);
                mgr.setParam(0, param);
                mgr.stopCamera(0);
                mgr.uninitCamera(0);
            }
        }

        /// <summary>
        /// Checks a white-balance mode string survives a set and get round trip.
        /// </summary>
        [Fact]
        public void PointGrayWhiteBalanceModeReachesTheCamera()
        {
            CameraMgr.Environment mgr = Station.Set("[PointGray]10001");
            Assert.True(mgr.initCamera(0), mgr.LastError);
            CameraMgr.CameraParams param = new CameraMgr.CameraParams();
            try
            {
                Assert.True(mgr.getParam(0, ref param), mgr.LastError);
                param.m_strWhiteBalanceAuto = "On";
                Assert.True(mgr.setParam(0, param), mgr.LastError);
                CameraMgr.CameraParams back = new CameraMgr.CameraParams();
                Assert.True(mgr.getParam(0, ref back), mgr.LastError);
                Assert.Equal("On", back.m_strWhiteBalanceAuto);
            }
            finally
            {
                // Puts the mode back to "Off". The camera was never started, so only uninit
                // follows.
                param.m_strWhiteBalanceAuto = "Off";
                mgr.setParam(0, param);
                mgr.uninitCamera(0);
            }
        }

        /// <summary>
        /// Calls the HikVision caller directly by ID to force the GigE address to .200, then reads
        /// it back.
        /// </summary>
        [Fact]
        public void HikVisionReportsAnAddressWhoseLastNumberIsHigh()
        {
            Station.Set("[HikVision]HK0001");
            HikVisionCameraCaller.CameraCaller cam = HikVisionCameraCaller.CameraCaller.getInstanceByID("HK0001");
            // Records the current address so the finally block can restore it, with the same mask
            // and gateway.
            Assert.True(cam.GigeNetInfo(out string before, out _, out _));
            try
            {
                Assert.True(cam.GigeForceIP("192.168.1.200", "255.255.255.0", "192.168.1.1"));
                Assert.True(cam.GigeNetInfo(out string address, out _, out _));
                Assert.Equal("192.168.1.200", address);
            }
            finally { cam.GigeForceIP(before, "255.255.255.0", "192.168.1.1"); }
        }

        [Theory]
        [InlineData("Dahua", "NOSUCHCAM")]
        [InlineData("HikVision", "NOSUCHCAM")]
        [InlineData("PointGray", "99999")]
        [InlineData("MindVision", "NOSUCHCAM")]
        [InlineData("Do3Think", "NOSUCHCAM")]
        [InlineData("Basler", "NOSUCHCAM")]
        [InlineData("Spinnaker", "NOSUCHCAM")]
        public void UnknownCameraFailsToInit(string brand, string id)
        {
            CameraMgr.Environment mgr = Station.Set("[" + brand + "]" + id);
            Assert.False(mgr.initCamera(0));
            Assert.False(string.IsNullOrEmpty(mgr.LastError));
        }
    }
}
