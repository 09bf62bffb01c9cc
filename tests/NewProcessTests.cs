/*
 * Checks the mode in which the scanning engine drives the source manager through a child process.
 * Each test opens a manager in that mode and reads the child `Process` out of the engine's private
 * `dsmProcess` field. It treats the child as alive while its `/proc` entry exists. One test
 * acquires two pages through the child and expects `CloseSourceManager` to end it. The other
 * toggles `ScanInNewProcess` and expects each real switch to end the side in use and close the
 * source.
 */
using System.Diagnostics;
using System.Reflection;
using Dynamsoft.TWAIN;
using Dynamsoft.TWAIN.Enums;
using Xunit;

[Collection("twain")]
public class NewProcessTests
{
    /// <summary>
    /// Returns null once the manager has ended the child, which the first test checks after
    /// closing.
    /// </summary>
    static Process Child(TwainManager twain) => (Process)typeof(App.Scanning.IScannerOperations).GetField("dsmProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TwainTests.Engine(twain));

    /// <summary>
    /// A process id counts as running while `/proc` has a directory for it, so this check works
    /// only where `/proc` exists.
    /// </summary>
    static bool Running(int id) => System.IO.Directory.Exists("/proc/" + id);

    [Fact]
    public void AcquireThroughTheChildProcessThenCloseIt()
    {
        var twain = TwainTests.Open(1, newProcess: true);
        int child = Child(twain).Id;
        Assert.True(Running(child));
        Assert.Equal("Virtual Scanner B", twain.CurrentSourceName);
        twain.Resolution = 50;
        twain.XferCount = 2;
        twain.IfDisableSourceAfterAcquire = true;
        var recorder = new Recorder();
        twain.AcquireImage(recorder);
        Assert.Equal("PreAll Pre Post Pre Post PostAll UIClose", string.Join(" ", recorder.Events));
        Assert.Equal(425, recorder.Pages[1].Width);
        Assert.False(twain.ProcessMessage(System.IntPtr.Zero, 0x111, System.IntPtr.Zero, System.IntPtr.Zero));
        Assert.True(twain.CloseSourceManager());
        Assert.False(Running(child));
        Assert.Null(Child(twain));
    }

    [Fact]
    public void SwitchingTheModeEndsTheSideInUse()
    {
        var twain = TwainTests.Open(0, newProcess: true);
        int child = Child(twain).Id;
        // Setting the mode to the value it already has keeps the same child running and leaves the
        // source open.
        twain.ScanInNewProcess = true;
        Assert.Equal(child, Child(twain).Id);
        Assert.Equal(TWDataSourceStatus.TWDSS_OPENED, twain.DataSourceStatus);
        twain.ScanInNewProcess = false;
        Assert.False(Running(child));
        Assert.Equal(TWDataSourceStatus.TWDSS_CLOSED, twain.DataSourceStatus);
        twain.OpenSourceManager();
        twain.OpenSource();
        twain.ScanInNewProcess = true;
        Assert.Equal(TWDataSourceStatus.TWDSS_CLOSED, twain.DataSourceStatus);
        twain.OpenSourceManager();
        child = Child(twain).Id;
        twain.Dispose();
        Assert.False(Running(child));
    }
}
