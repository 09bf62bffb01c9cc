/*
 * Drives `TwainManager` end to end against two virtual sources, covering source selection, open
 * timeouts, typed and generic capability negotiation, frames, custom source data, logging and
 * disposal. `Open` builds a ready manager in the order the engine needs, and each test then works
 * on that one instance. Calls that fail loudly raise `TwainException`, whose `Code` the tests
 * compare. Calls that fail quietly leave an error code that the tests read by reflection through
 * `Engine`. During acquisition, `Recorder` collects callbacks in order so a test can check the
 * event sequence and the pages received.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Scanning;
using Dynamsoft.Common;
using Dynamsoft.TWAIN;
using Dynamsoft.TWAIN.Enums;
using Dynamsoft.TWAIN.Interface;
using K;
using Xunit;

/// <summary>Records what the engine tells the caller while images come in.</summary>
class Recorder : IAcquireCallback
{
    /// <summary>
    /// Each callback adds its own tag, so a whole acquisition can be compared as one space-joined
    /// string; two pages give `PreAll Pre Post Pre Post PostAll`.
    /// </summary>
    public List<string> Events = new List<string>();
    public List<Bitmap> Pages = new List<Bitmap>();
    public List<string> Reports = new List<string>();
    /// <summary>
    /// What `OnPreTransfer` hands back to the engine; a test can replace it, and the default
    /// accepts every page.
    /// </summary>
    public Func<bool> Pre = () => true;
    public Func<bool> Post = () => true;
    /// <summary>
    /// Runs inside `OnPostTransfer` after the page and its info are stored and before `Post`
    /// decides the return value, so a test can act on the engine while images are still coming in.
    /// </summary>
    public Action During = () => { };
    public void OnPreAllTransfers() => Events.Add("PreAll");
    public bool OnPreTransfer() { Events.Add("Pre"); return Pre(); }
    public bool OnPostTransfer(Bitmap bit, string strInfo) { Events.Add("Post"); Pages.Add(bit); Reports.Add(strInfo); During(); return Post(); }
    public void OnPostAllTransfers() => Events.Add("PostAll");
    public void OnSourceUIClose() => Events.Add("UIClose");
    public void OnTransferCancelled() => Events.Add("Cancelled");
    public void OnTransferError() => Events.Add("Error");
}

[Collection("twain")]
public class TwainTests
{
    /// <summary>
    /// Reads `TwainManager`'s private `scanner` field so tests can check `LastError` after calls
    /// that record an error instead of throwing, such as an unlisted pixel type or log level 5.
    /// </summary>
    internal static IScannerOperations Engine(TwainManager twain) => (IScannerOperations)typeof(TwainManager).GetField("scanner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(twain);

    /// <summary>
    /// The mode is set before the manager opens, because switching it later ends the side in use
    /// and closes the source. The manager must be open before a source is selected, and a source
    /// selected before `OpenSource`, otherwise `TWCC_SEQERROR` is thrown. `IfShowUI` is turned off
    /// so acquisitions run without the source's dialog.
    /// </summary>
    internal static TwainManager Open(int index = 0, bool newProcess = false)
    {
        var twain = new TwainManager("");
        twain.ScanInNewProcess = newProcess;
        twain.OpenSourceManager();
        twain.SelectSourceByIndex(index);
        twain.OpenSource();
        twain.IfShowUI = false;
        return twain;
    }

    /// <summary>
    /// Fails the test unless the action throws `TwainException`, and returns it so the caller can
    /// compare its `Code`.
    /// </summary>
    static TwainException Throws(Action action) => Assert.Throws<TwainException>(action);

    [Fact]
    public void FindingAndOpeningAScanner()
    {
        using (var twain = new TwainManager(""))
        {
            // Before the source manager is open, `OpenSource` is refused with `TWCC_SEQERROR`.
            Assert.Equal(ErrorCode.TWCC_SEQERROR, Throws(() => twain.OpenSource()).Code);
            twain.IfUseTwainDSM = true;
            Assert.True(twain.IfUseTwainDSM);
            Assert.True(twain.OpenSourceManager());
            Assert.Equal(2, twain.SourceCount);
            Assert.Equal("Virtual Scanner A", twain.SourceNameItems(0));
            Assert.Equal("Virtual Scanner B", twain.SourceNameItems(1));
            Assert.Equal("Virtual Scanner A", twain.DefaultSourceName);
            // Only two sources exist, so index 5 is out of range.
            TwainException e = Throws(() => twain.SelectSourceByIndex(5));
            Assert.Equal(ErrorCode.TWERR_INDEX, e.Code);
            Assert.Equal("Index Error", e.Message);
            Assert.True(twain.SelectSourceByIndex(1));
            Assert.True(twain.OpenSource());
            Assert.Equal("Virtual Scanner B", twain.CurrentSourceName);
            Assert.Equal(TWDataSourceStatus.TWDSS_OPENED, twain.DataSourceStatus);
            Assert.True(twain.CloseSource());
            Assert.Equal(TWDataSourceStatus.TWDSS_CLOSED, twain.DataSourceStatus);
            // The parameterless `SelectSource` is expected to leave the default source selected,
            // as the name read after opening shows.
            Assert.True(twain.SelectSource());
            twain.OpenSource();
            Assert.Equal("Virtual Scanner A", twain.CurrentSourceName);
            // Closing the manager also closes the open source.
            Assert.True(twain.CloseSourceManager());
            Assert.Equal(TWDataSourceStatus.TWDSS_CLOSED, twain.DataSourceStatus);
        }
    }

    [Fact]
    public void OpenSourceWaitsNoLongerThanTheTimeout()
    {
        using (var twain = new TwainManager(""))
        {
            twain.OpenSourceManager();
            twain.SelectSourceByIndex(1);
            // With a 100 ms limit the open must give up with `TWERR_OPERATION_TIMEOUT`, and the
            // 350 ms stopwatch bound checks that it returned near the limit rather than later.
            twain.SetOpenSourceTimeout(100);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.Equal(ErrorCode.TWERR_OPERATION_TIMEOUT, Throws(() => twain.OpenSource()).Code);
            Assert.True(watch.ElapsedMilliseconds < 350);
            // The same source opens under a 5000 ms limit, so the earlier failure came from the
            // limit.
            twain.SetOpenSourceTimeout(5000);
            Assert.True(twain.OpenSource());
            Assert.True(twain.CloseSourceManager());
        }
    }

    [Fact]
    public void TypedCapabilitiesReadBackWhatTheSourceHolds()
    {
        using (var twain = Open(1))
        {
            twain.Resolution = 200;
            Assert.Equal(200, twain.Resolution);
            twain.PixelType = TWICapPixelType.TWPT_BW;
            Assert.Equal(TWICapPixelType.TWPT_BW, twain.PixelType);
            // `BitDepth` follows `PixelType`: black and white reads back as 1 bit, gray as 8.
            Assert.Equal(1, twain.BitDepth);
            twain.PixelType = TWICapPixelType.TWPT_GRAY;
            Assert.Equal(8, twain.BitDepth);
            twain.Brightness = 100;
            twain.Contrast = -50;
            Assert.Equal(100, twain.Brightness);
            Assert.Equal(-50, twain.Contrast);
            twain.Unit = TWICapUNits.TWUN_CENTIMETERS;
            Assert.Equal(TWICapUNits.TWUN_CENTIMETERS, twain.Unit);
            twain.XferCount = 2;
            Assert.Equal(2, twain.XferCount);
            twain.PageSize = 1;
            Assert.Equal(1, twain.PageSize);
            twain.PixelFlavor = TWICapPixelFlavor.TWPF_VANILLA;
            Assert.Equal(TWICapPixelFlavor.TWPF_VANILLA, twain.PixelFlavor);
            // The second source reports one-pass duplex and accepts `IfDuplexEnabled`, whereas the
            // first source refuses it with `TWCC_CAPUNSUPPORTED` in the next test.
            Assert.Equal(TWICapDuplex.TWDX_1PASSDUPLEX, twain.Duplex);
            twain.IfDuplexEnabled = true;
            Assert.True(twain.IfDuplexEnabled);
            // Each flag is set to true and then to false, so a read-back cannot pass just because
            // the source already held one value.
            foreach (bool value in new[] { true, false })
            {
                twain.IfAutoBright = value;
                twain.IfAutoScan = value;
                twain.IfAutoFeed = value;
                twain.IfShowIndicator = value;
                twain.IfFeederEnabled = value;
                Assert.Equal(value, twain.IfAutoBright);
                Assert.Equal(value, twain.IfAutoScan);
                Assert.Equal(value, twain.IfAutoFeed);
                Assert.Equal(value, twain.IfShowIndicator);
                Assert.Equal(value, twain.IfFeederEnabled);
            }
            Assert.True(twain.IfUIControllable && twain.IfDeviceOnline && twain.IfPaperDetectable && twain.IfFeederLoaded);
            // The loop ends with the feeder off, so `FeedPage` fails with `TWCC_BADVALUE`; once
            // the feeder is enabled, feeding and rewinding succeed.
            Assert.Equal(ErrorCode.TWCC_BADVALUE, Throws(() => twain.FeedPage()).Code);
            twain.IfFeederEnabled = true;
            Assert.True(twain.FeedPage());
            Assert.True(twain.RewindPage());
        }
    }

    [Fact]
    public void RefusedCapabilitiesEndAsEachPropertySays()
    {
        using (var twain = Open())
        {
            // Refusals end differently per property: `Resolution` and `XferCount` throw, while
            // `PixelType` only records `TWCC_BADVALUE` in `LastError` and keeps RGB.
            Assert.Equal(ErrorCode.TWCC_BADVALUE, Throws(() => twain.Resolution = 1234).Code);
            Assert.Equal(ErrorCode.TWCC_BADVALUE, Throws(() => twain.XferCount = 0).Code);
            twain.PixelType = (TWICapPixelType)7;
            Assert.Equal(ErrorCode.TWCC_BADVALUE, Engine(twain).LastError);
            Assert.Equal(TWICapPixelType.TWPT_RGB, twain.PixelType);
            Assert.Equal(ErrorCode.TWCC_CAPUNSUPPORTED, Throws(() => twain.IfDuplexEnabled = true).Code);
            // With the source closed, getters return 0 or false and record `TWCC_SEQERROR`, while
            // a setter such as `BitDepth` throws it.
            twain.CloseSource();
            Assert.Equal(0, twain.PageSize);
            Assert.Equal(0, twain.Resolution);
            Assert.False(twain.IfFeederEnabled);
            Assert.Equal(ErrorCode.TWCC_SEQERROR, Engine(twain).LastError);
            Assert.Equal(ErrorCode.TWCC_SEQERROR, Throws(() => twain.BitDepth = 8).Code);
        }
    }

    [Fact]
    public void GenericNegotiationOfEnumerationsRangesOneValuesAndArrays()
    {
        using (var twain = Open())
        {
            // Generic negotiation picks a capability, calls `CapGet`, then reads the returned
            // container through `CapType`, `CapNumItems`, indexes and values. To change it, set
            // those members and call `CapSet` on the same capability.
            twain.Capability = TWCapability.ICAP_PIXELTYPE;
            Assert.True(twain.CapGet());
            Assert.Equal(TWCapType.TWON_ENUMERATION, twain.CapType);
            Assert.Equal(TWCapValueType.TWTY_UINT16, twain.CapValueType);
            Assert.Equal(3, twain.CapNumItems);
            // Pixel type comes as three items where item 1 holds value 1, and current and default
            // both sit at index 2 with value 2. Moving the current index to 1 and calling `CapSet`
            // selects gray.
            Assert.Equal(1, twain.GetCapItems(1));
            Assert.Equal(2, twain.CapCurrentIndex);
            Assert.Equal(2, twain.CapDefaultIndex);
            Assert.Equal(2, twain.CapValue);
            twain.CapCurrentIndex = 1;
            Assert.True(twain.CapSet());
            Assert.Equal(TWICapPixelType.TWPT_GRAY, twain.PixelType);
            twain.Capability = TWCapability.ICAP_PIXELTYPE;
            // `CapReset` puts pixel type back to its default, RGB.
            Assert.True(twain.CapReset());
            Assert.Equal(TWICapPixelType.TWPT_RGB, twain.PixelType);
            // An item index past the end returns 0 and records `TWERR_INDEX` instead of throwing.
            Assert.Equal(0, twain.GetCapItems(99));
            Assert.Equal(ErrorCode.TWERR_INDEX, Engine(twain).LastError);

            twain.Capability = TWCapability.ICAP_XRESOLUTION;
            twain.CapGet();
            Assert.Equal(TWCapType.TWON_RANGE, twain.CapType);
            // Resolution is a range from 50 to 600 in steps of 50, with current and default at
            // 100. A current value of 300 lies on a step (50 + 5 × 50), so `Resolution` reads it
            // back.
            Assert.Equal(new[] { 50.0, 600, 50, 100, 100 }, new[] { twain.CapMinValue, twain.CapMaxValue, twain.CapStepSize, twain.CapCurrentValue, twain.CapDefaultValue });
            twain.CapCurrentValue = 300;
            twain.CapSet();
            Assert.Equal(300, twain.Resolution);

            twain.Capability = TWCapability.CAP_XFERCOUNT;
            // Changing `CapType` to one-value before `CapSet` sends a single value instead of the
            // container last read. `CapGetCurrent` then returns 3, and `CapGetDefault` returns the
            // default of -1.
            twain.CapType = TWCapType.TWON_ONEVALUE;
            twain.CapValue = 3;
            twain.CapSet();
            twain.CapGetCurrent();
            Assert.Equal(3, twain.CapValue);
            twain.CapGetDefault();
            Assert.Equal(-1, twain.CapValue);

            twain.Capability = TWCapability.ICAP_HALFTONES;
            twain.CapGet();
            // String-valued capabilities go through `GetCapItemsString` and `CapValueString`
            // instead of the numeric members.
            Assert.Equal("Bayer", twain.GetCapItemsString(1));
            Assert.Equal("None", twain.CapValueString);
            twain.CapType = TWCapType.TWON_ONEVALUE;
            twain.CapValueString = "Spiral";
            twain.CapSet();
            twain.CapGetCurrent();
            Assert.Equal("Spiral", twain.CapValueString);

            twain.Capability = TWCapability.CAP_SUPPORTEDCAPS;
            twain.CapGet();
            // The list of supported capabilities arrives as an array with more than 20 entries.
            Assert.Equal(TWCapType.TWON_ARRAY, twain.CapType);
            Assert.True(twain.CapNumItems > 20);

            twain.Capability = TWCapability.CAP_DEVICEONLINE;
            // `CapIfSupported` asks about one operation for the chosen capability: device-online
            // can be read but not set, and this source cannot even read duplex-enabled.
            Assert.True(twain.CapIfSupported(TWQC.TWQC_GET));
            Assert.False(twain.CapIfSupported(TWQC.TWQC_SET));
            twain.Capability = TWCapability.CAP_DUPLEXENABLED;
            Assert.False(twain.CapIfSupported(TWQC.TWQC_GET));
        }
    }

    [Fact]
    public void FramesAndImageLayout()
    {
        using (var twain = Open())
        {
            // The default frame runs from 0,0 to 8.5,11.
            twain.Capability = TWCapability.ICAP_FRAMES;
            twain.CapGet();
            Margin frame = twain.CapGetFrame(0);
            Assert.Equal(new[] { 0f, 0, 8.5f, 11 }, new[] { frame.Left, frame.Top, frame.Right, frame.Bottom });
            // `CapSetFrame` fills entries of the container read by `CapGet`, and `CapNumItems` of
            // 2 makes `CapSet` send both. The read-back shows two frames, and the image layout
            // follows frame 0, whose right edge is 4.
            twain.CapSetFrame(1, new Margin(1, 1, 5, 6));
            twain.CapSetFrame(0, new Margin(0.5f, 1, 4, 5));
            twain.CapNumItems = 2;
            twain.CapSet();
            twain.CapGet();
            Assert.Equal(2, twain.CapNumItems);
            Assert.Equal(6, twain.CapGetFrame(1).Bottom);
            Assert.Equal(4, twain.GetImageLayout().Right);

            // `SetImageLayout` sets the area directly. A 20 by 20 layout lies beyond the default
            // 8.5 by 11 and is refused with `TWCC_BADVALUE`, and `ResetImageLayout` brings back
            // the default bottom of 11.
            Assert.True(twain.SetImageLayout(new Margin(1, 2, 4, 6)));
            Margin layout = twain.GetImageLayout();
            Assert.Equal(new[] { 1f, 2, 4, 6 }, new[] { layout.Left, layout.Top, layout.Right, layout.Bottom });
            Assert.Equal(8.5f, twain.GetDefaultImageLayout().Right);
            Assert.Equal(ErrorCode.TWCC_BADVALUE, Throws(() => twain.SetImageLayout(new Margin(0, 0, 20, 20))).Code);
            Assert.True(twain.ResetImageLayout());
            Assert.Equal(11, twain.GetImageLayout().Bottom);
        }
    }

    [Fact]
    public void CustomSourceDataBringsSettingsBack()
    {
        using (var twain = Open())
        {
            // Saved custom data captures resolution 100 and a layout ending at 3. Loading it from
            // the byte array or from the file undoes the later change to 300 and the layout reset.
            twain.SetImageLayout(new Margin(1, 1, 3, 3));
            Assert.True(twain.SaveCustomDSDataEx(out byte[] data));
            string file = Path.GetTempFileName();
            Assert.True(twain.SaveCustomDSData(file));
            twain.Resolution = 300;
            twain.ResetImageLayout();
            Assert.True(twain.LoadCustomDSDataEx(data));
            Assert.Equal(100, twain.Resolution);
            Assert.Equal(3, twain.GetImageLayout().Right);
            twain.Resolution = 300;
            Assert.True(twain.LoadCustomDSData(file));
            Assert.Equal(100, twain.Resolution);
            // Three arbitrary bytes are not accepted as custom data and are refused with
            // `TWCC_BADVALUE`.
            Assert.Equal(ErrorCode.TWCC_BADVALUE, Throws(() => twain.LoadCustomDSDataEx(new byte[] { 1, 2, 3 })).Code);
        }
    }

    [Fact]
    public void IdentityAndLogging()
    {
        // Starting without a log file lets the check below prove that level 0 writes nothing.
        File.Delete(Logger.LogFile);
        using (var twain = new TwainManager(""))
        {
            twain.Manufacturer = "Maker";
            twain.ProductFamily = "Family";
            twain.ProductName = "Product";
            twain.VersionInfo = "1.2";
            Assert.Equal(new[] { "Maker", "Family", "Product", "1.2" }, new[] { twain.Manufacturer, twain.ProductFamily, twain.ProductName, twain.VersionInfo });
            twain.LogLevel = 0;
            twain.OpenSourceManager();
            Assert.False(File.Exists(Logger.LogFile));
            // 5 is out of range: the setter records `TWERR_VALUE` and keeps level 0 rather than
            // throwing.
            twain.LogLevel = 5;
            Assert.Equal(ErrorCode.TWERR_VALUE, Engine(twain).LastError);
            Assert.Equal(0, twain.LogLevel);
            // Once logging is on when the manager opens, the identity set above reaches the log as
            // a tab-separated line. The failed index lookup at level 1 adds an error entry.
            twain.LogLevel = 2;
            twain.CloseSourceManager();
            twain.OpenSourceManager();
            twain.LogLevel = 1;
            Assert.Throws<TwainException>(() => twain.SelectSourceByIndex(9));
            twain.LogLevel = 0;
            string log = File.ReadAllText(Logger.LogFile);
            Assert.Contains("\tMaker\tFamily\tProduct\t1.2", log);
            Assert.Contains("Error TWERR_INDEX", log);
        }
    }

    [Fact]
    public void DisposeClosesWhatIsOpen()
    {
        // `Dispose` on an open manager closes both the source and the manager, so later calls such
        // as `SourceCount` throw `TWCC_SEQERROR`.
        var twain = Open();
        twain.Dispose();
        Assert.Equal(TWDataSourceStatus.TWDSS_CLOSED, twain.DataSourceStatus);
        Assert.Equal(ErrorCode.TWCC_SEQERROR, Throws(() => { var c = twain.SourceCount; }).Code);
    }
}
