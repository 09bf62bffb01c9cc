/*
 * Speaks TWAIN to a data source manager through a text protocol: each request is one line of
 * tab-separated fields (application id, destination, data group, data argument type, message, then
 * arguments), and each reply is a tab-separated line whose first field is the return code. Call
 * sends a request and turns a failure into an exception carrying the condition code, while Manager
 * and Source first check that the manager or the source is open. The calls go in order: open the
 * manager, pick and open a source, negotiate capabilities through the shared container fields,
 * enable the source, then feed events until transfers run; closing goes the other way. A transfer
 * reads the image info, fetches the image natively or in memory strips, builds a Bitmap and hands
 * it to one of two sets of hooks, chosen by whether scanning runs in a child process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Dynamsoft.TWAIN;
using Dynamsoft.TWAIN.Enums;
using K;

namespace App.Scanning
{
    /// <summary>
    /// The engine: the state of the manager and the source, the last error, the capability
    /// container being negotiated and the image being transferred, and the TWAIN calls to the data
    /// source manager. The manager is TwainDsm.exe beside this library: loaded and called in this
    /// process, or run as a child process whose standard streams carry the same calls.
    /// </summary>
    internal abstract class IScannerOperations
    {
        /// <summary>
        /// Numeric TWAIN codes for data groups, data argument types, messages and return codes,
        /// written into requests and compared against replies.
        /// </summary>
        protected const int DG_CONTROL = 1, DG_IMAGE = 2;
        protected const int DAT_CAPABILITY = 1, DAT_EVENT = 2, DAT_IDENTITY = 3, DAT_PARENT = 4, DAT_PENDINGXFERS = 5,
            DAT_SETUPMEMXFER = 6, DAT_SETUPFILEXFER = 7, DAT_STATUS = 8, DAT_USERINTERFACE = 9, DAT_CUSTOMDSDATA = 0xc,
            DAT_IMAGEINFO = 0x101, DAT_IMAGELAYOUT = 0x102, DAT_IMAGEMEMXFER = 0x103, DAT_IMAGENATIVEXFER = 0x104, DAT_EXTIMAGEINFO = 0x10b;
        protected const int MSG_GET = 1, MSG_GETCURRENT = 2, MSG_GETDEFAULT = 3, MSG_GETFIRST = 4, MSG_GETNEXT = 5, MSG_SET = 6,
            MSG_RESET = 7, MSG_QUERYSUPPORT = 8, MSG_XFERREADY = 0x101, MSG_CLOSEDSREQ = 0x102, MSG_CLOSEDSOK = 0x103,
            MSG_OPENDSM = 0x301, MSG_CLOSEDSM = 0x302, MSG_OPENDS = 0x401, MSG_CLOSEDS = 0x402, MSG_USERSELECT = 0x403,
            MSG_DISABLEDS = 0x501, MSG_ENABLEDS = 0x502, MSG_ENABLEDSUIONLY = 0x503, MSG_PROCESSEVENT = 0x601, MSG_ENDXFER = 0x701;
        protected const int TWRC_FAILURE = 1, TWRC_NOTDSEVENT = 5, TWRC_XFERDONE = 6, TWRC_ENDOFLIST = 7;
        /// <summary>
        /// Unknown is a sentinel item type set by SelectCapability; when CapSet sees it, it asks
        /// the source for the real type before sending.
        /// </summary>
        const ushort ICAP_XFERMECH = 0x103, TWTY_UINT16 = 4, TWTY_FRAME = 8, Unknown = ushort.MaxValue;
        const int TWEI_BARCODETEXT = 0x1202, TWEI_BARCODECOUNT = 0x1206, TWEI_MAGDATA = 0x1244, TWEI_MAGTYPE = 0x1245;
        /// <summary>The six numeric barcode fields, at their fixed slots in BarcodeFields.</summary>
        static readonly TWEIBarcode[] BarcodeSlots = { TWEIBarcode.TWEI_BARCODEX, TWEIBarcode.TWEI_BARCODEY, TWEIBarcode.TWEI_BARCODETYPE,
            TWEIBarcode.TWEI_BARCODEROTATION, TWEIBarcode.TWEI_BARCODECONFIDENCE, TWEIBarcode.TWEI_BARCODETEXTLENGTH };
        /// <summary>
        /// The manager executable is looked for in the application's base directory;
        /// OpenSourceManager fails with TWERR_OPENDSM when it is not there.
        /// </summary>
        static string DsmPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainDsm.exe"); } }

        /// <summary>
        /// LastError and lastException move together: SetLastError records a bare code and drops
        /// any stored exception, while RecordError keeps the exception so CreateException can hand
        /// back a copy of it.
        /// </summary>
        internal ErrorCode LastError;
        private TwainException lastException;

        /// <summary>
        /// Send uses the child process when dsmProcess is set and the in-process entry delegate
        /// otherwise; dsmLock keeps each request paired with its reply.
        /// </summary>
        private Func<string, string> dsmEntry;
        private Process dsmProcess;
        private readonly object dsmLock = new object();
        /// <summary>
        /// Holds the background task of the last OpenSource, so that later calls can wait for it to
        /// finish.
        /// </summary>
        private Task opening;
        private bool dsmOpen, useTwainDsm, licensed, cancelled;
        /// <summary>
        /// rc is the return code of the last Call, read afterwards by Sources, Event and
        /// MemoryTransfer; appId is the id the manager returned at open; pending is the transfer
        /// count the source last reported.
        /// </summary>
        private int appId, rc, pending;
        private IntPtr windowHandle;
        private Identity selected;
        protected bool inNewProcess, alwaysOnTop;
        protected int openTimeout, extendedLevel;

        /// <summary>This application's identity, and the open source's.</summary>
        internal Identity AppIdentity = new Identity(), SourceIdentity = new Identity();
        /// <summary>
        /// SourceOpen guards every Source call; SourceEnabled decides whether Event forwards
        /// messages and whether CloseSource disables the source first.
        /// </summary>
        internal bool SourceOpen, SourceEnabled;
        /// <summary>0 while images are transferred.</summary>
        internal int TransferIdle;

        /// <summary>
        /// capabilityId, Container.ConType, ItemType, itemCount and the item lists form one shared
        /// negotiation buffer: SelectCapability clears it, ReadCapability fills it from the source
        /// and CapSet sends it as it stands.
        /// </summary>
        private ushort capabilityId;
        private int itemCount;
        internal CapContainer Container = new CapContainer();
        internal ushort ItemType;
        internal double CapValue;
        internal FileNameValue CapValueString;
        internal List<double> DoubleItems = new List<double>();
        internal List<string> StringItems = new List<string>();
        internal List<ImageRegion> FrameItems = new List<ImageRegion>();
        internal ImageRegion FrameValue = new ImageRegion();
        internal EnumIndexes Indexes = new EnumIndexes();
        internal RangeValues Range = new RangeValues();

        /// <summary>
        /// ShowUI, ModalUI and TransferMode are sent only by EnableSource, so a change applies from
        /// the next enable; DisableSourceAfterAcquire is read at the end of each Transfer.
        /// </summary>
        internal bool DisableSourceAfterAcquire, ModalUI, ShowUI;
        internal TWICapSetupXFer TransferMode;
        internal string TransferFileName = string.Empty;
        private ushort fileFormat;
        internal ImageInfo CurrentImageInfo = new ImageInfo();
        internal ImageLayout CurrentImageLayout = new ImageLayout();
        /// <summary>
        /// Extended information for the image last transferred, rebuilt by ReadExtendedInfo;
        /// MagneticType -1 and a null MagneticData mean no magnetic data was reported.
        /// </summary>
        internal bool HasExtendedInfo;
        internal int BarcodeCount;
        internal ItemList<string> BarcodeTexts = new ItemList<string>();
        internal ItemList<ExtendedInfo> BarcodeFields = new ItemList<ExtendedInfo>();
        internal int MagneticType = -1;
        internal byte[] MagneticData;

        /// <summary>
        /// Hooks for a scan running in this process; Transfer and Event call these when
        /// inNewProcess is false.
        /// </summary>
        public abstract void NotifyPreAllTransfers();
        public abstract void HandlePreTransfer();
        public abstract void PostTransferBitmap(Bitmap bitmap);
        public abstract void NotifyPostAllTransfers();
        public abstract void NotifyTransferCancelled();
        public abstract void NotifyTransferError();
        public abstract void NotifySourceUIClose();
        /// <summary>
        /// Parallel hooks with the same roles, called instead when inNewProcess is true.
        /// </summary>
        public abstract void NotifyAllTransfersStarted();
        public abstract void HandlePreTransferStart();
        public abstract void DeliverBitmap(Bitmap bitmap);
        public abstract void NotifyAllTransfersDone();
        public abstract void NotifyTransferAborted();
        public abstract void NotifyTransferFailed();
        public abstract void NotifySourceUIClosed();

        #region Errors
        /// <summary>
        /// Succeed is stored without logging; any other code is logged at the basic level.
        /// </summary>
        internal void SetLastError(ErrorCode code)
        {
            LastError = code;
            lastException = null;
            if (code != ErrorCode.Succeed)
            {
                Logger.Write(Logger.LogVerbosity.Basic, "Error " + code);
            }
        }

        /// <summary>A TwainException keeps its code; anything else is recorded as TWCC_BUMMER with its cause.</summary>
        internal void RecordError(Exception exception)
        {
            // LastError is taken from the stored exception, so for a TwainException it is the code
            // that exception carries.
            lastException = exception as TwainException ?? new TwainException(ErrorCode.TWCC_BUMMER, exception);
            LastError = lastException.Code;
        }

        internal TwainException CreateException()
        {
            // Without a stored exception, a new one is built from LastError alone.
            return lastException != null ? lastException.Copy() : new TwainException(LastError);
        }

        /// <summary>
        /// Fail only builds the exception; callers throw it, and LastError is already set by then.
        /// </summary>
        private TwainException Fail(ErrorCode code)
        {
            SetLastError(code);
            return CreateException();
        }
        #endregion

        #region Calls to the manager
        /// <summary>Sends one triplet; a failure is turned into the source's or manager's condition code and thrown.</summary>
        private string[] Call(int dest, int dg, int dat, int msg, params object[] data)
        {
            // rc is updated on every call, including successful ones, so code that checks rc
            // afterwards sees this reply's code.
            string[] reply = Send(dest, dg, dat, msg, data);
            rc = int.Parse(reply[0]);
            if (rc == TWRC_FAILURE)
            {
                // On failure the condition code is requested from the same destination with
                // DAT_STATUS; a missing or zero code becomes TWCC_BUMMER.
                string[] status = Send(dest, DG_CONTROL, DAT_STATUS, MSG_GET, new object[0]);
                int code = status.Length > 1 ? int.Parse(status[1]) : 0;
                throw Fail(code == 0 ? ErrorCode.TWCC_BUMMER : (ErrorCode)code);
            }
            // The return code is stripped, so callers index the remaining reply fields from 0.
            return reply.Skip(1).ToArray();
        }

        private string[] Send(int dest, int dg, int dat, int msg, object[] data)
        {
            // The request begins with appId, which is 0 before the manager is open and the
            // assigned id afterwards; each field goes through Text, so none contains a tab or a
            // newline.
            string request = string.Join("\t", new object[] { appId, dest, dg, dat, msg }.Concat(data).Select(Text).ToArray());
            string reply = null;
            // The lock keeps each request paired with its reply when several threads call, such as
            // the background open in OpenSource.
            lock (dsmLock)
            {
                if (dsmProcess != null)
                {
                    dsmProcess.StandardInput.WriteLine(request);
                    reply = dsmProcess.StandardOutput.ReadLine();
                }
                else if (dsmEntry != null)
                {
                    reply = dsmEntry(request);
                }
            }
            // A null reply means neither route is set up, the entry returned null, or the child
            // closed its output; all of these count as the manager not being open.
            if (reply == null)
            {
                throw Fail(ErrorCode.TWERR_OPENDSM);
            }
            // Logged text is cut to 200 characters plus an ellipsis, so long base64 image replies
            // do not fill the log.
            Logger.Write(Logger.LogVerbosity.Detailed, Shorten(request) + " -> " + Shorten(reply));
            return reply.Split('\t');
        }

        private static string Shorten(string text)
        {
            return text.Length > 200 ? text.Substring(0, 200) + "..." : text;
        }

        private static string Text(object value)
        {
            // Booleans go as 1 or 0, handles as 64-bit integers, doubles in invariant round-trip
            // form, and frames as left,top,right,bottom; for example, a frame 0, 0, 8.5, 11 is
            // sent as 0,0,8.5,11.
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is IntPtr) return ((IntPtr)value).ToInt64().ToString();
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            ImageRegion region = value as ImageRegion;
            if (region != null) return string.Join(",", new[] { region.Left, region.Top, region.Right, region.Bottom }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)).ToArray());
            // Other values use the invariant culture, null becomes empty, and tabs and newlines
            // turn into spaces so they cannot break the field or line structure.
            return (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty).Replace('\t', ' ').Replace('\n', ' ');
        }

        private static double ParseDouble(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static ImageRegion Frame(string text)
        {
            // Expects at least four comma-separated invariant numbers; fewer makes the indexing
            // throw.
            float[] f = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new ImageRegion { Left = f[0], Top = f[1], Right = f[2], Bottom = f[3] };
        }

        private string[] Manager(int dat, int msg, params object[] data)
        {
            // Manager calls are refused with TWCC_SEQERROR until OpenSourceManager has succeeded.
            if (!dsmOpen) throw Fail(ErrorCode.TWCC_SEQERROR);
            return Call(0, DG_CONTROL, dat, msg, data);
        }

        protected string[] Source(int dg, int dat, int msg, params object[] data)
        {
            if (!SourceOpen) throw Fail(ErrorCode.TWCC_SEQERROR);
            // Source calls use the open source's id as destination, while manager calls use 0.
            return Call(SourceIdentity.Id, dg, dat, msg, data);
        }
        #endregion

        #region Manager and sources
        internal bool OpenSourceManager()
        {
            // Opening an already open manager does nothing.
            if (dsmOpen) return true;
            if (!File.Exists(DsmPath)) throw Fail(ErrorCode.TWERR_OPENDSM);
            if (inNewProcess)
            {
                // With a child process, the manager is started here; otherwise the Entry method of
                // the loaded assembly is bound once and reused afterwards.
                SetDsmProcess(true);
            }
            else if (dsmEntry == null)
            {
                MethodInfo entry = Assembly.LoadFrom(DsmPath).GetType("TwainDsm.Dsm").GetMethod("Entry");
                dsmEntry = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), entry);
            }
            // appId is reset to 0 for the open request, and the id in the reply is used in every
            // later request.
            appId = 0;
            // The arguments are the window handle, the manager name chosen by useTwainDsm, and
            // this application's identity strings.
            string[] reply = Call(0, DG_CONTROL, DAT_PARENT, MSG_OPENDSM, windowHandle, useTwainDsm ? "TWAINDSM" : "twain_32", AppIdentity.Manufacturer, AppIdentity.ProductFamily, AppIdentity.ProductName, AppIdentity.Version.Info);
            appId = int.Parse(reply[0]);
            // dsmOpen is set only after the call succeeds; a failure throws and leaves the manager
            // closed.
            dsmOpen = true;
            return true;
        }

        internal bool CloseSourceManager()
        {
            // A background open that is still running is waited for first, so no open is in flight
            // while the manager closes.
            WaitForOpening();
            if (!dsmOpen) return true;
            // Closing the source first also disables it when it is enabled, so the manager is
            // closed with no source open.
            CloseSource();
            Call(0, DG_CONTROL, DAT_PARENT, MSG_CLOSEDSM, windowHandle);
            dsmOpen = false;
            // Dropping the selection makes the next OpenSource without a new selection use the
            // default source.
            selected = null;
            return true;
        }

        /// <summary>SetDsmProcess(true) starts the manager's child process; SetDsmProcess(false) ends it, and with it all it had open.</summary>
        internal void SetDsmProcess(bool start)
        {
            // Starting does nothing when a child already runs; the child's output is read as UTF-8
            // without a byte order mark.
            if (start && dsmProcess == null)
            {
                var info = new ProcessStartInfo(DsmPath) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, CreateNoWindow = true, StandardOutputEncoding = new UTF8Encoding(false) };
                dsmProcess = Process.Start(info);
            }
            // Execution continues only for a stop request while a child is running.
            if (start || dsmProcess == null) return;
            WaitForOpening();
            lock (dsmLock)
            {
                try
                {
                    // Closing the child's input lets it end on its own; after 5 seconds it is
                    // killed. Errors while stopping are ignored, so the handle is still released.
                    dsmProcess.StandardInput.Close();
                    if (!dsmProcess.WaitForExit(5000)) dsmProcess.Kill();
                }
                catch (Exception)
                {
                }
                dsmProcess.Dispose();
                dsmProcess = null;
            }
            // The flags are cleared without sending close messages, because the process that held
            // the manager has ended.
            dsmOpen = SourceOpen = SourceEnabled = false;
        }

        private List<Identity> Sources()
        {
            var list = new List<Identity>();
            // Enumeration runs GETFIRST, then GETNEXT until the manager returns TWRC_ENDOFLIST,
            // and that final reply adds no entry. The list is fetched again on each use, so
            // indexes follow the manager's current order.
            for (string[] r = Manager(DAT_IDENTITY, MSG_GETFIRST); rc != TWRC_ENDOFLIST; r = Manager(DAT_IDENTITY, MSG_GETNEXT))
            {
                list.Add(ToIdentity(r));
            }
            return list;
        }

        private static Identity ToIdentity(string[] r)
        {
            // Fields 0 to 3 are the id, manufacturer, product family and product name.
            return new Identity { Id = int.Parse(r[0]), Manufacturer = (StringValue)r[1], ProductFamily = (StringValue)r[2], ProductName = (StringValue)r[3] };
        }

        private Identity SourceAt(int index)
        {
            List<Identity> list = Sources();
            // Out-of-range indexes, negative ones included, throw TWERR_INDEX; for example, with 2
            // sources, index 2 fails.
            if (index < 0 || index >= list.Count) throw Fail(ErrorCode.TWERR_INDEX);
            return list[index];
        }

        /// <summary>
        /// Counts the sources by enumerating all of them on each call.
        /// </summary>
        internal short GetSourceCount() { return (short)Sources().Count; }

        internal string GetSourceName(int index) { return (string)SourceAt(index).ProductName; }

        internal string GetDefaultSourceName() { return (string)ToIdentity(Manager(DAT_IDENTITY, MSG_GETDEFAULT)).ProductName; }

        internal bool SelectSource()
        {
            // The identity returned for the user's choice becomes the one that OpenSource uses.
            selected = ToIdentity(Manager(DAT_IDENTITY, MSG_USERSELECT));
            return true;
        }

        internal bool SelectSourceByIndex(int index)
        {
            selected = SourceAt(index);
            return true;
        }

        /// <summary>Opens the selected source (the default one when none is), waiting at most the open timeout when one is set.</summary>
        internal bool OpenSource()
        {
            WaitForOpening();
            if (!dsmOpen)
            {
                SetLastError(ErrorCode.TWCC_SEQERROR);
                return false;
            }
            if (SourceOpen) return true;
            // With no selection, the manager's default source is requested at this point.
            Identity source = selected ?? ToIdentity(Manager(DAT_IDENTITY, MSG_GETDEFAULT));
            object late = new object();
            bool timedOut = false;
            // The open runs on a worker so that the wait can be bounded; its reply or exception
            // comes out through GetResult below.
            Task<string[]> open = Task.Run(() =>
            {
                string[] reply = Call(0, DG_CONTROL, DAT_IDENTITY, MSG_OPENDS, source.Id);
                lock (late)
                {
                    // Opened after the caller stopped waiting: closed again, so that nothing is left open.
                    if (timedOut) Call(0, DG_CONTROL, DAT_IDENTITY, MSG_CLOSEDS, source.Id);
                }
                return reply;
            });
            opening = open;
            // With openTimeout 0 or less, the wait is not bounded and GetResult blocks until the
            // open ends; with 3000, the caller gives up after three seconds.
            if (openTimeout > 0 && !((IAsyncResult)open).AsyncWaitHandle.WaitOne(openTimeout))
            {
                // Both sides take the late lock: the caller records a timeout only when the task
                // has not completed, and the worker, after its open succeeds, closes the source
                // again if it finds the timeout recorded.
                lock (late) timedOut = !open.IsCompleted;
                if (timedOut)
                {
                    SetLastError(ErrorCode.TWERR_OPERATION_TIMEOUT);
                    return false;
                }
            }
            // GetResult rethrows any failure of the open itself; on success, the reply's identity
            // replaces SourceIdentity.
            SourceIdentity = ToIdentity(open.GetAwaiter().GetResult());
            SourceOpen = true;
            return true;
        }

        private void WaitForOpening()
        {
            // Waits without a time limit, even for an open that already timed out.
            if (opening != null) ((IAsyncResult)opening).AsyncWaitHandle.WaitOne();
            opening = null;
        }

        internal bool CloseSource()
        {
            if (!SourceOpen) return true;
            if (SourceEnabled) DisableSource();
            Call(0, DG_CONTROL, DAT_IDENTITY, MSG_CLOSEDS, SourceIdentity.Id);
            SourceOpen = false;
            // SourceIdentity is reset to an empty identity, so the old id is not used after the
            // close.
            SourceIdentity = new Identity();
            return true;
        }

        internal bool GetUseTwainDsm() { return useTwainDsm; }

        internal void SetUseTwainDsm(bool value) { useTwainDsm = value; }

        internal void SetWindowHandle(IntPtr handle) { windowHandle = handle; }

        internal void SetScanInNewProcess(bool value) { inNewProcess = value; }

        internal void SetLicensed(bool value) { licensed = value; }
        #endregion

        #region Capabilities
        /// <summary>
        /// Item types 9 to 13 are carried as strings; all other types except frames are carried as
        /// doubles.
        /// </summary>
        private bool IsText { get { return ItemType >= 9 && ItemType <= 13; } }

        internal bool SelectCapability(TWCapability capability)
        {
            capabilityId = (ushort)capability;
            // ConType 0 matches none of the range, enumeration or array cases, so CapSet sends a
            // single value unless SetCapType changes it; ItemType Unknown makes CapSet ask the
            // source for the type.
            Container.ConType = 0;
            ItemType = Unknown;
            itemCount = 0;
            DoubleItems.Clear();
            StringItems.Clear();
            FrameItems.Clear();
            return true;
        }

        internal ushort GetCapability() { return capabilityId; }

        internal bool SetCapType(TWCapType type)
        {
            Container.ConType = (ushort)type;
            return true;
        }

        internal int GetItemCount() { return itemCount; }

        /// <summary>
        /// Limits how many list items CapSet sends.
        /// </summary>
        internal void SetItemCount(int count) { itemCount = count; }

        internal bool CapGet() { return ReadCapability(MSG_GET); }

        internal bool CapGetCurrent() { return ReadCapability(MSG_GETCURRENT); }

        internal bool CapGetDefault() { return ReadCapability(MSG_GETDEFAULT); }

        internal bool CapReset() { return ReadCapability(MSG_RESET); }

        /// <summary>Whether the source supports any of the TWQC operations asked for.</summary>
        internal bool CapIfSupported(uint operations)
        {
            try
            {
                // The query sends a one-value container, reads reply field 3 as a bit mask and
                // ANDs it with operations; for example, operations 3 and a mask of 2 give true.
                // Any TwainException gives false.
                return (uint.Parse(Source(DG_CONTROL, DAT_CAPABILITY, MSG_QUERYSUPPORT, capabilityId, (ushort)TWCapType.TWON_ONEVALUE, 0)[3]) & operations) != 0;
            }
            catch (TwainException)
            {
                return false;
            }
        }

        /// <summary>Copies the source's container into CapValue/CapValueString/FrameValue (the current value), the item lists, Indexes and Range.</summary>
        private bool ReadCapability(int msg)
        {
            // The reply has the container type in field 1, the item type in field 2, and the
            // container data from field 3 on.
            string[] r = Source(DG_CONTROL, DAT_CAPABILITY, msg, capabilityId, 0, 0);
            Container.ConType = ushort.Parse(r[1]);
            ItemType = ushort.Parse(r[2]);
            // The lists are cleared, but Range and Indexes are written only for their own
            // container types, so otherwise they keep older values.
            DoubleItems.Clear();
            StringItems.Clear();
            FrameItems.Clear();
            // The defaults fit a one-value container: one item at field 3, which is also the
            // current value.
            int first = 3, count = 1, current = 0;
            switch ((TWCapType)Container.ConType)
            {
                case TWCapType.TWON_RANGE:
                    Range.Min = ParseDouble(r[3]);
                    Range.Max = ParseDouble(r[4]);
                    Range.Step = ParseDouble(r[5]);
                    Range.Default = ParseDouble(r[6]);
                    Range.Current = ParseDouble(r[7]);
                    // For a range, the single item read is field 7, the current value, so the item
                    // list and the value both hold Range.Current.
                    first = 7;
                    break;
                case TWCapType.TWON_ENUMERATION:
                    Indexes.Current = uint.Parse(r[3]);
                    Indexes.Default = uint.Parse(r[4]);
                    // For example, fields 3 to 5 of 1, 0, 3 with items 100, 200, 300 from field 6
                    // give Indexes.Current 1, three DoubleItems and CapValue 200.
                    count = int.Parse(r[5]);
                    current = (int)Indexes.Current;
                    first = 6;
                    break;
                case TWCapType.TWON_ARRAY:
                    count = int.Parse(r[3]);
                    // An array has no current index, so its first item, when there is one, becomes
                    // the value.
                    first = 4;
                    break;
            }
            for (int i = 0; i < count; i++)
            {
                string item = r[first + i];
                if (ItemType == TWTY_FRAME) FrameItems.Add(Frame(item));
                else if (IsText) StringItems.Add(item);
                else DoubleItems.Add(ParseDouble(item));
            }
            itemCount = count;
            // The value is set only when the current index falls within the items, so an empty
            // array or an index past the end leaves the old value.
            if (current < count)
            {
                string item = r[first + current];
                if (ItemType == TWTY_FRAME) FrameValue = Frame(item);
                else if (IsText) CapValueString = (FileNameValue)item;
                else CapValue = ParseDouble(item);
            }
            return true;
        }

        /// <summary>Sends the container as it stands; an item type not yet known is asked of the source first.</summary>
        internal bool CapSet()
        {
            if (ItemType == Unknown)
            {
                // The type query only reads the source's current container; the container set here
                // is left as it stands.
                ItemType = ushort.Parse(Source(DG_CONTROL, DAT_CAPABILITY, MSG_GETCURRENT, capabilityId, 0, 0)[2]);
            }
            var data = new List<object> { capabilityId, Container.ConType, ItemType };
            // Only the list that matches the item type is sent, cut to itemCount entries.
            IEnumerable<object> items = (ItemType == TWTY_FRAME ? FrameItems.Cast<object>() : IsText ? StringItems.Cast<object>() : DoubleItems.Cast<object>()).Take(itemCount);
            switch ((TWCapType)Container.ConType)
            {
                case TWCapType.TWON_RANGE:
                    // A range sends its five values and no item list.
                    data.AddRange(new object[] { Range.Min, Range.Max, Range.Step, Range.Default, Range.Current });
                    break;
                case TWCapType.TWON_ENUMERATION:
                    // An enumeration sends the current index, default index and itemCount, then
                    // the items; an array sends itemCount, then the items.
                    data.AddRange(new object[] { Indexes.Current, Indexes.Default, itemCount });
                    data.AddRange(items);
                    break;
                case TWCapType.TWON_ARRAY:
                    data.Add(itemCount);
                    data.AddRange(items);
                    break;
                default:
                    // Any other container type sends the single current value of the matching
                    // kind.
                    data.Add(ItemType == TWTY_FRAME ? FrameValue : IsText ? (object)(string)CapValueString : CapValue);
                    break;
            }
            Source(DG_CONTROL, DAT_CAPABILITY, MSG_SET, data.ToArray());
            return true;
        }
        #endregion

        #region Layout, custom data, file transfer
        internal bool ResetImageLayout()
        {
            Source(DG_IMAGE, DAT_IMAGELAYOUT, MSG_RESET);
            return true;
        }

        protected void Layout(int msg, out float left, out float top, out float right, out float bottom)
        {
            // The frame is the first reply field; the out parameters receive its four edges.
            ImageRegion frame = Frame(Source(DG_IMAGE, DAT_IMAGELAYOUT, msg)[0]);
            left = frame.Left;
            top = frame.Top;
            right = frame.Right;
            bottom = frame.Bottom;
        }

        internal bool GetCustomData(out byte[] data)
        {
            // Custom data travels as base64 in both directions.
            data = Convert.FromBase64String(Source(DG_CONTROL, DAT_CUSTOMDSDATA, MSG_GET)[0]);
            return true;
        }

        internal bool SetCustomData(byte[] data)
        {
            Source(DG_CONTROL, DAT_CUSTOMDSDATA, MSG_SET, Convert.ToBase64String(data));
            return true;
        }

        internal bool LoadCustomData(string fileName)
        {
            return SetCustomData(File.ReadAllBytes(fileName));
        }

        internal bool SetFileTransferInfo(FileNameValue fileName, ushort format)
        {
            // A null name is stored as empty; the setting is kept even when no source is open, but
            // it is sent only when one is.
            TransferFileName = (string)fileName ?? string.Empty;
            fileFormat = format;
            if (SourceOpen) Source(DG_CONTROL, DAT_SETUPFILEXFER, MSG_SET, TransferFileName, format);
            return true;
        }

        internal void SetTransferMode(TWICapSetupXFer mode) { TransferMode = mode; }
        #endregion

        #region Acquisition
        internal int GetPendingTransfers() { return pending; }

        /// <summary>Enables the source in the transfer mode chosen; without an interface the images come at once.</summary>
        internal bool EnableSource()
        {
            if (!SourceOpen)
            {
                SetLastError(ErrorCode.TWCC_SEQERROR);
                return false;
            }
            // The transfer mechanism is set as a one-value unsigned 16-bit capability just before
            // enabling, so the TransferMode in force is the one at this call.
            Source(DG_CONTROL, DAT_CAPABILITY, MSG_SET, ICAP_XFERMECH, (ushort)TWCapType.TWON_ONEVALUE, TWTY_UINT16, (int)TransferMode);
            Source(DG_CONTROL, DAT_USERINTERFACE, MSG_ENABLEDS, ShowUI, ModalUI, windowHandle, alwaysOnTop);
            SourceEnabled = true;
            TransferIdle = 1;
            // With the interface hidden, an event with message 0 is handed to the source right
            // away; if the source reports a transfer ready, the whole Transfer runs before
            // EnableSource returns.
            if (!ShowUI) Event(0, 0);
            return true;
        }

        internal bool EnableSourceUIOnly()
        {
            // The interface flag is always true here and no transfer mechanism is set; unlike
            // EnableSource, a closed source throws through Source instead of returning false.
            Source(DG_CONTROL, DAT_USERINTERFACE, MSG_ENABLEDSUIONLY, true, ModalUI, windowHandle, alwaysOnTop);
            SourceEnabled = true;
            TransferIdle = 1;
            return true;
        }

        internal bool DisableSource()
        {
            Source(DG_CONTROL, DAT_USERINTERFACE, MSG_DISABLEDS);
            SourceEnabled = false;
            return true;
        }

        /// <summary>Hands a window message to the enabled source; true when the source consumed it.</summary>
        protected bool Event(int message, long wParam)
        {
            // Returns false without any call when the source is not enabled or a transfer is
            // running.
            if (!SourceEnabled || TransferIdle == 0) return false;
            string[] r = Source(DG_CONTROL, DAT_EVENT, MSG_PROCESSEVENT, message, wParam);
            // TWRC_NOTDSEVENT means the message was not the source's, so the caller keeps handling
            // it.
            if (rc == TWRC_NOTDSEVENT) return false;
            int twMessage = int.Parse(r[0]);
            if (twMessage == MSG_XFERREADY)
            {
                // Field 1 of an XFERREADY reply gives the pending count, and the transfers run
                // synchronously inside this call.
                pending = int.Parse(r[1]);
                Transfer();
            }
            else if (twMessage == MSG_CLOSEDSREQ || twMessage == MSG_CLOSEDSOK)
            {
                // A close request from the source disables it and reports the interface closed;
                // the source itself stays open.
                DisableSource();
                if (inNewProcess) NotifySourceUIClosed(); else NotifySourceUIClose();
            }
            // Any other source message is still reported as consumed.
            return true;
        }

        /// <summary>Transfers the pending images one by one to the hooks: those of this process,
        /// or those of the separate process when the scan runs there.</summary>
        private void Transfer()
        {
            // inNewProcess is read once, so all hooks in one batch come from the same set.
            bool other = inNewProcess;
            cancelled = false;
            // TransferIdle 0 blocks nested Event calls for the whole batch; the finally block
            // restores it even when an exception escapes.
            TransferIdle = 0;
            try
            {
                if (other) NotifyAllTransfersStarted(); else NotifyPreAllTransfers();
                // Any nonzero count, negative ones included, keeps the loop going; only a count of
                // 0 from the source or a cancel ends it.
                while (pending != 0 && !cancelled)
                {
                    // Image info is read before the pre-transfer hook, so the hook sees the coming
                    // image's size and resolution and may cancel through CancelTransfers.
                    ReadImageInfo();
                    if (other) HandlePreTransferStart(); else HandlePreTransfer();
                    if (cancelled) break;
                    Bitmap bitmap;
                    try
                    {
                        bitmap = TransferMode == TWICapSetupXFer.TWSX_MEMORY ? MemoryTransfer() : NativeTransfer();
                        // Reading extended info sits inside the try, so a failure there also
                        // counts as a failed transfer.
                        ReadExtendedInfo();
                    }
                    catch (TwainException)
                    {
                        // After a failure, the remaining transfers are reset, the error hook runs
                        // and the batch stops; the post-all hook still runs below.
                        pending = int.Parse(Source(DG_CONTROL, DAT_PENDINGXFERS, MSG_RESET)[0]);
                        if (other) NotifyTransferFailed(); else NotifyTransferError();
                        break;
                    }
                    // ENDXFER ends this image and returns how many remain; the bitmap reaches the
                    // hook only after that.
                    pending = int.Parse(Source(DG_CONTROL, DAT_PENDINGXFERS, MSG_ENDXFER)[0]);
                    if (other) DeliverBitmap(bitmap); else PostTransferBitmap(bitmap);
                }
                // The cancelled hook runs once, after the loop, whichever step saw the cancel.
                if (cancelled)
                {
                    if (other) NotifyTransferAborted(); else NotifyTransferCancelled();
                }
            }
            finally
            {
                TransferIdle = 1;
            }
            // These steps run only when no exception left the loop; an escaping exception skips
            // them.
            if (other) NotifyAllTransfersDone(); else NotifyPostAllTransfers();
            if (DisableSourceAfterAcquire)
            {
                DisableSource();
                if (other) NotifySourceUIClosed(); else NotifySourceUIClose();
            }
        }

        /// <summary>Cancels the rest of the transfers after a callback refused one.</summary>
        internal void CancelTransfers()
        {
            // Setting the flag alone stops the loop at its next check; the reset also tells the
            // source to drop what remains, and its reply updates pending.
            cancelled = true;
            if (pending != 0) pending = int.Parse(Source(DG_CONTROL, DAT_PENDINGXFERS, MSG_RESET)[0]);
        }

        private void ReadImageInfo()
        {
            // Fields 0 to 16 are x and y resolution, width, length, samples per pixel, eight
            // bits-per-sample entries at 5 to 12, bits per pixel, planar as 1, pixel type and
            // compression.
            string[] r = Source(DG_IMAGE, DAT_IMAGEINFO, MSG_GET);
            CurrentImageInfo.XResolution = (float)ParseDouble(r[0]);
            CurrentImageInfo.YResolution = (float)ParseDouble(r[1]);
            CurrentImageInfo.ImageWidth = int.Parse(r[2]);
            CurrentImageInfo.ImageLength = int.Parse(r[3]);
            CurrentImageInfo.SamplesPerPixel = int.Parse(r[4]);
            for (int i = 0; i < 8; i++) CurrentImageInfo.BitsPerSample[i] = short.Parse(r[5 + i]);
            CurrentImageInfo.BitsPerPixel = int.Parse(r[13]);
            CurrentImageInfo.Planar = r[14] == "1";
            CurrentImageInfo.PixelType = int.Parse(r[15]);
            CurrentImageInfo.Compression = int.Parse(r[16]);
            // The layout comes from a second request: the frame, then the document, page and frame
            // numbers.
            string[] layout = Source(DG_IMAGE, DAT_IMAGELAYOUT, MSG_GET);
            CurrentImageLayout.Frame = Frame(layout[0]);
            CurrentImageLayout.DocumentNumber = uint.Parse(layout[1]);
            CurrentImageLayout.PageNumber = uint.Parse(layout[2]);
            CurrentImageLayout.FrameNumber = uint.Parse(layout[3]);
        }

        /// <summary>Reads the barcode and magnetic fields of the image just transferred, when the query level asks for them.</summary>
        private void ReadExtendedInfo()
        {
            // Everything is cleared first so nothing from the previous image survives; new list
            // objects replace the old ones, so a list taken earlier keeps its old entries.
            HasExtendedInfo = false;
            BarcodeCount = 0;
            BarcodeTexts = new ItemList<string>();
            BarcodeFields = new ItemList<ExtendedInfo>();
            MagneticType = -1;
            MagneticData = null;
            // With extendedLevel 0 or less, nothing is requested and HasExtendedInfo stays false.
            if (extendedLevel <= 0) return;
            // The six entries are added in slot order, so that At(slot) lines up with
            // BarcodeSlots.
            foreach (TWEIBarcode field in BarcodeSlots) BarcodeFields.Add(new ExtendedInfo { InfoId = (ushort)field });
            // The request asks for the count, text and magnetic ids first, then the six barcode
            // ids.
            object[] ids = new object[] { TWEI_BARCODECOUNT, TWEI_BARCODETEXT, TWEI_MAGTYPE, TWEI_MAGDATA }.Concat(BarcodeSlots.Select(f => (object)(int)f)).ToArray();
            string[] r = Source(DG_IMAGE, DAT_EXTIMAGEINFO, MSG_GET, ids);
            // The reply is a run of groups: an id, a field skipped here, a count, then that many
            // values. A group with count 2 takes five fields and the next group starts five later;
            // the loop stops when fewer than three fields remain.
            for (int i = 0; i + 2 < r.Length; )
            {
                int id = int.Parse(r[i]), count = int.Parse(r[i + 2]);
                string[] values = r.Skip(i + 3).Take(count).ToArray();
                i += 3 + count;
                // Groups with no values change nothing; the barcode count and magnetic type take
                // only their first value.
                if (count == 0) continue;
                if (id == TWEI_BARCODECOUNT) BarcodeCount = int.Parse(values[0]);
                else if (id == TWEI_BARCODETEXT) BarcodeTexts.AddRange(values);
                else if (id == TWEI_MAGTYPE) MagneticType = int.Parse(values[0]);
                else if (id == TWEI_MAGDATA) MagneticData = Encoding.ASCII.GetBytes(values[0]);
                else if (GetBarcodeSlot((TWEIBarcode)id) is int slot && slot >= 0) BarcodeFields.At(slot).Values.AddRange(values.Select(uint.Parse));
            }
            // HasExtendedInfo becomes true only after the whole reply is read; a parse failure
            // leaves it false.
            HasExtendedInfo = true;
        }

        internal int GetBarcodeSlot(TWEIBarcode field)
        {
            // Returns -1 for a field that is not among the six.
            return Array.IndexOf(BarcodeSlots, field);
        }

        /// <summary>The rest of the extended information report: the magnetic data, when there is some.</summary>
        internal string BuildMagneticDataXml()
        {
            // The magnetic bytes are turned back into ASCII text as they stand and placed between
            // the element tags.
            return MagneticData == null ? string.Empty : string.Format("<Magnetic_Data Type=\"{0}\">{1}</Magnetic_Data>", MagneticType, Encoding.ASCII.GetString(MagneticData));
        }

        /// <summary>A native transfer hands over a DIB: header, palette, rows bottom-up padded to four bytes.</summary>
        private Bitmap NativeTransfer()
        {
            byte[] dib = Convert.FromBase64String(Source(DG_IMAGE, DAT_IMAGENATIVEXFER, MSG_GET)[0]);
            // These offsets follow BITMAPINFOHEADER: header size at 0, width at 4, height at 8,
            // bit count at 14 and colours used at 32.
            int width = BitConverter.ToInt32(dib, 4), height = BitConverter.ToInt32(dib, 8), bits = BitConverter.ToInt16(dib, 14), colors = BitConverter.ToInt32(dib, 32);
            // A colours-used count of 0 means a full palette for depths up to 8 bits; at 8 bits
            // that gives 256 entries.
            if (bits <= 8 && colors == 0) colors = 1 << bits;
            // Pixels start after the header and 4 bytes per palette entry, and rows are padded to
            // 4 bytes: 100 pixels at 24 bits give (2400+31)/32*4 = 300 bytes. A positive height
            // means bottom-up rows, a negative one top-down, and colour bytes are left as they
            // are.
            return MakeBitmap(width, Math.Abs(height), bits, dib, BitConverter.ToInt32(dib, 0) + colors * 4, (width * bits + 31) / 32 * 4, height > 0, false);
        }

        /// <summary>A memory transfer hands over strips of rows, top-down, colour in RGB order.</summary>
        private Bitmap MemoryTransfer()
        {
            // Field 2 of the memory setup reply sets the buffer size requested with every strip.
            int size = int.Parse(Source(DG_CONTROL, DAT_SETUPMEMXFER, MSG_GET)[2]);
            // Rows in the assembled image are packed to whole bytes with no padding: 100 pixels at
            // 1 bit take (100+7)/8 = 13 bytes.
            int bytesPerRow = (CurrentImageInfo.ImageWidth * CurrentImageInfo.BitsPerPixel + 7) / 8;
            byte[] image = new byte[bytesPerRow * CurrentImageInfo.ImageLength];
            do
            {
                string[] r = Source(DG_IMAGE, DAT_IMAGEMEMXFER, MSG_GET, size);
                // Each strip gives its bytes per row in field 1, its row count in field 3, its
                // first row in field 5 and its base64 data in field 6; only the first bytesPerRow
                // bytes of each strip row are copied, to row top + y.
                int stripRow = int.Parse(r[1]), rows = int.Parse(r[3]), top = int.Parse(r[5]);
                byte[] strip = Convert.FromBase64String(r[6]);
                for (int y = 0; y < rows; y++) Buffer.BlockCopy(strip, y * stripRow, image, (top + y) * bytesPerRow, bytesPerRow);
            }
            while (rc != TWRC_XFERDONE);
            return MakeBitmap(CurrentImageInfo.ImageWidth, CurrentImageInfo.ImageLength, CurrentImageInfo.BitsPerPixel, image, 0, bytesPerRow, false, true);
        }

        private Bitmap MakeBitmap(int width, int height, int bits, byte[] data, int offset, int stride, bool bottomUp, bool rgb)
        {
            // 1 and 8 bits become indexed formats; every other depth is built as 24-bit.
            PixelFormat format = bits == 1 ? PixelFormat.Format1bppIndexed : bits == 8 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            var bitmap = new Bitmap(width, height, format);
            if (bits <= 8)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    // Indexed images get an even grey ramp: with 2 entries, black then white; with
                    // 256, entry i is grey level i.
                    int v = i * 255 / (palette.Entries.Length - 1);
                    palette.Entries[i] = Color.FromArgb(v, v, v);
                }
                bitmap.Palette = palette;
            }
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            // length is the packed row size; the locked bitmap's stride may be larger, so each row
            // is copied to Scan0 plus y times Stride.
            int length = (width * bits + 7) / 8;
            byte[] row = new byte[length];
            for (int y = 0; y < height; y++)
            {
                // For bottom-up data, bitmap row y comes from source row height-1-y.
                Buffer.BlockCopy(data, offset + (bottomUp ? height - 1 - y : y) * stride, row, 0, length);
                // Only RGB 24-bit data has the first and third bytes of each pixel swapped, giving
                // the blue-first order of Format24bppRgb.
                for (int x = 0; rgb && bits == 24 && x < width; x++)
                {
                    byte red = row[3 * x];
                    row[3 * x] = row[3 * x + 2];
                    row[3 * x + 2] = red;
                }
                Marshal.Copy(row, 0, new IntPtr(locked.Scan0.ToInt64() + (long)y * locked.Stride), length);
            }
            bitmap.UnlockBits(locked);
            // The resolution comes from the image info read before the transfer.
            bitmap.SetResolution(CurrentImageInfo.XResolution, CurrentImageInfo.YResolution);
            return bitmap;
        }
        #endregion
    }
}
