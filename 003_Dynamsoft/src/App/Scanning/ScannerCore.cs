using System;
using System.IO;
using K;

namespace App.Scanning
{
    /// <summary>The engine that TwainManager creates, with the members it calls directly.</summary>
    internal class ScannerCore : ScanSettings
    {
        /// <summary>AlwaysOnTop, handed to the source's interface when it is enabled.</summary>
        internal bool GetAlwaysOnTop() { return alwaysOnTop; }

        internal void SetAlwaysOnTop(bool value) { alwaysOnTop = value; }

        /// <summary>How long OpenSource waits for the source, in milliseconds; 0 waits as long as it takes.</summary>
        internal void SetOpenSourceTimeout(int milliseconds) { openTimeout = milliseconds; }

        internal bool GetScanInNewProcess() { return inNewProcess; }

        internal int GetExtendedImageInfoQueryLevel() { return extendedLevel; }

        internal void SetExtendedImageInfoQueryLevel(int level) { extendedLevel = level; }

        internal bool SetImageLayout(float left, float top, float right, float bottom)
        {
            Source(DG_IMAGE, DAT_IMAGELAYOUT, MSG_SET, new ImageRegion { Left = left, Top = top, Right = right, Bottom = bottom });
            return true;
        }

        internal void GetImageLayout(out float left, out float top, out float right, out float bottom)
        {
            Layout(MSG_GET, out left, out top, out right, out bottom);
        }

        internal void GetDefaultImageLayout(out float left, out float top, out float right, out float bottom)
        {
            Layout(MSG_GETDEFAULT, out left, out top, out right, out bottom);
        }

        internal bool SaveCustomData(string fileName)
        {
            byte[] data;
            GetCustomData(out data);
            File.WriteAllBytes(fileName, data);
            return true;
        }

        internal bool ProcessMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
        {
            return Event(message, wParam.ToInt64());
        }

        /// <summary>Releases everything: the source, the manager and the separate process.</summary>
        internal void Release()
        {
            try
            {
                CloseSourceManager();
            }
            finally
            {
                SetDsmProcess(false);
            }
        }
    }
}
