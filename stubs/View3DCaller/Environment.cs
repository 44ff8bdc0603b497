/*
 * Plain stand-in for the maker's 3D viewer (View3DCaller, a renderer that can't be had here): the
 * calls the laser-3D camera's frmConfig makes. It keeps the view's state (size, whether it was
 * created, the last altitude image and frame switch, mouse drag) and draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace View3DCaller
{
    public class Environment
    {
        private static readonly Dictionary<int, Environment> s_mapInstances = new Dictionary<int, Environment>();

        public static Environment getInstance(int nID)
        {
            lock (s_mapInstances)
            {
                if (!s_mapInstances.ContainsKey(nID))
                {
                    s_mapInstances.Add(nID, new Environment());
                }
                return s_mapInstances[nID];
            }
        }

        public bool Created { get; private set; }
        public Size ViewSize { get; private set; }
        public Bitmap Altitude { get; private set; }
        public bool FrameShown { get; private set; }
        public bool Dragging { get; private set; }

        public void createEnvironment(IntPtr hWnd, int nWidth, int nHeight)
        {
            Created = true;
            ViewSize = new Size(nWidth, nHeight);
        }

        public void destroyEnvironment()
        {
            Created = false;
        }

        public void ViewResize(int nWidth, int nHeight)
        {
            ViewSize = new Size(nWidth, nHeight);
        }

        public void showAltitudeGray16(Bitmap pcAltitude, float fAltitudeRatio, int nStep)
        {
            Altitude = pcAltitude;
        }

        public void showFrame(bool bShow)
        {
            FrameShown = bShow;
        }

        public void renderOnceMore()
        {
        }

        public void OnTimer()
        {
        }

        public void MouseDown(bool bLeft, int nX, int nY)
        {
            Dragging = true;
        }

        public void MouseMove(int nX, int nY)
        {
        }

        public void MouseUp(bool bLeft, int nX, int nY)
        {
            Dragging = false;
        }

        public void MouseWheel(short nDelta)
        {
        }
    }
}
