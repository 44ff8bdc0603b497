/*
 * Shared by the camera SDK stand-ins under stubs/ (linked into each): the pixels of the one
 * simulated sensor. Frame n is a diagonal ramp that moves 8 levels a frame, packed row after row
 * without padding in the layout asked for.
 */
namespace StubDevices
{
    internal static class SensorPattern
    {
        public const int SensorWidth = 640;
        public const int SensorHeight = 480;

        /// <summary>Bytes a pixel of a layout: Mono8, Bayer, Mono10, Mono12, Mono16, RGB8, BGR8, UYVY, YUYV.</summary>
        public static int BytesPerPixel(string strLayout)
        {
            switch (strLayout)
            {
                case "Mono10": case "Mono12": case "Mono16": case "UYVY": case "YUYV": return 2;
                case "RGB8": case "BGR8": return 3;
                default: return 1;
            }
        }

        public static byte[] Frame(string strLayout, int nWidth, int nHeight, int nOffsetX, int nOffsetY, int nFrame)
        {
            int nBytes = BytesPerPixel(strLayout);
            byte[] ach = new byte[nWidth * nHeight * nBytes];
            for (int y = 0; y < nHeight; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    int v = (x + nOffsetX + 2 * (y + nOffsetY) + 8 * nFrame) & 0xFF;
                    int i = (y * nWidth + x) * nBytes;
                    switch (strLayout)
                    {
                        case "Mono10": case "Mono12": case "Mono16":
                            int nWide = v << (strLayout == "Mono10" ? 2 : strLayout == "Mono12" ? 4 : 8);
                            ach[i] = (byte)nWide;
                            ach[i + 1] = (byte)(nWide >> 8);
                            break;
                        case "RGB8": case "BGR8":
                            ach[i] = ach[i + 1] = ach[i + 2] = (byte)v;
                            break;
                        case "UYVY":
                            ach[i] = 128;
                            ach[i + 1] = (byte)v;
                            break;
                        case "YUYV":
                            ach[i] = (byte)v;
                            ach[i + 1] = 128;
                            break;
                        default:
                            ach[i] = (byte)v;
                            break;
                    }
                }
            }
            return ach;
        }
    }
}
