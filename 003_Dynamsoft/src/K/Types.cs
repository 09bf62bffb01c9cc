using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace K
{
    internal static class AppInfo
    {
        internal static bool IsChinese { get { return CultureInfo.CurrentUICulture.Name.StartsWith("zh"); } }
        internal static string Version = typeof(AppInfo).Assembly.GetName().Version.ToString();
    }

    /// <summary>Writes to TwainManager.log beside the application: nothing at Off, the version line
    /// and errors at Basic, every call to the manager as well at Detailed.</summary>
    internal static class Logger
    {
        internal enum LogVerbosity { Off = 0, Basic = 1, Detailed = 2 }

        internal static LogVerbosity Verbosity = LogVerbosity.Off;
        internal static readonly LogVerbosity VersionVerbosity = LogVerbosity.Basic;
        internal static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainManager.log");

        internal static void Write(LogVerbosity level, string text)
        {
            if (Verbosity == LogVerbosity.Off || level > Verbosity)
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

    /// <summary>A frame: its left, top, right and bottom edges.</summary>
    internal class ImageRegion
    {
        internal float Left, Top, Right, Bottom;
    }

    internal class ToolboxBitmapHost
    {
    }

    /// <summary>A list read by position through At(index).</summary>
    internal class ItemList<T> : List<T>
    {
        internal T At(int index) { return this[index]; }
    }

    /// <summary>One extended image information field: its id and its values, one per barcode.</summary>
    internal class ExtendedInfo
    {
        internal ushort InfoId;
        internal ItemList<uint> Values = new ItemList<uint>();
    }

    /// <summary>A TWAIN identity.</summary>
    internal class Identity
    {
        internal int Id;
        internal StringValue Manufacturer, ProductFamily, ProductName;
        internal IdentityVersion Version = new IdentityVersion();
    }

    internal class IdentityVersion
    {
        internal StringValue Info;
    }

    /// <summary>The container type of the capability being negotiated.</summary>
    internal class CapContainer
    {
        internal ushort ConType;
    }

    /// <summary>An enumeration's current and default index.</summary>
    internal class EnumIndexes
    {
        internal uint Current, Default;
    }

    /// <summary>A range: its current and default values, maximum, minimum and step.</summary>
    internal class RangeValues
    {
        internal double Current, Default, Max, Min, Step;
    }

    /// <summary>TWAIN's image information.</summary>
    internal class ImageInfo
    {
        internal float XResolution, YResolution;
        internal int ImageWidth, ImageLength, SamplesPerPixel, BitsPerPixel, PixelType, Compression;
        internal short[] BitsPerSample = new short[8];
        internal bool Planar;
    }

    /// <summary>TWAIN's image layout: the frame, and the document, page and frame numbers.</summary>
    internal class ImageLayout
    {
        internal ImageRegion Frame = new ImageRegion();
        internal uint DocumentNumber, PageNumber, FrameNumber;
    }
}
