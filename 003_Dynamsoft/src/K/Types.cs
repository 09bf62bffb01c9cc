using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace K
{
    internal static class AppInfo
    {
        internal static bool IsChinese { get { return CultureInfo.CurrentUICulture.Name.StartsWith("zh"); } }
        internal static string Bvp = typeof(AppInfo).Assembly.GetName().Version.ToString();
    }

    /// <summary>Writes to TwainManager.log beside the application: nothing at Bzh, the version line
    /// and errors at Basic, every call to the manager as well at Detailed.</summary>
    internal static class Logger
    {
        internal enum LogVerbosity { Bzh = 0, Basic = 1, Detailed = 2 }

        internal static LogVerbosity BWF = LogVerbosity.Bzh;
        internal static readonly LogVerbosity BWf = LogVerbosity.Basic;
        internal static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainManager.log");

        internal static void A(LogVerbosity level, string text)
        {
            if (BWF == LogVerbosity.Bzh || level > BWF)
            {
                return;
            }
            lock (LogFile)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
            }
        }
    }

    /// <summary>A TWAIN string of at most 32 characters.</summary>
    internal struct StringValue
    {
        private string value;
        public static explicit operator StringValue(string text) { return new StringValue { value = text != null && text.Length > 32 ? text.Substring(0, 32) : text }; }
        public static explicit operator string(StringValue text) { return text.value; }
        public override string ToString() { return value; }
    }

    /// <summary>A TWAIN file name or string value of at most 255 characters.</summary>
    internal struct FileNameValue
    {
        private string value;
        public static explicit operator FileNameValue(string text) { return new FileNameValue { value = text != null && text.Length > 255 ? text.Substring(0, 255) : text }; }
        public static explicit operator string(FileNameValue text) { return text.value; }
        public override string ToString() { return value; }
    }

    /// <summary>A frame: BZo left, BZP top, BZp right, BZQ bottom.</summary>
    internal class ImageRegion
    {
        internal float BZo, BZP, BZp, BZQ;
    }

    internal class ToolboxBitmapHost
    {
    }

    /// <summary>A list read by position through A(index).</summary>
    internal class ItemList<T> : List<T>
    {
        internal T A(int index) { return this[index]; }
    }

    /// <summary>One extended image information field: its id and its values, one per barcode.</summary>
    internal class ExtendedInfo
    {
        internal ushort InfoId;
        internal ItemList<uint> Bza = new ItemList<uint>();
    }

    /// <summary>A TWAIN identity: BXc manufacturer, BXD product family, BXd product name, BXa version.</summary>
    internal class Identity
    {
        internal int Id;
        internal StringValue BXc, BXD, BXd;
        internal IdentityVersion BXa = new IdentityVersion();
    }

    internal class IdentityVersion
    {
        internal StringValue Byw;
    }

    /// <summary>The container type of the capability being negotiated.</summary>
    internal class CapContainer
    {
        internal ushort BXG;
    }

    /// <summary>An enumeration's current (BXj) and default (BXK) index.</summary>
    internal class EnumIndexes
    {
        internal uint BXj, BXK;
    }

    /// <summary>A range: BzA current, BZz default, BZy maximum, BZY minimum, BZZ step.</summary>
    internal class RangeValues
    {
        internal double BzA, BZz, BZy, BZY, BZZ;
    }

    /// <summary>TWAIN's image information: BZq/BZR x/y resolution, BZr width, BZS length, BZs samples
    /// per pixel, BZT bits per sample, BZt bits per pixel, BZU planar, BZu pixel type, BZV compression.</summary>
    internal class ImageInfo
    {
        internal float BZq, BZR;
        internal int BZr, BZS, BZs, BZt, BZu, BZV;
        internal short[] BZT = new short[8];
        internal bool BZU;
    }

    /// <summary>TWAIN's image layout: BZv frame, BZW document, BZw page and BZX frame number.</summary>
    internal class ImageLayout
    {
        internal ImageRegion BZv = new ImageRegion();
        internal uint BZW, BZw, BZX;
    }
}
