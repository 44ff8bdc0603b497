using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace CameraLevel.Tests
{
    [Collection("ui")]
    public class VirtualCamTests
    {
        /// <summary>Virtual camera id on station "0", pointed at this machine's port.</summary>
        static CameraMgr.Environment station(string id, int port)
        {
            Directory.CreateDirectory(Station.Dir);
            File.WriteAllText(Path.Combine(Station.Dir, id + "-CameraSetting.txt"),
                "<Gray>1</Gray><IP>127.0.0.1</IP><Port>" + port + "</Port><HerFlip>1</HerFlip><VerFlip>0</VerFlip>");
            return Station.Set("[VirtualCam]" + id);
        }

        static Bitmap fetch(CameraMgr.Environment mgr)
        {
            Bitmap bmp = null;
            uint index = 0;
            mgr.triggerCamera(0);
            return mgr.fetchImage(0, ref bmp, ref index, 2000) ? bmp : null;
        }

        [Fact]
        public void VirtualCameraFetchesTheServersFramesInTurn()
        {
            string folder = Path.Combine(Station.Dir, "served");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            using (Bitmap a = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
            using (Bitmap b = new Bitmap(50, 20, PixelFormat.Format24bppRgb))
            {
                a.SetPixel(0, 0, Color.White);
                a.Save(Path.Combine(folder, "a.bmp"), ImageFormat.Bmp);
                b.Save(Path.Combine(folder, "b.bmp"), ImageFormat.Bmp);
            }
            HPSocketCS.TcpPackServer server = VirtualCamServer.Program.Start(0, folder);
            try
            {
                CameraMgr.Environment mgr = station("VirtualServed", server.Port);
                Assert.True(mgr.initCamera(0), mgr.LastError);
                Assert.True(mgr.startCamera(0), mgr.LastError);
                Bitmap first = fetch(mgr), second = fetch(mgr);
                Assert.Equal(new Size(40, 30), first.Size);
                Assert.Equal(PixelFormat.Format8bppIndexed, first.PixelFormat);
                Assert.Equal(255, first.GetPixel(39, 0).R);
                Assert.Equal(new Size(50, 20), second.Size);

                Directory.Delete(folder, true);
                Assert.Null(fetch(mgr));
                Assert.Contains("no .bmp image", mgr.LastError);
                mgr.stopCamera(0);
                mgr.uninitCamera(0);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void VirtualCameraWithoutServerFailsToStart()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            CameraMgr.Environment mgr = station("VirtualAlone", port);
            Assert.False(mgr.initCamera(0) && mgr.startCamera(0));
            Assert.Contains("连接服务器失败", mgr.LastError);
        }
    }
}
