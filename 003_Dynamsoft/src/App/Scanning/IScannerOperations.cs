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
        protected const int DG_CONTROL = 1, DG_IMAGE = 2;
        protected const int DAT_CAPABILITY = 1, DAT_EVENT = 2, DAT_IDENTITY = 3, DAT_PARENT = 4, DAT_PENDINGXFERS = 5,
            DAT_SETUPMEMXFER = 6, DAT_SETUPFILEXFER = 7, DAT_STATUS = 8, DAT_USERINTERFACE = 9, DAT_CUSTOMDSDATA = 0xc,
            DAT_IMAGEINFO = 0x101, DAT_IMAGELAYOUT = 0x102, DAT_IMAGEMEMXFER = 0x103, DAT_IMAGENATIVEXFER = 0x104, DAT_EXTIMAGEINFO = 0x10b;
        protected const int MSG_GET = 1, MSG_GETCURRENT = 2, MSG_GETDEFAULT = 3, MSG_GETFIRST = 4, MSG_GETNEXT = 5, MSG_SET = 6,
            MSG_RESET = 7, MSG_QUERYSUPPORT = 8, MSG_XFERREADY = 0x101, MSG_CLOSEDSREQ = 0x102, MSG_CLOSEDSOK = 0x103,
            MSG_OPENDSM = 0x301, MSG_CLOSEDSM = 0x302, MSG_OPENDS = 0x401, MSG_CLOSEDS = 0x402, MSG_USERSELECT = 0x403,
            MSG_DISABLEDS = 0x501, MSG_ENABLEDS = 0x502, MSG_ENABLEDSUIONLY = 0x503, MSG_PROCESSEVENT = 0x601, MSG_ENDXFER = 0x701;
        protected const int TWRC_FAILURE = 1, TWRC_NOTDSEVENT = 5, TWRC_XFERDONE = 6, TWRC_ENDOFLIST = 7;
        const ushort ICAP_XFERMECH = 0x103, TWTY_UINT16 = 4, TWTY_FRAME = 8, Unknown = ushort.MaxValue;
        const int TWEI_BARCODETEXT = 0x1202, TWEI_BARCODECOUNT = 0x1206, TWEI_MAGDATA = 0x1244, TWEI_MAGTYPE = 0x1245;
        /// <summary>The six numeric barcode fields, at their fixed slots in Buh.</summary>
        static readonly TWEIBarcode[] BarcodeSlots = { TWEIBarcode.TWEI_BARCODEX, TWEIBarcode.TWEI_BARCODEY, TWEIBarcode.TWEI_BARCODETYPE,
            TWEIBarcode.TWEI_BARCODEROTATION, TWEIBarcode.TWEI_BARCODECONFIDENCE, TWEIBarcode.TWEI_BARCODETEXTLENGTH };
        static string DsmPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainDsm.exe"); } }

        internal ErrorCode LastError;
        private TwainException lastException;

        private Func<string, string> dsmEntry;
        private Process dsmProcess;
        private readonly object dsmLock = new object();
        private Task opening;
        private bool dsmOpen, useTwainDsm, licensed, cancelled;
        private int appId, rc, pending;
        private IntPtr windowHandle;
        private Identity selected;
        protected bool inNewProcess, alwaysOnTop;
        protected int openTimeout, extendedLevel;

        /// <summary>BUW: this application's identity; BUw: the open source's.</summary>
        internal Identity BUW = new Identity(), BUw = new Identity();
        /// <summary>BuM: source open; BuJ: source enabled; Bui: 0 while images are transferred.</summary>
        internal bool BuM, BuJ;
        internal int Bui;

        private ushort BuN;
        private int itemCount;
        internal CapContainer Buc = new CapContainer();
        internal ushort BuD;
        internal double BuB;
        internal FileNameValue Bub;
        internal List<double> BUz = new List<double>();
        internal List<string> Bua = new List<string>();
        internal List<ImageRegion> BuA = new List<ImageRegion>();
        internal ImageRegion BuC = new ImageRegion();
        internal EnumIndexes Bue = new EnumIndexes();
        internal RangeValues Bud = new RangeValues();

        /// <summary>BUS: disable after acquiring; BUs: modal interface; BUT: show the interface.</summary>
        internal bool BUS, BUs, BUT;
        internal TWICapSetupXFer BuF;
        internal string BuP = string.Empty;
        private ushort fileFormat;
        internal ImageInfo BUZ = new ImageInfo();
        internal ImageLayout BUy = new ImageLayout();
        internal bool BuQ;
        internal int BuH;
        internal ItemList<string> BuI = new ItemList<string>();
        internal ItemList<ExtendedInfo> Buh = new ItemList<ExtendedInfo>();
        internal int BuO = -1;
        internal byte[] Buo;

        public abstract void NotifyPreAllTransfers();
        public abstract void HandlePreTransfer();
        public abstract void PostTransferBitmap(Bitmap bitmap);
        public abstract void NotifyPostAllTransfers();
        public abstract void NotifyTransferCancelled();
        public abstract void NotifyTransferError();
        public abstract void NotifySourceUIClose();
        public abstract void NotifyAllTransfersStarted();
        public abstract void HandlePreTransferStart();
        public abstract void DeliverBitmap(Bitmap bitmap);
        public abstract void NotifyAllTransfersDone();
        public abstract void NotifyTransferAborted();
        public abstract void NotifyTransferFailed();
        public abstract void NotifySourceUIClosed();

        #region Errors
        internal void A(ErrorCode code)
        {
            LastError = code;
            lastException = null;
            if (code != ErrorCode.Succeed)
            {
                Logger.A(Logger.LogVerbosity.Basic, "Error " + code);
            }
        }

        /// <summary>A TwainException keeps its code; anything else is recorded as TWCC_BUMMER with its cause.</summary>
        internal void A(Exception exception)
        {
            lastException = exception as TwainException ?? new TwainException(ErrorCode.TWCC_BUMMER, exception);
            LastError = lastException.Code;
        }

        internal TwainException g()
        {
            return lastException != null ? lastException.Copy() : new TwainException(LastError);
        }

        private TwainException Fail(ErrorCode code)
        {
            A(code);
            return g();
        }
        #endregion

        #region Calls to the manager
        /// <summary>Sends one triplet; a failure is turned into the source's or manager's condition code and thrown.</summary>
        private string[] Call(int dest, int dg, int dat, int msg, params object[] data)
        {
            string[] reply = Send(dest, dg, dat, msg, data);
            rc = int.Parse(reply[0]);
            if (rc == TWRC_FAILURE)
            {
                string[] status = Send(dest, DG_CONTROL, DAT_STATUS, MSG_GET, new object[0]);
                int code = status.Length > 1 ? int.Parse(status[1]) : 0;
                throw Fail(code == 0 ? ErrorCode.TWCC_BUMMER : (ErrorCode)code);
            }
            return reply.Skip(1).ToArray();
        }

        private string[] Send(int dest, int dg, int dat, int msg, object[] data)
        {
            string request = string.Join("\t", new object[] { appId, dest, dg, dat, msg }.Concat(data).Select(Text).ToArray());
            string reply = null;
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
            if (reply == null)
            {
                throw Fail(ErrorCode.TWERR_OPENDSM);
            }
            Logger.A(Logger.LogVerbosity.Detailed, Shorten(request) + " -> " + Shorten(reply));
            return reply.Split('\t');
        }

        private static string Shorten(string text)
        {
            return text.Length > 200 ? text.Substring(0, 200) + "..." : text;
        }

        private static string Text(object value)
        {
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is IntPtr) return ((IntPtr)value).ToInt64().ToString();
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            ImageRegion region = value as ImageRegion;
            if (region != null) return string.Join(",", new[] { region.BZo, region.BZP, region.BZp, region.BZQ }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)).ToArray());
            return (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty).Replace('\t', ' ').Replace('\n', ' ');
        }

        private static double D(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static ImageRegion Frame(string text)
        {
            float[] f = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new ImageRegion { BZo = f[0], BZP = f[1], BZp = f[2], BZQ = f[3] };
        }

        private string[] Manager(int dat, int msg, params object[] data)
        {
            if (!dsmOpen) throw Fail(ErrorCode.TWCC_SEQERROR);
            return Call(0, DG_CONTROL, dat, msg, data);
        }

        protected string[] Source(int dg, int dat, int msg, params object[] data)
        {
            if (!BuM) throw Fail(ErrorCode.TWCC_SEQERROR);
            return Call(BUw.Id, dg, dat, msg, data);
        }
        #endregion

        #region Manager and sources
        internal bool V()
        {
            if (dsmOpen) return true;
            if (!File.Exists(DsmPath)) throw Fail(ErrorCode.TWERR_OPENDSM);
            if (inNewProcess)
            {
                A(true);
            }
            else if (dsmEntry == null)
            {
                MethodInfo entry = Assembly.LoadFrom(DsmPath).GetType("TwainDsm.Dsm").GetMethod("Entry");
                dsmEntry = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), entry);
            }
            appId = 0;
            string[] reply = Call(0, DG_CONTROL, DAT_PARENT, MSG_OPENDSM, windowHandle, useTwainDsm ? "TWAINDSM" : "twain_32", BUW.BXc, BUW.BXD, BUW.BXd, BUW.BXa.Byw);
            appId = int.Parse(reply[0]);
            dsmOpen = true;
            return true;
        }

        internal bool v()
        {
            WaitForOpening();
            if (!dsmOpen) return true;
            W();
            Call(0, DG_CONTROL, DAT_PARENT, MSG_CLOSEDSM, windowHandle);
            dsmOpen = false;
            selected = null;
            return true;
        }

        /// <summary>A(true) starts the manager's child process; A(false) ends it, and with it all it had open.</summary>
        internal void A(bool start)
        {
            if (start && dsmProcess == null)
            {
                var info = new ProcessStartInfo(DsmPath) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, CreateNoWindow = true, StandardOutputEncoding = new UTF8Encoding(false) };
                dsmProcess = Process.Start(info);
            }
            if (start || dsmProcess == null) return;
            WaitForOpening();
            lock (dsmLock)
            {
                try
                {
                    dsmProcess.StandardInput.Close();
                    if (!dsmProcess.WaitForExit(5000)) dsmProcess.Kill();
                }
                catch (Exception)
                {
                }
                dsmProcess.Dispose();
                dsmProcess = null;
            }
            dsmOpen = BuM = BuJ = false;
        }

        private List<Identity> Sources()
        {
            var list = new List<Identity>();
            for (string[] r = Manager(DAT_IDENTITY, MSG_GETFIRST); rc != TWRC_ENDOFLIST; r = Manager(DAT_IDENTITY, MSG_GETNEXT))
            {
                list.Add(ToIdentity(r));
            }
            return list;
        }

        private static Identity ToIdentity(string[] r)
        {
            return new Identity { Id = int.Parse(r[0]), BXc = (StringValue)r[1], BXD = (StringValue)r[2], BXd = (StringValue)r[3] };
        }

        private Identity SourceAt(int index)
        {
            List<Identity> list = Sources();
            if (index < 0 || index >= list.Count) throw Fail(ErrorCode.TWERR_INDEX);
            return list[index];
        }

        internal short U() { return (short)Sources().Count; }

        internal string B(int index) { return (string)SourceAt(index).BXd; }

        internal string u() { return (string)ToIdentity(Manager(DAT_IDENTITY, MSG_GETDEFAULT)).BXd; }

        internal bool w()
        {
            selected = ToIdentity(Manager(DAT_IDENTITY, MSG_USERSELECT));
            return true;
        }

        internal bool a(int index)
        {
            selected = SourceAt(index);
            return true;
        }

        /// <summary>Opens the selected source (the default one when none is), waiting at most the open timeout when one is set.</summary>
        internal bool t()
        {
            WaitForOpening();
            if (!dsmOpen)
            {
                A(ErrorCode.TWCC_SEQERROR);
                return false;
            }
            if (BuM) return true;
            Identity source = selected ?? ToIdentity(Manager(DAT_IDENTITY, MSG_GETDEFAULT));
            object late = new object();
            bool timedOut = false;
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
            if (openTimeout > 0 && !((IAsyncResult)open).AsyncWaitHandle.WaitOne(openTimeout))
            {
                lock (late) timedOut = !open.IsCompleted;
                if (timedOut)
                {
                    A(ErrorCode.TWERR_OPERATION_TIMEOUT);
                    return false;
                }
            }
            BUw = ToIdentity(open.GetAwaiter().GetResult());
            BuM = true;
            return true;
        }

        private void WaitForOpening()
        {
            if (opening != null) ((IAsyncResult)opening).AsyncWaitHandle.WaitOne();
            opening = null;
        }

        internal bool W()
        {
            if (!BuM) return true;
            if (BuJ) S();
            Call(0, DG_CONTROL, DAT_IDENTITY, MSG_CLOSEDS, BUw.Id);
            BuM = false;
            BUw = new Identity();
            return true;
        }

        internal bool X() { return useTwainDsm; }

        internal void B(bool value) { useTwainDsm = value; }

        internal void A(IntPtr handle) { windowHandle = handle; }

        internal void C(bool value) { inNewProcess = value; }

        internal void b(bool value) { licensed = value; }
        #endregion

        #region Capabilities
        private bool IsText { get { return BuD >= 9 && BuD <= 13; } }

        internal bool A(TWCapability capability)
        {
            BuN = (ushort)capability;
            Buc.BXG = 0;
            BuD = Unknown;
            itemCount = 0;
            BUz.Clear();
            Bua.Clear();
            BuA.Clear();
            return true;
        }

        internal ushort n() { return BuN; }

        internal bool A(TWCapType type)
        {
            Buc.BXG = (ushort)type;
            return true;
        }

        internal int k() { return itemCount; }

        internal void A(int count) { itemCount = count; }

        internal bool m() { return ReadCapability(MSG_GET); }

        internal bool N() { return ReadCapability(MSG_GETCURRENT); }

        internal bool M() { return ReadCapability(MSG_GETDEFAULT); }

        internal bool l() { return ReadCapability(MSG_RESET); }

        /// <summary>Whether the source supports any of the TWQC operations asked for.</summary>
        internal bool A(uint operations)
        {
            try
            {
                return (uint.Parse(Source(DG_CONTROL, DAT_CAPABILITY, MSG_QUERYSUPPORT, BuN, (ushort)TWCapType.TWON_ONEVALUE, 0)[3]) & operations) != 0;
            }
            catch (TwainException)
            {
                return false;
            }
        }

        /// <summary>Copies the source's container into BuB/Bub/BuC (the current value), the item lists, Bue and Bud.</summary>
        private bool ReadCapability(int msg)
        {
            string[] r = Source(DG_CONTROL, DAT_CAPABILITY, msg, BuN, 0, 0);
            Buc.BXG = ushort.Parse(r[1]);
            BuD = ushort.Parse(r[2]);
            BUz.Clear();
            Bua.Clear();
            BuA.Clear();
            int first = 3, count = 1, current = 0;
            switch ((TWCapType)Buc.BXG)
            {
                case TWCapType.TWON_RANGE:
                    Bud.BZY = D(r[3]);
                    Bud.BZy = D(r[4]);
                    Bud.BZZ = D(r[5]);
                    Bud.BZz = D(r[6]);
                    Bud.BzA = D(r[7]);
                    first = 7;
                    break;
                case TWCapType.TWON_ENUMERATION:
                    Bue.BXj = uint.Parse(r[3]);
                    Bue.BXK = uint.Parse(r[4]);
                    count = int.Parse(r[5]);
                    current = (int)Bue.BXj;
                    first = 6;
                    break;
                case TWCapType.TWON_ARRAY:
                    count = int.Parse(r[3]);
                    first = 4;
                    break;
            }
            for (int i = 0; i < count; i++)
            {
                string item = r[first + i];
                if (BuD == TWTY_FRAME) BuA.Add(Frame(item));
                else if (IsText) Bua.Add(item);
                else BUz.Add(D(item));
            }
            itemCount = count;
            if (current < count)
            {
                string item = r[first + current];
                if (BuD == TWTY_FRAME) BuC = Frame(item);
                else if (IsText) Bub = (FileNameValue)item;
                else BuB = D(item);
            }
            return true;
        }

        /// <summary>Sends the container as it stands; an item type not yet known is asked of the source first.</summary>
        internal bool L()
        {
            if (BuD == Unknown)
            {
                BuD = ushort.Parse(Source(DG_CONTROL, DAT_CAPABILITY, MSG_GETCURRENT, BuN, 0, 0)[2]);
            }
            var data = new List<object> { BuN, Buc.BXG, BuD };
            IEnumerable<object> items = (BuD == TWTY_FRAME ? BuA.Cast<object>() : IsText ? Bua.Cast<object>() : BUz.Cast<object>()).Take(itemCount);
            switch ((TWCapType)Buc.BXG)
            {
                case TWCapType.TWON_RANGE:
                    data.AddRange(new object[] { Bud.BZY, Bud.BZy, Bud.BZZ, Bud.BZz, Bud.BzA });
                    break;
                case TWCapType.TWON_ENUMERATION:
                    data.AddRange(new object[] { Bue.BXj, Bue.BXK, itemCount });
                    data.AddRange(items);
                    break;
                case TWCapType.TWON_ARRAY:
                    data.Add(itemCount);
                    data.AddRange(items);
                    break;
                default:
                    data.Add(BuD == TWTY_FRAME ? BuC : IsText ? (object)(string)Bub : BuB);
                    break;
            }
            Source(DG_CONTROL, DAT_CAPABILITY, MSG_SET, data.ToArray());
            return true;
        }
        #endregion

        #region Layout, custom data, file transfer
        internal bool I()
        {
            Source(DG_IMAGE, DAT_IMAGELAYOUT, MSG_RESET);
            return true;
        }

        protected void Layout(int msg, out float left, out float top, out float right, out float bottom)
        {
            ImageRegion frame = Frame(Source(DG_IMAGE, DAT_IMAGELAYOUT, msg)[0]);
            left = frame.BZo;
            top = frame.BZP;
            right = frame.BZp;
            bottom = frame.BZQ;
        }

        internal bool A(out byte[] data)
        {
            data = Convert.FromBase64String(Source(DG_CONTROL, DAT_CUSTOMDSDATA, MSG_GET)[0]);
            return true;
        }

        internal bool A(byte[] data)
        {
            Source(DG_CONTROL, DAT_CUSTOMDSDATA, MSG_SET, Convert.ToBase64String(data));
            return true;
        }

        internal bool a(string fileName)
        {
            return A(File.ReadAllBytes(fileName));
        }

        internal bool A(FileNameValue fileName, ushort format)
        {
            BuP = (string)fileName ?? string.Empty;
            fileFormat = format;
            if (BuM) Source(DG_CONTROL, DAT_SETUPFILEXFER, MSG_SET, BuP, format);
            return true;
        }

        internal void A(TWICapSetupXFer mode) { BuF = mode; }
        #endregion

        #region Acquisition
        internal int j() { return pending; }

        /// <summary>Enables the source in the transfer mode chosen; without an interface the images come at once.</summary>
        internal bool T()
        {
            if (!BuM)
            {
                A(ErrorCode.TWCC_SEQERROR);
                return false;
            }
            Source(DG_CONTROL, DAT_CAPABILITY, MSG_SET, ICAP_XFERMECH, (ushort)TWCapType.TWON_ONEVALUE, TWTY_UINT16, (int)BuF);
            Source(DG_CONTROL, DAT_USERINTERFACE, MSG_ENABLEDS, BUT, BUs, windowHandle, alwaysOnTop);
            BuJ = true;
            Bui = 1;
            if (!BUT) Event(0, 0);
            return true;
        }

        internal bool s()
        {
            Source(DG_CONTROL, DAT_USERINTERFACE, MSG_ENABLEDSUIONLY, true, BUs, windowHandle, alwaysOnTop);
            BuJ = true;
            Bui = 1;
            return true;
        }

        internal bool S()
        {
            Source(DG_CONTROL, DAT_USERINTERFACE, MSG_DISABLEDS);
            BuJ = false;
            return true;
        }

        /// <summary>Hands a window message to the enabled source; true when the source consumed it.</summary>
        protected bool Event(int message, long wParam)
        {
            if (!BuJ || Bui == 0) return false;
            string[] r = Source(DG_CONTROL, DAT_EVENT, MSG_PROCESSEVENT, message, wParam);
            if (rc == TWRC_NOTDSEVENT) return false;
            int twMessage = int.Parse(r[0]);
            if (twMessage == MSG_XFERREADY)
            {
                pending = int.Parse(r[1]);
                Transfer();
            }
            else if (twMessage == MSG_CLOSEDSREQ || twMessage == MSG_CLOSEDSOK)
            {
                S();
                if (inNewProcess) NotifySourceUIClosed(); else NotifySourceUIClose();
            }
            return true;
        }

        /// <summary>Transfers the pending images one by one to the hooks: those of this process,
        /// or those of the separate process when the scan runs there.</summary>
        private void Transfer()
        {
            bool other = inNewProcess;
            cancelled = false;
            Bui = 0;
            try
            {
                if (other) NotifyAllTransfersStarted(); else NotifyPreAllTransfers();
                while (pending != 0 && !cancelled)
                {
                    ReadImageInfo();
                    if (other) HandlePreTransferStart(); else HandlePreTransfer();
                    if (cancelled) break;
                    Bitmap bitmap;
                    try
                    {
                        bitmap = BuF == TWICapSetupXFer.TWSX_MEMORY ? MemoryTransfer() : NativeTransfer();
                        ReadExtendedInfo();
                    }
                    catch (TwainException)
                    {
                        pending = int.Parse(Source(DG_CONTROL, DAT_PENDINGXFERS, MSG_RESET)[0]);
                        if (other) NotifyTransferFailed(); else NotifyTransferError();
                        break;
                    }
                    pending = int.Parse(Source(DG_CONTROL, DAT_PENDINGXFERS, MSG_ENDXFER)[0]);
                    if (other) DeliverBitmap(bitmap); else PostTransferBitmap(bitmap);
                }
                if (cancelled)
                {
                    if (other) NotifyTransferAborted(); else NotifyTransferCancelled();
                }
            }
            finally
            {
                Bui = 1;
            }
            if (other) NotifyAllTransfersDone(); else NotifyPostAllTransfers();
            if (BUS)
            {
                S();
                if (other) NotifySourceUIClosed(); else NotifySourceUIClose();
            }
        }

        /// <summary>Cancels the rest of the transfers after a callback refused one.</summary>
        internal void O()
        {
            cancelled = true;
            if (pending != 0) pending = int.Parse(Source(DG_CONTROL, DAT_PENDINGXFERS, MSG_RESET)[0]);
        }

        private void ReadImageInfo()
        {
            string[] r = Source(DG_IMAGE, DAT_IMAGEINFO, MSG_GET);
            BUZ.BZq = (float)D(r[0]);
            BUZ.BZR = (float)D(r[1]);
            BUZ.BZr = int.Parse(r[2]);
            BUZ.BZS = int.Parse(r[3]);
            BUZ.BZs = int.Parse(r[4]);
            for (int i = 0; i < 8; i++) BUZ.BZT[i] = short.Parse(r[5 + i]);
            BUZ.BZt = int.Parse(r[13]);
            BUZ.BZU = r[14] == "1";
            BUZ.BZu = int.Parse(r[15]);
            BUZ.BZV = int.Parse(r[16]);
            string[] layout = Source(DG_IMAGE, DAT_IMAGELAYOUT, MSG_GET);
            BUy.BZv = Frame(layout[0]);
            BUy.BZW = uint.Parse(layout[1]);
            BUy.BZw = uint.Parse(layout[2]);
            BUy.BZX = uint.Parse(layout[3]);
        }

        /// <summary>Reads the barcode and magnetic fields of the image just transferred, when the query level asks for them.</summary>
        private void ReadExtendedInfo()
        {
            BuQ = false;
            BuH = 0;
            BuI = new ItemList<string>();
            Buh = new ItemList<ExtendedInfo>();
            BuO = -1;
            Buo = null;
            if (extendedLevel <= 0) return;
            foreach (TWEIBarcode field in BarcodeSlots) Buh.Add(new ExtendedInfo { InfoId = (ushort)field });
            object[] ids = new object[] { TWEI_BARCODECOUNT, TWEI_BARCODETEXT, TWEI_MAGTYPE, TWEI_MAGDATA }.Concat(BarcodeSlots.Select(f => (object)(int)f)).ToArray();
            string[] r = Source(DG_IMAGE, DAT_EXTIMAGEINFO, MSG_GET, ids);
            for (int i = 0; i + 2 < r.Length; )
            {
                int id = int.Parse(r[i]), count = int.Parse(r[i + 2]);
                string[] values = r.Skip(i + 3).Take(count).ToArray();
                i += 3 + count;
                if (count == 0) continue;
                if (id == TWEI_BARCODECOUNT) BuH = int.Parse(values[0]);
                else if (id == TWEI_BARCODETEXT) BuI.AddRange(values);
                else if (id == TWEI_MAGTYPE) BuO = int.Parse(values[0]);
                else if (id == TWEI_MAGDATA) Buo = Encoding.ASCII.GetBytes(values[0]);
                else if (A((TWEIBarcode)id) is int slot && slot >= 0) Buh.A(slot).Bza.AddRange(values.Select(uint.Parse));
            }
            BuQ = true;
        }

        internal int A(TWEIBarcode field)
        {
            return Array.IndexOf(BarcodeSlots, field);
        }

        /// <summary>The rest of the extended information report: the magnetic data, when there is some.</summary>
        internal string y()
        {
            return Buo == null ? string.Empty : string.Format("<Magnetic_Data Type=\"{0}\">{1}</Magnetic_Data>", BuO, Encoding.ASCII.GetString(Buo));
        }

        /// <summary>A native transfer hands over a DIB: header, palette, rows bottom-up padded to four bytes.</summary>
        private Bitmap NativeTransfer()
        {
            byte[] dib = Convert.FromBase64String(Source(DG_IMAGE, DAT_IMAGENATIVEXFER, MSG_GET)[0]);
            int width = BitConverter.ToInt32(dib, 4), height = BitConverter.ToInt32(dib, 8), bits = BitConverter.ToInt16(dib, 14), colors = BitConverter.ToInt32(dib, 32);
            if (bits <= 8 && colors == 0) colors = 1 << bits;
            return MakeBitmap(width, Math.Abs(height), bits, dib, BitConverter.ToInt32(dib, 0) + colors * 4, (width * bits + 31) / 32 * 4, height > 0, false);
        }

        /// <summary>A memory transfer hands over strips of rows, top-down, colour in RGB order.</summary>
        private Bitmap MemoryTransfer()
        {
            int size = int.Parse(Source(DG_CONTROL, DAT_SETUPMEMXFER, MSG_GET)[2]);
            int bytesPerRow = (BUZ.BZr * BUZ.BZt + 7) / 8;
            byte[] image = new byte[bytesPerRow * BUZ.BZS];
            do
            {
                string[] r = Source(DG_IMAGE, DAT_IMAGEMEMXFER, MSG_GET, size);
                int stripRow = int.Parse(r[1]), rows = int.Parse(r[3]), top = int.Parse(r[5]);
                byte[] strip = Convert.FromBase64String(r[6]);
                for (int y = 0; y < rows; y++) Buffer.BlockCopy(strip, y * stripRow, image, (top + y) * bytesPerRow, bytesPerRow);
            }
            while (rc != TWRC_XFERDONE);
            return MakeBitmap(BUZ.BZr, BUZ.BZS, BUZ.BZt, image, 0, bytesPerRow, false, true);
        }

        private Bitmap MakeBitmap(int width, int height, int bits, byte[] data, int offset, int stride, bool bottomUp, bool rgb)
        {
            PixelFormat format = bits == 1 ? PixelFormat.Format1bppIndexed : bits == 8 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            var bitmap = new Bitmap(width, height, format);
            if (bits <= 8)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    int v = i * 255 / (palette.Entries.Length - 1);
                    palette.Entries[i] = Color.FromArgb(v, v, v);
                }
                bitmap.Palette = palette;
            }
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            int length = (width * bits + 7) / 8;
            byte[] row = new byte[length];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(data, offset + (bottomUp ? height - 1 - y : y) * stride, row, 0, length);
                for (int x = 0; rgb && bits == 24 && x < width; x++)
                {
                    byte red = row[3 * x];
                    row[3 * x] = row[3 * x + 2];
                    row[3 * x + 2] = red;
                }
                Marshal.Copy(row, 0, new IntPtr(locked.Scan0.ToInt64() + (long)y * locked.Stride), length);
            }
            bitmap.UnlockBits(locked);
            bitmap.SetResolution(BUZ.BZq, BUZ.BZR);
            return bitmap;
        }
        #endregion
    }
}
