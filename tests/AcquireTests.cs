/*
 * These tests put a TWAIN session from TwainTests.Open through acquisitions and check what a
 * Recorder collects: the order of its events, the bitmaps it receives, the XML reports, and the
 * image values read in its During callback while a page is in transfer. Each test sets
 * capabilities such as resolution, pixel type, layout, transfer count and transfer mode before
 * calling AcquireImage. After the scan it checks whether the source is back in the opened state or
 * still enabled. The last test shows that with the source's interface shown, scanning only
 * advances when the host passes window messages to ProcessMessage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Dynamsoft.Common;
using Dynamsoft.TWAIN;
using Dynamsoft.TWAIN.Enums;
using Xunit;

/// <summary>
/// xUnit does not run tests of the same collection in parallel, so these tests do not share the
/// source with other tests in the "twain" collection while they run.
/// </summary>
[Collection("twain")]
public class AcquireTests
{
    /// <summary>
    /// These are the standard Win32 message identifiers that the interface test passes to
    /// ProcessMessage.
    /// </summary>
    const int WM_CLOSE = 0x10, WM_MOUSEMOVE = 0x200, WM_COMMAND = 0x111;

    /// <summary>
    /// Returns the bitmap's raw bytes as locked, Stride times Height, so two pages compare equal
    /// only when their format, size and every row byte match.
    /// </summary>
    static byte[] Pixels(Bitmap bitmap)
    {
        var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
        // Locking in the bitmap's own pixel format copies the memory unconverted.
        BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, bitmap.PixelFormat);
        var bytes = new byte[data.Stride * bitmap.Height];
        Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
        bitmap.UnlockBits(data);
        return bytes;
    }

    [Fact]
    public void AcquireDeliversEachPageWithItsDescription()
    {
        using (var twain = TwainTests.Open())
        {
            twain.Resolution = 150;
            twain.PixelType = TWICapPixelType.TWPT_GRAY;
            twain.SetImageLayout(new Margin(0, 0, 2, 3));
            twain.IfDisableSourceAfterAcquire = true;
            var seen = new System.Collections.Generic.List<string>();
            var recorder = new Recorder();
            // Runs during each transfer and records one comma-separated snapshot of the current
            // page's values, in the order the assertions below expect.
            recorder.During = () => seen.Add(string.Join(",", twain.ImageWidth, twain.ImageLength, twain.ImageXResolution, twain.ImageYResolution,
                twain.ImageBitsPerPixel, (int)twain.ImagePixelType, twain.ImageLayoutPageNumber, twain.ImageLayoutFrameNumber, twain.PendingXFERs, twain.DataSourceStatus));
            Assert.True(twain.AcquireImage(recorder));
            // Three Pre/Post pairs mean three pages came from the source, because no transfer
            // count is set here.
            Assert.Equal("PreAll Pre Post Pre Post Pre Post PostAll UIClose", string.Join(" ", recorder.Events));
            // At 150 dpi, a layout of 2 by 3 gives the asserted 300 by 450 pixel pages, and gray
            // arrives as 8-bit indexed.
            Assert.All(recorder.Pages, p => Assert.Equal(new object[] { 300, 450, PixelFormat.Format8bppIndexed }, new object[] { p.Width, p.Height, p.PixelFormat }));
            // On the first page, PendingXFERs is 2, the pages still to come; on the third page
            // below it has dropped to 0.
            Assert.Equal("300,450,150,150,8,1,1,1,2,TWDSS_ACQUIRING", seen[0]);
            Assert.Equal("300,450,150,150,8,1,3,1,0,TWDSS_ACQUIRING", seen[2]);
            Assert.Equal(TWDataSourceStatus.TWDSS_OPENED, twain.DataSourceStatus);

            // Without disabling after the scan, the source stays enabled until DisableSource is
            // called explicitly.
            twain.IfDisableSourceAfterAcquire = false;
            twain.XferCount = 2;
            twain.PixelType = TWICapPixelType.TWPT_BW;
            recorder = new Recorder();
            twain.AcquireImage(recorder);
            Assert.Equal(2, recorder.Pages.Count);
            Assert.Equal(PixelFormat.Format1bppIndexed, recorder.Pages[0].PixelFormat);
            Assert.Equal(TWDataSourceStatus.TWDSS_ENABLED, twain.DataSourceStatus);
            Assert.True(twain.DisableSource());
            Assert.Equal(TWDataSourceStatus.TWDSS_OPENED, twain.DataSourceStatus);
        }
    }

    [Fact]
    public void RefusedOrFailedTransfersEndTheScan()
    {
        using (var twain = TwainTests.Open())
        {
            twain.IfDisableSourceAfterAcquire = true;
            // Pre returning false ends the scan before the first transfer, and Post returning
            // false ends it after the first page; either way Cancelled, PostAll and UIClose still
            // follow.
            var recorder = new Recorder { Pre = () => false };
            twain.AcquireImage(recorder);
            Assert.Equal("PreAll Pre Cancelled PostAll UIClose", string.Join(" ", recorder.Events));
            recorder = new Recorder { Post = () => false };
            twain.AcquireImage(recorder);
            Assert.Equal("PreAll Pre Post Cancelled PostAll UIClose", string.Join(" ", recorder.Events));
            // At 600 dpi the source reports Error right after Pre, with no Post, and the scan
            // still ends with PostAll and UIClose.
            twain.Resolution = 600;
            recorder = new Recorder();
            twain.AcquireImage(recorder);
            Assert.Equal("PreAll Pre Error PostAll UIClose", string.Join(" ", recorder.Events));
        }
    }

    [Fact]
    public void TheReportIsXmlWithAndWithoutBarcodes()
    {
        using (var twain = TwainTests.Open(1))
        {
            twain.XferCount = 1;
            twain.IfDisableSourceAfterAcquire = true;
            var recorder = new Recorder();
            twain.AcquireImage(recorder);
            var report = new XmlDocument();
            report.LoadXml(recorder.Reports[0]);
            Assert.Equal("100", report.SelectSingleNode("//Image_Resolution/@Angle").Value);
            // With barcodes off, the Annotations text is an empty barcode element carried as
            // escaped text, not as child nodes.
            Assert.Equal("<Extended_Image_Bar_Code></Extended_Image_Bar_Code>", report.SelectSingleNode("//Annotations").InnerText);

            // Changing the query level must not move the capability's default index, so both are
            // checked after the change.
            int defaultIndex = twain.CapDefaultIndex;
            twain.ExtendedImageInfoQueryLevel = 1;
            Assert.Equal(1, twain.ExtendedImageInfoQueryLevel);
            Assert.Equal(defaultIndex, twain.CapDefaultIndex);
            recorder = new Recorder();
            // The barcode and magnetic values are asserted inside During, while the page is in
            // transfer.
            recorder.During = () =>
            {
                Assert.Equal(1, twain.BarcodeCount);
                Assert.Equal("B-0002", twain.GetBarcodeText(0));
                Assert.Equal(50, twain.GetBarcodeInfo(TWEIBarcode.TWEI_BARCODEX, 0));
                Assert.Equal(6, twain.GetBarcodeInfo(TWEIBarcode.TWEI_BARCODETEXTLENGTH, 0));
                Assert.Equal(TWEIMagType.TWMD_MICR, twain.MagType);
                Assert.Equal("C000002A0002C", twain.MagData);
            };
            twain.AcquireImage(recorder);
            report.LoadXml(recorder.Reports[0]);
            var barcodes = new XmlDocument();
            // The Annotations text is itself an XML document, so it is parsed a second time.
            barcodes.LoadXml(report.SelectSingleNode("//Annotations").InnerText);
            Assert.Equal("B-0002", barcodes.SelectSingleNode("//Barcode_Group/BarcodeText").InnerText);
            Assert.Equal("6", barcodes.SelectSingleNode("//Barcode_Group/Barcode_Type/@BarcodeType128").Value);
            Assert.Equal(1, barcodes.SelectNodes("//Barcode_Group").Count);
            Assert.Equal("C000002A0002C", barcodes.SelectSingleNode("//Magnetic_Data").InnerText);
        }
    }

    [Fact]
    public void NativeAndMemoryTransfersDeliverTheSamePagesAndFileTransferIsRefused()
    {
        var pages = new System.Collections.Generic.List<Bitmap>();
        // Each mode gets a fresh session scanning one 3 by 2 page, so the two bitmaps can be
        // compared.
        foreach (TWICapSetupXFer mode in new[] { TWICapSetupXFer.TWSX_NATIVE, TWICapSetupXFer.TWSX_MEMORY })
            using (var twain = TwainTests.Open())
            {
                twain.XferCount = 1;
                twain.SetImageLayout(new Margin(0, 0, 3, 2));
                twain.TransferMode = mode;
                Assert.Equal(mode, twain.TransferMode);
                var recorder = new Recorder();
                twain.AcquireImage(recorder);
                pages.Add(recorder.Pages[0]);
            }
        Assert.Equal(PixelFormat.Format24bppRgb, pages[1].PixelFormat);
        // The memory-transfer page must match the native page byte for byte.
        Assert.Equal(Pixels(pages[0]), Pixels(pages[1]));
        Assert.Equal(0, pages[1].GetPixel(0, 0).R);
        Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), pages[1].GetPixel(100, 20).ToArgb());
        using (var twain = TwainTests.Open())
        {
            // Selecting file transfer throws and leaves the mode at native, but SetFileXFERInfo
            // still records the file name on the engine.
            Assert.Throws<TwainException>(() => twain.TransferMode = TWICapSetupXFer.TWSX_FILE);
            Assert.Equal(TWICapSetupXFer.TWSX_NATIVE, twain.TransferMode);
            Assert.True(twain.SetFileXFERInfo("page.bmp", TWICapFileFormat.TWFF_BMP));
            Assert.Equal("page.bmp", TwainTests.Engine(twain).TransferFileName);
        }
    }

    [Fact]
    public void WithItsInterfaceTheSourceScansWhenTheHostHandsItMessages()
    {
        using (var twain = TwainTests.Open())
        {
            // With the interface shown, AcquireImage returns true at once and records no events
            // until messages arrive.
            twain.IfShowUI = true;
            twain.XferCount = 1;
            twain.SetWindowHandle(new IntPtr(42));
            twain.AlwaysOnTop = true;
            Assert.True(twain.AlwaysOnTop);
            var recorder = new Recorder();
            Assert.True(twain.AcquireImage(recorder));
            Assert.Empty(recorder.Events);
            // A mouse move is not consumed; WM_COMMAND with wParam 1 runs the scan, and WM_CLOSE
            // then closes the interface.
            Assert.False(twain.ProcessMessage(IntPtr.Zero, WM_MOUSEMOVE, IntPtr.Zero, IntPtr.Zero));
            Assert.True(twain.ProcessMessage(IntPtr.Zero, WM_COMMAND, new IntPtr(1), IntPtr.Zero));
            Assert.Equal("PreAll Pre Post PostAll", string.Join(" ", recorder.Events));
            Assert.True(twain.ProcessMessage(IntPtr.Zero, WM_CLOSE, IntPtr.Zero, IntPtr.Zero));
            Assert.Equal("UIClose", recorder.Events.Last());
            Assert.Equal(TWDataSourceStatus.TWDSS_OPENED, twain.DataSourceStatus);

            // EnableSourceUI enables the source without scanning; a later WM_CLOSE returns it to
            // opened and adds a second UIClose.
            Assert.True(twain.EnableSourceUI());
            Assert.Equal(TWDataSourceStatus.TWDSS_ENABLED, twain.DataSourceStatus);
            Assert.True(twain.ProcessMessage(IntPtr.Zero, WM_CLOSE, IntPtr.Zero, IntPtr.Zero));
            Assert.Equal(TWDataSourceStatus.TWDSS_OPENED, twain.DataSourceStatus);
            Assert.Equal(2, recorder.Events.Count(e => e == "UIClose"));
        }
    }
}
