/*
 * Stand-in for the image server the virtual camera (VirtualCamCaller) talks to, which can't be had here.
 * Usage: mono VirtualCamServer.exe <port> <folder>. It listens on that port of this machine and
 * answers each "N:FetchImage" with "BMP:<full path>" of the folder's .bmp files in turn (the
 * folder is read again on every request), "ERR:..." when the folder holds none or for any other
 * command. Messages are packs with the camera's header flag 0xFF.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using HPSocketCS;

namespace VirtualCamServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !ushort.TryParse(args[0], out ushort nPort))
            {
                Console.Error.WriteLine("usage: VirtualCamServer <port> <folder of .bmp files>");
                return 2;
            }
            TcpPackServer pcServer = Start(nPort, args[1]);
            Console.WriteLine("serving {0} on 127.0.0.1:{1}", Path.GetFullPath(args[1]), pcServer.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public static TcpPackServer Start(ushort nPort, string strFolder)
        {
            int nNext = 0;
            TcpPackServer pcServer = new TcpPackServer { PackHeaderFlag = 0xFF, MaxPackSize = 4096 };
            pcServer.OnReceive += (sender, bytes) =>
            {
                string strCmd = Encoding.Default.GetString(bytes);
                string strReply;
                if (strCmd.EndsWith(":FetchImage"))
                {
                    string[] astrFiles = Directory.Exists(strFolder)
                        ? Directory.GetFiles(strFolder, "*.bmp").OrderBy(f => f, StringComparer.Ordinal).ToArray()
                        : new string[0];
                    strReply = astrFiles.Length == 0
                        ? "ERR:no .bmp image in " + strFolder
                        : "BMP:" + Path.GetFullPath(astrFiles[nNext++ % astrFiles.Length]);
                }
                else
                {
                    strReply = "ERR:unknown command " + strCmd;
                }
                byte[] achReply = Encoding.Default.GetBytes(strReply);
                sender.Send(achReply, achReply.Length);
                return HandleResult.Ok;
            };
            pcServer.Start("127.0.0.1", nPort);
            return pcServer;
        }
    }
}
