using System;
using System.IO;
using K;

namespace App.Scanning
{
    /// <summary>The engine that TwainManager creates, with the members it calls directly.</summary>
    internal class ScannerCore : ScanSettings
    {
        /// <summary>AlwaysOnTop, handed to the source's interface when it is enabled.</summary>
        internal new bool l() { return alwaysOnTop; }

        internal new void C(bool value) { alwaysOnTop = value; }

        /// <summary>How long OpenSource waits for the source, in milliseconds; 0 waits as long as it takes.</summary>
        internal new void A(int milliseconds) { openTimeout = milliseconds; }

        internal bool af() { return inNewProcess; }

        internal int H() { return extendedLevel; }

        internal void H(int level) { extendedLevel = level; }

        internal bool A(float left, float top, float right, float bottom)
        {
            Source(DG_IMAGE, DAT_IMAGELAYOUT, MSG_SET, new ImageRegion { BZo = left, BZP = top, BZp = right, BZQ = bottom });
            return true;
        }

        internal void a(out float left, out float top, out float right, out float bottom)
        {
            Layout(MSG_GET, out left, out top, out right, out bottom);
        }

        internal void A(out float left, out float top, out float right, out float bottom)
        {
            Layout(MSG_GETDEFAULT, out left, out top, out right, out bottom);
        }

        internal bool B(string fileName)
        {
            byte[] data;
            A(out data);
            File.WriteAllBytes(fileName, data);
            return true;
        }

        internal bool A(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
        {
            return Event(message, wParam.ToInt64());
        }

        /// <summary>Releases everything: the source, the manager and the separate process.</summary>
        internal void A()
        {
            try
            {
                v();
            }
            finally
            {
                A(false);
            }
        }
    }
}
