/*
 * Wraps a single ScannerCore in a COM-visible public class, and most members turn a property read,
 * property write or method call into one call on that object. Most members first reset the
 * scanner's last error to Succeed, then delegate. If the call throws, they record the exception on
 * the scanner and throw the exception that CreateException builds. The constructor pairs each
 * instance with a LicenseChecker and registers it in a static list. Dispose undoes both. The
 * license result is consulted in two places: when a source is enabled for acquisition, and when
 * the transfer mode is set to file. Window messages, the window handle and the out-of-process
 * scanning switch go straight to the scanner without the error-reset wrapper.
 */
namespace Dynamsoft.TWAIN
{
    using App.Scanning;
    using Dynamsoft.Common;
    using Dynamsoft.TWAIN;
    using Dynamsoft.TWAIN.Enums;
    using Dynamsoft.TWAIN.Interface;
    using K;
    using Resources;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid and ProgId give the class a fixed COM registration identity, so changing either
    /// breaks existing COM registrations and clients that look the class up by them.
    /// ClassInterfaceType.None means no class interface is generated for COM, so COM clients see
    /// only interfaces the class implements. ToolboxBitmap resolves the "toolbox.bmp" resource
    /// relative to the ToolboxBitmapHost type and only affects the designer toolbox icon.
    /// </summary>
    [ToolboxBitmap(typeof(ToolboxBitmapHost), "toolbox.bmp"), Guid("9EDBCC62-48FB-4874-99AC-4F54B3D864D8"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("DynamicDotNetTWAINSDK.DynamicDotNetTwain")]
    public sealed class TwainManager : IDisposable
    {
        /// <summary>
        /// Per-instance flag read and written only by the LogLevel setter. It decides whether that
        /// setter writes the version line to the log on its next call.
        /// </summary>
        private bool versionLogged;
        /// <summary>
        /// Built from the license string passed to the constructor. Its A() result feeds
        /// SetLicensed in StartSource and gates the file transfer mode in the TransferMode setter.
        /// Dispose disposes it, but the field is not cleared afterwards.
        /// </summary>
        private LicenseChecker licenseChecker;
        /// <summary>
        /// Holds all scanner state, including the last error that the wrapper pattern resets,
        /// records and turns into exceptions. Many calls go through an IScannerOperations cast, so
        /// those members are reached through that interface rather than through ScannerCore's own
        /// surface.
        /// </summary>
        private ScannerCore scanner;
        /// <summary>
        /// Static list shared by every TwainManager in the AppDomain. Each instance is added in the
        /// constructor and removed in Dispose. Because the list keeps a strong reference, an
        /// instance that is never disposed stays reachable for the lifetime of the AppDomain. All
        /// access to the list is wrapped in a lock on instancesLock.
        /// </summary>
        private static ArrayList instances = new ArrayList();
        /// <summary>
        /// Dedicated lock object for the instances list, so adds and removes from different threads
        /// do not interleave on the non-thread-safe ArrayList.
        /// </summary>
        private static object instancesLock = new object();

        /// <summary>
        /// The license checker is built first, then the scanner, and only then is the instance
        /// registered. If either constructor throws, the object never reaches the static list, so a
        /// failed construction leaves nothing to remove. The license string is only stored here; it
        /// is evaluated later through A().
        /// </summary>
        public TwainManager(string strLicense)
        {
            this.licenseChecker = new LicenseChecker(strLicense);
            this.scanner = new ScannerCore();
            lock (instancesLock)
            {
                instances.Add(this);
            }
        }

        /// <summary>
        /// Alias for EnableSource with the same callback handling, license step and exception
        /// behaviour, so any change to acquisition start belongs in EnableSource.
        /// </summary>
        public bool AcquireImage(IAcquireCallback callback)
        {
            return this.EnableSource(callback);
        }

        /// <summary>
        /// Every public member follows the same pattern. It first clears the last error to Succeed,
        /// so a stale error from an earlier call is never reported. On failure it records the
        /// exception and rethrows the exception that CreateException() builds from that recorded error. Members
        /// that skip the rethrow are marked where they occur.
        /// </summary>
        public bool CapGet()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                // CapGet, CapGetCurrent, CapGetDefault, CapReset and CapSet take no arguments.
                // Whatever they act on comes from state already held in scanner, so the members
                // that fill that state must be called before them.
                return ((IScannerOperations)this.scanner).CapGet();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool CapGetCurrent()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).CapGetCurrent();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool CapGetDefault()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).CapGetDefault();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Reads the four edges of the frame at iIndex with one scanner call each, in the order
        /// left, top, right, bottom, and packs them into a Margin. The int index is narrowed to
        /// short, so in the default unchecked context an index of 65537 reaches the scanner as 1.
        /// If any of the four calls throws, no Margin is returned; the wrapper records the error
        /// and throws.
        /// </summary>
        public Margin CapGetFrame(int iIndex)
        {
            float left = 0f;
            float top = 0f;
            float right = 0f;
            float bottom = 0f;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                // The locals start at 0f because they are passed by ref. If a Get call leaves its
                // ref untouched without throwing, that edge comes back as 0.
                this.scanner.GetRegionLeft((short) iIndex, ref left);
                this.scanner.GetRegionTop((short) iIndex, ref top);
                this.scanner.GetRegionRight((short) iIndex, ref right);
                this.scanner.GetRegionBottom((short) iIndex, ref bottom);
                return new Margin(left, top, right, bottom);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// The TWQC value is passed as its underlying number cast to uint, so an undefined enum
        /// value still reaches the scanner as that number.
        /// </summary>
        public bool CapIfSupported(TWQC enumMessageType)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).CapIfSupported((uint) enumMessageType);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool CapReset()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).CapReset();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool CapSet()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).CapSet();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Counterpart of CapGetFrame: the same short narrowing of the index applies, and the
        /// Margin's edges are passed in the order left, top, right, bottom. The boolean result
        /// comes straight from SetImageRegion.
        /// </summary>
        public bool CapSetFrame(int iIndex, Margin margin)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return this.scanner.SetImageRegion((short) iIndex, margin.Left, margin.Top, margin.Right, margin.Bottom);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Delegates the close and returns the scanner's result unchanged. A false result is
        /// returned rather than turned into an exception.
        /// </summary>
        public bool CloseSource()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).CloseSource();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// SetDsmProcess(false) runs only after CloseSourceManager returns without throwing, and it
        /// runs whether that call returned true or false. The ScanInNewProcess setter uses the same
        /// SetDsmProcess(false) call when it switches scanning back in-process.
        /// </summary>
        public bool CloseSourceManager()
        {
            bool flag = false;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                flag = ((IScannerOperations)this.scanner).CloseSourceManager();
                ((IScannerOperations)this.scanner).SetDsmProcess(false);
                return flag;
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool DisableSource()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).DisableSource();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// The callback is stored on the scanner before StartSource runs, so it is already in place
        /// when the source is enabled. The last-error reset here also covers StartSource, which
        /// does not reset it itself.
        /// </summary>
        public bool EnableSource(IAcquireCallback callback)
        {
            bool flag = false;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                this.scanner.SetCallback(callback);
                // A false result is turned into an exception inside the try. The catch below
                // catches it, records it, and throws a second exception built by CreateException.
                // So the caller receives the catch block's exception, and this method returns only
                // true.
                if (!(flag = this.StartSource()))
                {
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return flag;
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Evaluates the license through A() and hands the result to the scanner with SetLicensed.
        /// It then calls EnableSource on the scanner unconditionally. Whatever differs between
        /// licensed and unlicensed runs happens inside the scanner. Failures are recorded and
        /// rethrown here, and EnableSource then records and rethrows them again.
        /// </summary>
        private bool StartSource()
        {
            bool flag = false;
            try
            {
                flag = this.licenseChecker.A();
                ((IScannerOperations)this.scanner).SetLicensed(flag);
                return ((IScannerOperations)this.scanner).EnableSource();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// FeedPage and RewindPage delegate directly and return the scanner's boolean without
        /// converting false into an exception.
        /// </summary>
        public bool FeedPage()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return this.scanner.FeedPage();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Same shape as EnableSource: a false result from the scanner is thrown, caught by the
        /// local catch, recorded, and replaced by a newly created exception. A caller therefore
        /// sees either true or an exception, never false.
        /// </summary>
        public bool OpenSource()
        {
            bool flag = false;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                if (!(flag = ((IScannerOperations)this.scanner).OpenSource()))
                {
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return flag;
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Does not reset the last error before delegating. After a successful call, an error
        /// recorded by an earlier member is still what the scanner reports.
        /// </summary>
        public void SetOpenSourceTimeout(int iMilliseconds)
        {
            try
            {
                this.scanner.SetOpenSourceTimeout(iMilliseconds);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Returns the scanner's result unchanged. Unlike OpenSource, a false result is not
        /// converted into an exception.
        /// </summary>
        public bool OpenSourceManager()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).OpenSourceManager();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Delegates the reset. GetImageLayout reads the layout afterwards and
        /// GetDefaultImageLayout reads the defaults.
        /// </summary>
        public bool ResetImageLayout()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).ResetImageLayout();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool RewindPage()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return this.scanner.RewindPage();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// SelectSource takes no index. SelectSourceByIndex takes an int, whereas SourceNameItems
        /// takes a short, so the two index parameters do not share a type.
        /// </summary>
        public bool SelectSource()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).SelectSource();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool SelectSourceByIndex(int iIndex)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).SelectSourceByIndex(iIndex);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// The file name reaches the scanner through an explicit conversion to FileNameValue, and
        /// the format enum is passed as its number cast to ushort. This only stores transfer
        /// information; choosing the file transfer mode itself goes through the TransferMode
        /// setter, which adds a license check.
        /// </summary>
        public bool SetFileXFERInfo(string strFileName, TWICapFileFormat enumFileFormat)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).SetFileTransferInfo((FileNameValue)strFileName, (ushort)enumFileFormat);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Passes the Margin's four edges to SetImageLayout in the order left, top, right, bottom
        /// and returns the scanner's boolean.
        /// </summary>
        public bool SetImageLayout(Margin margin)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return this.scanner.SetImageLayout(margin.Left, margin.Top, margin.Right, margin.Bottom);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Loads custom data from a file path. LoadCustomDSDataEx takes the same data as a byte
        /// array through SetCustomData.
        /// </summary>
        public bool LoadCustomDSData(string strFileName)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).LoadCustomData(strFileName);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        public bool LoadCustomDSDataEx(byte[] bytData)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).SetCustomData(bytData);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Writes the custom data to a file. SaveCustomDSDataEx returns the same data as bytes
        /// through an out parameter.
        /// </summary>
        public bool SaveCustomDSData(string strSaveFileName)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return this.scanner.SaveCustomData(strSaveFileName);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// C# requires an out parameter to be assigned on every normal return. The empty array
        /// satisfies that before the try, and GetCustomData's own out argument then replaces it.
        /// </summary>
        public bool SaveCustomDSDataEx(out byte[] bytData)
        {
            bytData = new byte[0];
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).GetCustomData(out bytData);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Reads the four edges through out parameters and builds the Margin after the try. The
        /// Margin is therefore built only when GetDefaultImageLayout returns normally; a throw is
        /// recorded and rethrown first.
        /// </summary>
        public Margin GetDefaultImageLayout()
        {
            float left = 0f;
            float top = 0f;
            float right = 0f;
            float bottom = 0f;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                this.scanner.GetDefaultImageLayout(out left, out top, out right, out bottom);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
            return new Margin(left, top, right, bottom);
        }

        /// <summary>
        /// Same shape as GetDefaultImageLayout, but it reads the current layout that SetImageLayout
        /// and ResetImageLayout change.
        /// </summary>
        public Margin GetImageLayout()
        {
            float left = 0f;
            float top = 0f;
            float right = 0f;
            float bottom = 0f;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                this.scanner.GetImageLayout(out left, out top, out right, out bottom);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
            return new Margin(left, top, right, bottom);
        }

        /// <summary>
        /// Takes a short index and returns the name from GetSourceName; SourceCount reads the
        /// number of sources from the same scanner.
        /// </summary>
        public string SourceNameItems(short sIndex)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).GetSourceName(sIndex);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// BitDepth reads through a ref local initialised to 0 and writes with SetBitDepth. Both
        /// directions record failures and throw the created exception.
        /// </summary>
        public short BitDepth
        {
            get
            {
                short num = 0;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetBitDepth(ref num);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return num;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetBitDepth(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public float Brightness
        {
            get
            {
                float num = 0f;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetBrightness(ref num);
                    return num;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            // This setter records a failure but discards the exception that CreateException
            // builds. A failed brightness write therefore returns normally, and only the last
            // error shows that it failed. The Brightness getter still throws.
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetBrightness(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The getter casts the scanner's GetCapability result to TWCapability. The setter hands
        /// the value to SelectCapability. Both record and throw on failure.
        /// </summary>
        public TWCapability Capability
        {
            get
            {
                TWCapability capability = TWCapability.CAP_NONE;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    capability = (TWCapability) ((IScannerOperations)this.scanner).GetCapability();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return capability;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    ((IScannerOperations)this.scanner).SelectCapability(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// CapCurrentIndex, CapCurrentValue, CapDefaultIndex and CapDefaultValue each forward to
        /// one scanner getter or setter of the same meaning. The two default properties have no
        /// setter.
        /// </summary>
        public int CapCurrentIndex
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetCurrentIndex();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetCurrentIndex(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public double CapCurrentValue
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetCurrentValue();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetCurrentValue(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public int CapDefaultIndex
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetDefaultIndex();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public double CapDefaultValue
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetDefaultValue();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Reads the value at iIndex through a ref local starting at 0.0 and returns it after the
        /// try. If GetDoubleValue neither throws nor writes the ref, the caller gets 0.0.
        /// </summary>
        public double GetCapItems(int iIndex)
        {
            double num = 0.0;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                this.scanner.GetDoubleValue(iIndex, ref num);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
            return num;
        }

        /// <summary>
        /// Records a failure but discards the exception that CreateException builds. Because flag
        /// starts false, a throwing SetDoubleValue makes this method return false with the last
        /// error set. Callers must check that last error to tell a failed write from a rejected
        /// one.
        /// </summary>
        public bool SetCapItems(int iIndex, double dbValue)
        {
            bool flag = false;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                flag = this.scanner.SetDoubleValue(iIndex, dbValue);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                ((IScannerOperations)this.scanner).CreateException();
            }
            return flag;
        }

        /// <summary>
        /// The local starts with StringTable.Bf() and is passed by ref. If GetStringValue returns
        /// without writing it, that initial string is what the caller receives.
        /// </summary>
        public string GetCapItemsString(int iIndex)
        {
            string str = StringTable.Bf();
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                this.scanner.GetStringValue(iIndex, ref str);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
            return str;
        }

        /// <summary>
        /// Forwards the index and string and returns the scanner's boolean. Unlike SetCapItems,
        /// this member rethrows on failure.
        /// </summary>
        public bool SetCapItemsString(int iIndex, string strValue)
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return this.scanner.SetStringValue(iIndex, strValue);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// CapMaxValue, CapMinValue and CapStepSize forward to the matching scanner getters and
        /// setters and rethrow on failure.
        /// </summary>
        public double CapMaxValue
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetMaxValue();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetMaxValue(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public double CapMinValue
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetMinValue();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetMinValue(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The getter returns GetItemCount and the setter passes the count to SetItemCount through
        /// IScannerOperations. Both rethrow on failure.
        /// </summary>
        public int CapNumItems
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return ((IScannerOperations)this.scanner).GetItemCount();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    ((IScannerOperations)this.scanner).SetItemCount(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public double CapStepSize
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetStepSize();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetStepSize(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The getter starts from TWON_NONE and returns whatever GetCapType produced. The setter
        /// goes through IScannerOperations.SetCapType.
        /// </summary>
        public TWCapType CapType
        {
            get
            {
                TWCapType capType = TWCapType.TWON_NONE;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    capType = this.scanner.GetCapType();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return capType;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    ((IScannerOperations)this.scanner).SetCapType(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// ItemType is stored as a ushort, so both directions cast. A number with no named
        /// TWCapValueType member still round-trips unchanged as its number.
        /// </summary>
        public TWCapValueType CapValueType
        {
            get
            {
                ushort capValueType = 0;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    capValueType = this.scanner.ItemType;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return (TWCapValueType) capValueType;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.ItemType = (ushort) value;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// CapValue and CapValueString expose the same scanner value as a double and as a string
        /// through separate scanner calls.
        /// </summary>
        public double CapValue
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetCapValue();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetCapValue(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public string CapValueString
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetCapValueString();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetCapValueString(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Contrast reads through a ref local starting at 0f and returns after the try; the setter
        /// rethrows. This differs from the Brightness setter, which does not rethrow.
        /// </summary>
        public float Contrast
        {
            get
            {
                float num = 0f;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetContrast(ref num);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return num;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetContrast(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Read-only; returns GetCurrentSourceName unchanged and rethrows on failure.
        /// </summary>
        public string CurrentSourceName
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetCurrentSourceName();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Starts from TWDSS_CLOSED and returns the scanner's status once GetSourceStatus returns
        /// normally.
        /// </summary>
        public TWDataSourceStatus DataSourceStatus
        {
            get
            {
                TWDataSourceStatus status = TWDataSourceStatus.TWDSS_CLOSED;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    status = this.scanner.GetSourceStatus();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return status;
            }
        }

        /// <summary>
        /// On failure this getter does not throw the created exception. It records the error and
        /// returns the result of a second GetDefaultSourceName call. If that second call throws,
        /// its exception leaves the getter without being recorded.
        /// </summary>
        public string DefaultSourceName
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return ((IScannerOperations)this.scanner).GetDefaultSourceName();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    return ((IScannerOperations)this.scanner).GetDefaultSourceName();
                }
            }
        }

        /// <summary>
        /// The duplex value is read into an int and cast to TWICapDuplex, so an unnamed number from
        /// the scanner passes through as that number. Read-only.
        /// </summary>
        public TWICapDuplex Duplex
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    int pCapData = 0;
                    this.scanner.GetDuplex(ref pCapData);
                    return (TWICapDuplex) pCapData;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// IfAutoBright reads and writes auto brightness. Both directions rethrow.
        /// </summary>
        public bool IfAutoBright
        {
            get
            {
                bool pBoolean = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetAutoBrightness(ref pBoolean);
                    return pBoolean;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetAutoBrightness(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The getter returns the value written into the ref local by GetAutoFeed; both directions
        /// rethrow on failure.
        /// </summary>
        public bool IfAutoFeed
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetAutoFeed(ref flag);
                    return flag;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetAutoFeed(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public bool IfAutoScan
        {
            get
            {
                bool pBoolean = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetAutoScan(ref pBoolean);
                    return pBoolean;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            // The IfAutoScan setter records a failure but discards the created exception, so a
            // failed write returns normally. The getter above rethrows.
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetAutoScan(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Read-only; reports the flag written by GetDeviceOnline and rethrows on failure.
        /// </summary>
        public bool IfDeviceOnline
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetDeviceOnline(ref flag);
                    return flag;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Reads and writes the scanner's disable-after-acquire setting directly; both directions
        /// rethrow.
        /// </summary>
        public bool IfDisableSourceAfterAcquire
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetDisableSourceAfterAcquire();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetDisableSourceAfterAcquire(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// IfDuplexEnabled rethrows in both directions, unlike the IfFeederEnabled setter below.
        /// </summary>
        public bool IfDuplexEnabled
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetDuplexEnabled(ref flag);
                    return flag;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetDuplexEnabled(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public bool IfFeederEnabled
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetFeederEnabled(ref flag);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
                // A failed read here is recorded but not thrown, because the result of CreateException() is
                // discarded. The caller receives false and must check the last error to tell
                // failure from "disabled".
                return flag;
            }
            // Like the getter, this setter records a failure without throwing the created
            // exception, so a failed write returns normally and is visible only through the last
            // error.
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetFeederEnabled(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// IfFeederLoaded and IfPaperDetectable are read-only flags read through ref locals
        /// starting false; both rethrow on failure.
        /// </summary>
        public bool IfFeederLoaded
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetFeederLoaded(ref flag);
                    return flag;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Reads and writes the scanner's modal UI setting directly; both directions rethrow.
        /// </summary>
        public bool IfModalUI
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetModalUI();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetModalUI(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public bool IfPaperDetectable
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetPaperDetectable(ref flag);
                    return flag;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The getter returns the flag after the try, starting from false. The setter passes the
        /// value to SetIndicators; both rethrow.
        /// </summary>
        public bool IfShowIndicator
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetIndicators(ref flag);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return flag;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetIndicators(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public bool IfShowUI
        {
            // This getter records a failure but does not throw the created exception, so it
            // returns false with the last error set when GetShowUI throws.
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    flag = this.scanner.GetShowUI();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
                return flag;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetShowUI(value);
                }
                catch (Exception exception)
                {
                    value = this.scanner.GetShowUI();
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Read-only flag filled by GetUiControllable through a ref local that starts false.
        /// </summary>
        public bool IfUIControllable
        {
            get
            {
                bool flag = false;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetUiControllable(ref flag);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return flag;
            }
        }

        /// <summary>
        /// This read-only property and those down to ImageYResolution report values from the
        /// scanner's image information. Each one forwards a single scanner getter and rethrows on
        /// failure.
        /// </summary>
        public int ImageBitsPerPixel
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetImageBitsPerPixel();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// ImageLayoutDocumentNumber, ImageLayoutFrameNumber and ImageLayoutPageNumber each forward
        /// one counter from the scanner and have no setter.
        /// </summary>
        public int ImageLayoutDocumentNumber
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetDocumentNumber();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public int ImageLayoutFrameNumber
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetFrameNumber();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public int ImageLayoutPageNumber
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetPageNumber();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public int ImageLength
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetImageLength();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public TWICapFilterType ImagePixelType
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetImagePixelType();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public int ImageWidth
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetImageWidth();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public float ImageXResolution
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetImageXResolution();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public float ImageYResolution
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetImageYResolution();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public short PageSize
        {
            // This getter records a failure without throwing, so a failed read returns 0 from the
            // initial sCapData. The setter below does rethrow.
            get
            {
                short sCapData = 0;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetSupportedSizes(ref sCapData);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
                return sCapData;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetSupportedSizes(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Whatever GetPendingTransfers returns is cast to short. In the default unchecked context
        /// a count above 32767 wraps to a negative number; for example, 32768 becomes -32768.
        /// </summary>
        public short PendingXFERs
        {
            get
            {
                short num = 0;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    num = (short) ((IScannerOperations)this.scanner).GetPendingTransfers();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return num;
            }
        }

        /// <summary>
        /// The getter reads into a short and casts it to TWICapPixelFlavor.
        /// </summary>
        public TWICapPixelFlavor PixelFlavor
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    short pCapData = 0;
                    this.scanner.GetPixelFlavor(ref pCapData);
                    return (TWICapPixelFlavor) pCapData;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            // This setter only records a failure and never calls CreateException, so a failed
            // write returns normally with the last error set.
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetPixelFlavor((short) value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                }
            }
        }

        public TWICapPixelType PixelType
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    short pCapData = 0;
                    this.scanner.GetPixelType(ref pCapData);
                    return (TWICapPixelType) pCapData;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            // The PixelType setter records a failure and discards the created exception, so it
            // returns normally. The getter rethrows.
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetPixelType((short) value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The getter reads only the X resolution through GetXResolution and does not rethrow, so a
        /// failure returns 0f. The setter writes through SetResolution and rethrows.
        /// </summary>
        public float Resolution
        {
            get
            {
                float num = 0f;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetXResolution(ref num);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
                return num;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetResolution(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Returns the count from GetSourceCount; valid arguments for SourceNameItems and
        /// SelectSourceByIndex are judged against it by the scanner.
        /// </summary>
        public short SourceCount
        {
            get
            {
                short num = 0;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    num = ((IScannerOperations)this.scanner).GetSourceCount();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return num;
            }
        }

        /// <summary>
        /// Browsable(false) and the hidden serialization visibility keep the property out of the
        /// designer's property grid and generated code. DefaultValue only tells the designer what
        /// to treat as default; it does not set the scanner's mode.
        /// </summary>
        [DefaultValue(TWICapSetupXFer.TWSX_NATIVE), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TWICapSetupXFer TransferMode
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetTransferMode();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    // Only the file mode is license-gated. A false A() result throws a
                    // TwainException with the message from StringTable.fX(). That exception is
                    // caught by this setter's own catch, recorded, and replaced by the one
                    // CreateException builds. Other modes are passed to SetTransferMode without a
                    // license check.
                    if ((value == TWICapSetupXFer.TWSX_FILE) && !this.licenseChecker.A())
                    {
                        throw new TwainException(StringTable.fX());
                    }
                    ((IScannerOperations)this.scanner).SetTransferMode(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The unit is read into a short and cast to TWICapUNits; the setter casts the enum back to
        /// short before passing it on.
        /// </summary>
        public TWICapUNits Unit
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    short pCapData = 0;
                    this.scanner.GetUnits(ref pCapData);
                    return (TWICapUNits) pCapData;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetUnits((short) value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// XferCount reads and writes the scanner's transfer count as a short; both directions
        /// rethrow.
        /// </summary>
        public short XferCount
        {
            get
            {
                short sCapData = 0;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.GetTransferCount(ref sCapData);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return sCapData;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.SetTransferCount(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The getter converts AppIdentity.Manufacturer to string with an explicit cast, and the
        /// setter converts back through StringValue.
        /// </summary>
        public string Manufacturer
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return (string) this.scanner.AppIdentity.Manufacturer;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            // This setter records a failure but discards the created exception, so it returns
            // normally. The getter rethrows.
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.AppIdentity.Manufacturer = (StringValue) value;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// The designer attributes only affect how the property appears and serializes in a
        /// property grid. They do not assign the identity string.
        /// </summary>
        [Category("Dynamic .NET TWAIN (.NET Framework 4)"), Description("Indicates the product family string for the application identity."), Browsable(true), DefaultValue("Dynamic .NET TWAIN (.NET Framework 4)")]
        public string ProductFamily
        {
            get
            {
                // The StringTable.fs() value is the fallback returned when reading
                // AppIdentity.ProductFamily throws, because this getter records the failure
                // without throwing. The setter below rethrows.
                string str = StringTable.fs();
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return (string) this.scanner.AppIdentity.ProductFamily;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
                return str;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.AppIdentity.ProductFamily = (StringValue) value;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Reads and writes AppIdentity.ProductName through string and StringValue conversions;
        /// both directions rethrow.
        /// </summary>
        [DefaultValue("Dynamic .NET TWAIN (.NET Framework 4)"), Browsable(true), Description("Indicates the product name string for the application identity."), Category("Dynamic .NET TWAIN (.NET Framework 4)")]
        public string ProductName
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return (string) this.scanner.AppIdentity.ProductName;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.AppIdentity.ProductName = (StringValue) value;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Reads and writes the nested AppIdentity.Version.Info through string and StringValue
        /// conversions; both directions rethrow. The DefaultValue attribute is only a designer
        /// hint.
        /// </summary>
        [Browsable(true), DefaultValue("Dynamic .NET TWAIN 8.3"), Category("Dynamic .NET TWAIN (.NET Framework 4)"), Description("Indicates the version info string for the application identity.")]
        public string VersionInfo
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return (string) this.scanner.AppIdentity.Version.Info;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    this.scanner.AppIdentity.Version.Info = (StringValue) value;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Fetches the text of the barcode at barcodeIndex through GetRecordText's out parameter.
        /// The initial StringTable.Bf() value is overwritten by that out argument before the method
        /// returns normally.
        /// </summary>
        public string GetBarcodeText(int barcodeIndex)
        {
            string str = StringTable.Bf();
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                this.scanner.GetRecordText(barcodeIndex, out str);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
            return str;
        }

        /// <summary>
        /// Reads one integer field of the barcode at barcodeIndex, chosen by barcodeInfoType,
        /// through GetBarcodeField's out parameter. BarcodeCount reads GetRecordCount from the same
        /// scanner.
        /// </summary>
        public int GetBarcodeInfo(TWEIBarcode barcodeInfoType, int barcodeIndex)
        {
            int num = 0;
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                this.scanner.GetBarcodeField(barcodeInfoType, barcodeIndex, out num);
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
            return num;
        }

        /// <summary>
        /// Read-only count from GetRecordCount; rethrows on failure.
        /// </summary>
        public int BarcodeCount
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.GetRecordCount();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        [Browsable(true), DefaultValue(0)]
        public short LogLevel
        {
            // Logger.Verbosity is reached through the type name, so it is static and shared by
            // every TwainManager instance. The getter records a failure without throwing and
            // returns 0 in that case.
            get
            {
                short num = 0;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    num = (short) Logger.Verbosity;
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    ((IScannerOperations)this.scanner).CreateException();
                }
                return num;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    // Only 0, 1 and 2 are applied. Any other value, such as 3 or -1, leaves the
                    // verbosity unchanged and sets the last error to TWERR_VALUE without throwing.
                    // The version-line step below still runs in that case.
                    if ((value >= 0) && (value < 3))
                    {
                        Logger.Verbosity = (Logger.LogVerbosity) value;
                    }
                    else
                    {
                        ((IScannerOperations)this.scanner).SetLastError(ErrorCode.TWERR_VALUE);
                    }
                    if (!this.versionLogged)
                    {
                        // The version line is written at Logger.VersionVerbosity and built from
                        // three StringTable parts plus AppInfo.Version. Whether it appears in the
                        // log depends on how Logger compares that level with the current
                        // verbosity.
                        Logger.Write(Logger.VersionVerbosity, string.Format(StringTable.fx(), StringTable.fS(), StringTable.fY(), AppInfo.Version));
                        // The flag stays false while verbosity equals Logger.LogVerbosity.Off. A
                        // later LogLevel assignment then writes the version line again, so the
                        // line is written once per instance after logging first reaches a level
                        // other than that one.
                        this.versionLogged = Logger.Verbosity != Logger.LogVerbosity.Off;
                    }
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Browsable(false) hides the property from the designer's property grid. The getter and
        /// setter go through GetUseTwainDsm and SetUseTwainDsm on IScannerOperations and rethrow on
        /// failure.
        /// </summary>
        [Browsable(false), DefaultValue(false)]
        public bool IfUseTwainDSM
        {
            get
            {
                bool flag = true;
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    flag = ((IScannerOperations)this.scanner).GetUseTwainDsm();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
                return flag;
            }
            set
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    ((IScannerOperations)this.scanner).SetUseTwainDsm(value);
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// MagType and MagData are read-only and forward MagType() and MagData() from the scanner;
        /// both rethrow.
        /// </summary>
        public TWEIMagType MagType
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.MagType();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        public string MagData
        {
            get
            {
                try
                {
                    ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                    return this.scanner.MagData();
                }
                catch (Exception exception)
                {
                    ((IScannerOperations)this.scanner).RecordError(exception);
                    throw ((IScannerOperations)this.scanner).CreateException();
                }
            }
        }

        /// <summary>
        /// Opens only the source's user interface. Unlike EnableSource, it sets no callback and
        /// makes no license call. A failure is recorded in OpenSourceUI, and that method throws the
        /// exception CreateException builds. It is then recorded again here and replaced by a
        /// second created exception.
        /// </summary>
        public bool EnableSourceUI()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return this.OpenSourceUI();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// Resets the last error again and calls EnableSourceUIOnly on the scanner. Its only caller
        /// in this class is EnableSourceUI.
        /// </summary>
        private bool OpenSourceUI()
        {
            try
            {
                ((IScannerOperations)this.scanner).SetLastError(ErrorCode.Succeed);
                return ((IScannerOperations)this.scanner).EnableSourceUIOnly();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// The license checker is disposed first, then the instance is removed from the static
        /// list, then the scanner is released. A throw from Release therefore leaves the instance
        /// already unregistered and its license checker disposed. There is no disposed flag: a
        /// second call disposes the checker again and runs Release again, while ArrayList.Remove
        /// does nothing for an instance no longer in the list.
        /// </summary>
        public void Dispose()
        {
            if (this.licenseChecker != null)
            {
                this.licenseChecker.Dispose();
            }
            lock (instancesLock)
            {
                instances.Remove(this);
            }
            try
            {
                this.scanner.Release();
            }
            catch (Exception exception)
            {
                ((IScannerOperations)this.scanner).RecordError(exception);
                throw ((IScannerOperations)this.scanner).CreateException();
            }
        }

        /// <summary>
        /// The getter and setter have no error-reset wrapper, so exceptions from the scanner reach
        /// the caller as thrown.
        /// </summary>
        public bool ScanInNewProcess
        {
            get
            {
                return this.scanner.GetScanInNewProcess();
            }
            set
            {
                // Acts only on a real change. Going from true to false calls SetDsmProcess(false).
                // Going from false to true first calls CloseSourceManager and ignores its result.
                // The new value is stored only after that step.
                if (value != this.scanner.GetScanInNewProcess())
                {
                    if (this.scanner.GetScanInNewProcess())
                    {
                        ((IScannerOperations)this.scanner).SetDsmProcess(false);
                    }
                    else
                    {
                        ((IScannerOperations)this.scanner).CloseSourceManager();
                    }
                    ((IScannerOperations)this.scanner).SetScanInNewProcess(value);
                }
            }
        }

        /// <summary>
        /// Passes the handle straight to the scanner with no error reset or wrapping.
        /// </summary>
        public void SetWindowHandle(IntPtr handle)
        {
            ((IScannerOperations)this.scanner).SetWindowHandle(handle);
        }

        /// <summary>
        /// While ScanInNewProcess is true, every message is reported as unhandled by returning
        /// false, and the scanner never sees it. Otherwise the scanner's ProcessMessage decides the
        /// result. The property is read on each call, so changing ScanInNewProcess takes effect on
        /// the next message.
        /// </summary>
        public bool ProcessMessage(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
        {
            if (this.ScanInNewProcess)
            {
                return false;
            }
            return this.scanner.ProcessMessage(hwnd, message, wParam, lParam);
        }

        /// <summary>
        /// Direct passthrough to the scanner with no error reset or wrapping.
        /// </summary>
        public int ExtendedImageInfoQueryLevel
        {
            get
            {
                return this.scanner.GetExtendedImageInfoQueryLevel();
            }
            set
            {
                this.scanner.SetExtendedImageInfoQueryLevel(value);
            }
        }

        /// <summary>
        /// Direct passthrough to the scanner's always-on-top setting, without error reset or
        /// wrapping.
        /// </summary>
        public bool AlwaysOnTop
        {
            get
            {
                return this.scanner.GetAlwaysOnTop();
            }
            set
            {
                this.scanner.SetAlwaysOnTop(value);
            }
        }
    }
}
