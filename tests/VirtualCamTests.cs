/*
 * Tests the virtual camera, which reaches a TCP server on loopback and fetches the images its
 * replies point to. station writes the per-ID settings (gray output, address, port, horizontal
 * flip) and then the station file. fetch triggers once and fetches, returning null on failure. The
 * tests cover frames served in turn from a folder, a reply that arrives late, and a port with no
 * server.
 */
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
            // HerFlip 1 is why a pixel drawn at x=0 is expected at x=39 in a 40-wide frame. Gray 1
            // matches the 8bpp indexed format the tests expect.
            File.WriteAllText(Path.Combine(Station.Dir, id + "-CameraSetting.txt"),
                "<Gray>1</Gray><IP>127.0.0.1</IP><Port>" + port + "</Port><HerFlip>1</HerFlip><VerFlip>0</VerFlip>");
            return Station.Set("[VirtualCam]" + id);
        }

        /// <summary>
        /// A bitmap passed in may be filled in place, and timeout is in milliseconds.
        /// </summary>
        static Bitmap fetch(CameraMgr.Environment mgr, Bitmap bmp = null, uint timeout = 2000)
        {
            uint index = 0;
            mgr.triggerCamera(0);
            return mgr.fetchImage(0, ref bmp, ref index, timeout) ? bmp : null;
        }

        /// <summary>A folder with a.bmp (40x30, white at 0,0) and b.bmp (50x20).</summary>
        static string servedFolder()
        {
            string folder = Path.Combine(Station.Dir, "served");
            // The folder is rebuilt so it holds exactly these two files.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            using (Bitmap a = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
            using (Bitmap b = new Bitmap(50, 20, PixelFormat.Format24bppRgb))
            {
                // a.bmp gets a single white pixel at (0,0).
                a.SetPixel(0, 0, Color.White);
                a.Save(Path.Combine(folder, "a.bmp"), ImageFormat.Bmp);
                b.Save(Path.Combine(folder, "b.bmp"), ImageFormat.Bmp);
            }
            return folder;
        }

        [Fact]
        public void VirtualCameraFetchesTheServersFramesInTurn()
        {
            string folder = servedFolder();
            HPSocketCS.TcpPackServer server = VirtualCamServer.Program.Start(0, folder);
            try
            {
                CameraMgr.Environment mgr = station("VirtualServed", server.Port);
                Assert.True(mgr.initCamera(0), mgr.LastError);
                Assert.True(mgr.startCamera(0), mgr.LastError);
                Bitmap first = fetch(mgr);
                Assert.Equal(new Size(40, 30), first.Size);
                Assert.Equal(PixelFormat.Format8bppIndexed, first.PixelFormat);
                // The white pixel at x=0 lands at 40-1-0=39 after the horizontal flip.
                Assert.Equal(255, first.GetPixel(39, 0).R);
                // the bitmap handed back in has the other frame's size, so a new one is made
                Bitmap second = fetch(mgr, first);
                Assert.Equal(new Size(50, 20), second.Size);

                // With the folder gone, the fetch must fail and LastError must say no .bmp was
                // found.
                Directory.Delete(folder, true);
                Assert.Null(fetch(mgr));
                Assert.Contains("no .bmp image", mgr.LastError);
                mgr.stopCamera(0);
                mgr.uninitCamera(0);
            }
            finally { server.Stop(); }
        }

        /// <summary>
        /// The first reply comes 500 ms after its request, while the fetch gives up after 100 ms.
        /// The next fetch must then return b.bmp (50x20), not the stale a.bmp (40x30) reply.
        /// </summary>
        [Fact]
        public void AReplyLateForATimedOutFetchIsNotTakenForTheNext()
        {
            string folder = servedFolder();
            int requests = 0;
            var server = new HPSocketCS.TcpPackServer { PackHeaderFlag = 0xFF, MaxPackSize = 4096 };
            server.OnReceive += (sender, bytes) =>
            {
                // the first answer comes after the camera has stopped waiting for it
                bool late = System.Threading.Interlocked.Increment(ref requests) == 1;
                System.Threading.Thread.Sleep(late ? 500 : 100);
                // Each reply is "BMP:" followed by the full image path.
                byte[] reply = System.Text.Encoding.Default.GetBytes("BMP:" + Path.Combine(folder, late ? "a.bmp" : "b.bmp"));
                sender.Send(reply, reply.Length);
                return HPSocketCS.HandleResult.Ok;
            };
            server.Start("127.0.0.1", 0);
            try
            {
                CameraMgr.Environment mgr = station("VirtualLate", server.Port);
                Assert.True(mgr.initCamera(0) && mgr.startCamera(0), mgr.LastError);
                Assert.Null(fetch(mgr, null, 100));
                // 800 ms is longer than the 500 ms delay, so the late reply has arrived before the
                // next fetch.
                System.Threading.Thread.Sleep(800);
                Assert.Equal(new Size(50, 20), fetch(mgr).Size);
                mgr.stopCamera(0);
                mgr.uninitCamera(0);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void VirtualCameraWithoutServerFailsToStart()
        {
            // Binding to port 0 gets a free port, which is released at once so nothing listens
            // there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            CameraMgr.Environment mgr = station("VirtualAlone", port);
            // The && means startCamera is called only if initCamera succeeded, and either one
            // failing passes.
            Assert.False(mgr.initCamera(0) && mgr.startCamera(0));
            // LastError must carry the manager's connection-failure text.
            Assert.Contains("连接服务器失败", mgr.LastError);
        }
    }
}
