// Part of the TWAIN data source manager stand-in: one virtual scanner, with its own capability
// table, image layout, custom data, feeder and virtual user interface. Pages are drawn plainly at
// frame x resolution in the negotiated pixel type; each carries one barcode, and the duplex
// scanner also magnetic (MICR) data, all computed from the page and the settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace TwainDsm
{
    class Cap
    {
        public int Id, ItemType, Container;
        public List<string> Items = new List<string>();
        public double Min, Max, Step;
        public string Default, Current;
        public bool ReadOnly;
        public Func<double, bool> Valid = v => true;
        public bool IsText => ItemType >= TWTY_STR32 && ItemType <= 0xd;
        public const int TWTY_INT16 = 1, TWTY_UINT16 = 4, TWTY_BOOL = 6, TWTY_FIX32 = 7, TWTY_FRAME = 8, TWTY_STR32 = 9, TWTY_STR128 = 0xb;
        public const int TWON_ARRAY = 3, TWON_ENUMERATION = 4, TWON_ONEVALUE = 5, TWON_RANGE = 6;
    }

    class VirtualSource
    {
        const int CAP_XFERCOUNT = 1, ICAP_PIXELTYPE = 0x101, ICAP_UNITS = 0x102, ICAP_XFERMECH = 0x103, CAP_AUTHOR = 0x1000,
            CAP_FEEDERENABLED = 0x1002, CAP_FEEDERLOADED = 0x1003, CAP_SUPPORTEDCAPS = 0x1005, CAP_AUTOFEED = 0x1007,
            CAP_FEEDPAGE = 0x1009, CAP_REWINDPAGE = 0x100a, CAP_INDICATORS = 0x100b, CAP_PAPERDETECTABLE = 0x100d,
            CAP_UICONTROLLABLE = 0x100e, CAP_DEVICEONLINE = 0x100f, CAP_AUTOSCAN = 0x1010, CAP_DUPLEX = 0x1012,
            CAP_DUPLEXENABLED = 0x1013, ICAP_AUTOBRIGHT = 0x1100, ICAP_BRIGHTNESS = 0x1101, ICAP_CONTRAST = 0x1103,
            ICAP_HALFTONES = 0x1109, ICAP_FRAMES = 0x1114, ICAP_XRESOLUTION = 0x1118, ICAP_YRESOLUTION = 0x1119,
            ICAP_PIXELFLAVOR = 0x111f, ICAP_SUPPORTEDSIZES = 0x1122, ICAP_BITDEPTH = 0x112b;
        const int TWEI_BARCODEX = 0x1200, TWEI_BARCODEY = 0x1201, TWEI_BARCODETEXT = 0x1202, TWEI_BARCODETYPE = 0x1203,
            TWEI_BARCODECOUNT = 0x1206, TWEI_BARCODECONFIDENCE = 0x1207, TWEI_BARCODEROTATION = 0x1208,
            TWEI_BARCODETEXTLENGTH = 0x1209, TWEI_MAGDATA = 0x1244, TWEI_MAGTYPE = 0x1245;
        const int WM_CLOSE = 0x10, WM_COMMAND = 0x111, FeederCapacity = 3;
        const long MemoryLimit = 64L << 20;
        static readonly double[] Physical = { 0, 0, 8.5, 14 };

        public readonly int Id;
        public readonly string Name;
        public int State = 3;
        readonly bool duplex;
        readonly int openDelay;
        Dictionary<int, Cap> caps;
        List<double[]> frames;
        int status, feeder, pending, documents, pages, memoryRow;
        bool showUI, uiOnly;
        string fileName = "", fileFormat = "0";
        string[] ui = new string[0];
        Page page;

        public VirtualSource(int id, string name, bool duplex, int openDelay)
        {
            Id = id;
            Name = name;
            this.duplex = duplex;
            this.openDelay = openDelay;
        }

        /// <summary>Opening warms the scanner up and starts it from its defaults.</summary>
        public void Open()
        {
            Thread.Sleep(openDelay);
            caps = new Dictionary<int, Cap>();
            Func<double, bool> flag = v => v == 0 || v == 1;
            Add(CAP_XFERCOUNT, Cap.TWTY_INT16, Cap.TWON_ONEVALUE, "-1").Valid = v => v == -1 || (v >= 1 && v <= 32767);
            Add(ICAP_PIXELTYPE, Cap.TWTY_UINT16, Cap.TWON_ENUMERATION, "2", "0", "1", "2");
            Add(ICAP_BITDEPTH, Cap.TWTY_UINT16, Cap.TWON_ENUMERATION, "24", "24");
            Add(ICAP_UNITS, Cap.TWTY_UINT16, Cap.TWON_ENUMERATION, "0", "0", "1");
            Add(ICAP_XFERMECH, Cap.TWTY_UINT16, Cap.TWON_ENUMERATION, "0", "0", "1", "2");
            Add(ICAP_PIXELFLAVOR, Cap.TWTY_UINT16, Cap.TWON_ENUMERATION, "0", "0", "1");
            Add(ICAP_SUPPORTEDSIZES, Cap.TWTY_UINT16, Cap.TWON_ENUMERATION, "3", "0", "1", "3");
            Add(ICAP_HALFTONES, Cap.TWTY_STR32, Cap.TWON_ENUMERATION, "None", "None", "Bayer", "Spiral");
            Add(ICAP_FRAMES, Cap.TWTY_FRAME, Cap.TWON_ENUMERATION, "");
            foreach (int id in new[] { ICAP_XRESOLUTION, ICAP_YRESOLUTION })
                Range(Add(id, Cap.TWTY_FIX32, Cap.TWON_RANGE, "100"), 50, 600, 50);
            foreach (int id in new[] { ICAP_BRIGHTNESS, ICAP_CONTRAST })
                Range(Add(id, Cap.TWTY_FIX32, Cap.TWON_RANGE, "0"), -1000, 1000, 1);
            foreach (int id in new[] { CAP_FEEDERENABLED, CAP_AUTOFEED, CAP_INDICATORS })
                Add(id, Cap.TWTY_BOOL, Cap.TWON_ONEVALUE, "1").Valid = flag;
            foreach (int id in new[] { CAP_AUTOSCAN, ICAP_AUTOBRIGHT, CAP_FEEDPAGE, CAP_REWINDPAGE })
                Add(id, Cap.TWTY_BOOL, Cap.TWON_ONEVALUE, "0").Valid = flag;
            foreach (int id in new[] { CAP_FEEDERLOADED, CAP_PAPERDETECTABLE, CAP_UICONTROLLABLE, CAP_DEVICEONLINE })
                Add(id, Cap.TWTY_BOOL, Cap.TWON_ONEVALUE, "1").ReadOnly = true;
            Add(CAP_DUPLEX, Cap.TWTY_UINT16, Cap.TWON_ONEVALUE, duplex ? "1" : "0").ReadOnly = true;
            if (duplex)
                Add(CAP_DUPLEXENABLED, Cap.TWTY_BOOL, Cap.TWON_ONEVALUE, "0").Valid = flag;
            Add(CAP_AUTHOR, Cap.TWTY_STR128, Cap.TWON_ONEVALUE, "").Valid = v => false;
            Cap supported = Add(CAP_SUPPORTEDCAPS, Cap.TWTY_UINT16, Cap.TWON_ARRAY, "");
            supported.Items = caps.Keys.Select(k => k.ToString()).ToList();
            supported.ReadOnly = true;
            frames = new List<double[]> { Size(3) };
            feeder = FeederCapacity;
            State = 4;
        }

        Cap Add(int id, int type, int container, string value, params string[] items)
        {
            var cap = new Cap { Id = id, ItemType = type, Container = container, Default = value, Current = value, Items = items.ToList() };
            caps[id] = cap;
            return cap;
        }

        static void Range(Cap cap, double min, double max, double step) { cap.Min = min; cap.Max = max; cap.Step = step; }

        static double[] Size(int size) => size == 1 ? new[] { 0, 0, 8.27, 11.69 } : size == 3 ? new[] { 0, 0, 8.5, 11.0 } : (double[])Physical.Clone();

        double Value(int id) => Dsm.Number(caps[id].Current);
        double UnitFactor => Value(ICAP_UNITS) == 1 ? 2.54 : 1;
        string FrameText(double[] f) => string.Join(",", f.Select(v => Dsm.Text(v * UnitFactor)));

        double[] ParseFrame(string text)
        {
            double[] f = text.Split(',').Select(v => Dsm.Number(v) / UnitFactor).ToArray();
            bool inside = f.Length == 4 && f[0] >= 0 && f[1] >= 0 && f[0] < f[2] && f[1] < f[3] && f[2] <= Physical[2] + 1e-6 && f[3] <= Physical[3] + 1e-6;
            if (!inside) throw new ArgumentException();
            return f;
        }

        public Reply Call(int dg, int dat, int msg, string[] data)
        {
            if (dg == Dsm.DG_CONTROL && dat == Dsm.DAT_STATUS)
            {
                int last = status;
                status = 0;
                return new Reply(Dsm.TWRC_SUCCESS, 0, last);
            }
            Reply reply;
            try
            {
                reply = Dispatch(dg * 0x1000000 + dat * 0x1000 + msg, data);
            }
            catch (FormatException) { reply = Fail(Dsm.TWCC_BADVALUE); }
            catch (ArgumentException) { reply = Fail(Dsm.TWCC_BADVALUE); }
            catch (IndexOutOfRangeException) { reply = Fail(Dsm.TWCC_BADVALUE); }
            status = reply.Cc;
            return reply;
        }

        static Reply Fail(int cc) => new Reply(Dsm.TWRC_FAILURE, cc);
        static Reply Ok(params object[] data) => new Reply(Dsm.TWRC_SUCCESS, 0, data);

        Reply Dispatch(int triplet, string[] data)
        {
            const int C = Dsm.DG_CONTROL * 0x1000000, I = Dsm.DG_IMAGE * 0x1000000;
            switch (triplet)
            {
                case C + Dsm.DAT_CAPABILITY * 0x1000 + Dsm.MSG_GET:
                case C + Dsm.DAT_CAPABILITY * 0x1000 + Dsm.MSG_GETCURRENT:
                case C + Dsm.DAT_CAPABILITY * 0x1000 + Dsm.MSG_GETDEFAULT:
                case C + Dsm.DAT_CAPABILITY * 0x1000 + Dsm.MSG_SET:
                case C + Dsm.DAT_CAPABILITY * 0x1000 + Dsm.MSG_RESET:
                case C + Dsm.DAT_CAPABILITY * 0x1000 + Dsm.MSG_QUERYSUPPORT:
                    return Capability(triplet & 0xfff, data);
                case I + Dsm.DAT_IMAGELAYOUT * 0x1000 + Dsm.MSG_GET:
                    return Ok(FrameText(frames[0]), documents, pages, 1);
                case I + Dsm.DAT_IMAGELAYOUT * 0x1000 + Dsm.MSG_GETDEFAULT:
                    return Ok(FrameText(Size(3)), 0, 0, 0);
                case I + Dsm.DAT_IMAGELAYOUT * 0x1000 + Dsm.MSG_SET:
                    if (State != 4) return Fail(Dsm.TWCC_SEQERROR);
                    frames = new List<double[]> { ParseFrame(data[0]) };
                    return Ok();
                case I + Dsm.DAT_IMAGELAYOUT * 0x1000 + Dsm.MSG_RESET:
                    if (State != 4) return Fail(Dsm.TWCC_SEQERROR);
                    frames = new List<double[]> { Size(3) };
                    return Ok();
                case C + Dsm.DAT_CUSTOMDSDATA * 0x1000 + Dsm.MSG_GET:
                    string settings = string.Join("\n", caps.Values.Where(c => !c.ReadOnly).Select(c => c.Id + "=" + c.Current)
                        .Concat(new[] { "frames=" + string.Join(";", frames.Select(f => string.Join(",", f.Select(v => Dsm.Text(v))))) }));
                    return Ok(Convert.ToBase64String(Encoding.UTF8.GetBytes(settings)));
                case C + Dsm.DAT_CUSTOMDSDATA * 0x1000 + Dsm.MSG_SET:
                    if (State != 4) return Fail(Dsm.TWCC_SEQERROR);
                    var lines = Encoding.UTF8.GetString(Convert.FromBase64String(data[0])).Split('\n').Select(l => l.Split(new[] { '=' }, 2)).ToList();
                    if (lines.Any(l => l.Length != 2 || (l[0] != "frames" && !caps.ContainsKey(int.Parse(l[0]))))) return Fail(Dsm.TWCC_BADVALUE);
                    foreach (var l in lines)
                        if (l[0] == "frames") frames = l[1].Split(';').Select(f => f.Split(',').Select(Dsm.Number).ToArray()).ToList();
                        else caps[int.Parse(l[0])].Current = l[1];
                    return Ok();
                // The file name and format are only stored and read back. This source answers no
                // DG_IMAGE file transfer triplet, so an image can leave it only through a native
                // or memory transfer, whereas a real source that supports file transfer writes the
                // image to the named file.
                case C + Dsm.DAT_SETUPFILEXFER * 0x1000 + Dsm.MSG_SET:
                    if (State < 4 || State > 6) return Fail(Dsm.TWCC_SEQERROR);
                    fileName = data[0];
                    fileFormat = data[1];
                    return Ok();
                case C + Dsm.DAT_SETUPFILEXFER * 0x1000 + Dsm.MSG_GET:
                    return Ok(fileName, fileFormat);
                case C + Dsm.DAT_USERINTERFACE * 0x1000 + Dsm.MSG_ENABLEDS:
                case C + Dsm.DAT_USERINTERFACE * 0x1000 + Dsm.MSG_ENABLEDSUIONLY:
                    if (State != 4) return Fail(Dsm.TWCC_SEQERROR);
                    ui = data;
                    uiOnly = (triplet & 0xfff) == Dsm.MSG_ENABLEDSUIONLY;
                    showUI = uiOnly || data[0] == "1";
                    State = 5;
                    return Ok();
                case C + Dsm.DAT_USERINTERFACE * 0x1000 + Dsm.MSG_DISABLEDS:
                    if (State != 5) return Fail(Dsm.TWCC_SEQERROR);
                    State = 4;
                    return Ok();
                case C + Dsm.DAT_EVENT * 0x1000 + Dsm.MSG_PROCESSEVENT:
                    return Event(int.Parse(data[0]));
                case C + Dsm.DAT_PENDINGXFERS * 0x1000 + Dsm.MSG_ENDXFER:
                    if (State != 6 && State != 7) return Fail(Dsm.TWCC_SEQERROR);
                    pending--;
                    page = null;
                    State = pending > 0 ? 6 : 5;
                    return Ok(pending);
                case C + Dsm.DAT_PENDINGXFERS * 0x1000 + Dsm.MSG_RESET:
                    if (State != 6) return Fail(Dsm.TWCC_SEQERROR);
                    pending = 0;
                    page = null;
                    State = 5;
                    return Ok(0);
                case I + Dsm.DAT_IMAGEINFO * 0x1000 + Dsm.MSG_GET:
                    if (State < 6) return Fail(Dsm.TWCC_SEQERROR);
                    Page p = CurrentPage();
                    return Ok(new object[] { p.XRes, p.YRes, p.Width, p.Height, p.Bpp == 24 ? 3 : 1 }
                        .Concat(Enumerable.Range(0, 8).Select(i => (object)(i < (p.Bpp == 24 ? 3 : 1) ? (p.Bpp == 24 ? 8 : p.Bpp) : 0)))
                        .Concat(new object[] { p.Bpp, 0, p.PixelType, 0 }).ToArray());
                case I + Dsm.DAT_EXTIMAGEINFO * 0x1000 + Dsm.MSG_GET:
                    if (State != 7) return Fail(Dsm.TWCC_SEQERROR);
                    return Ok(data.SelectMany(id => ExtendedInfo(int.Parse(id))).ToArray());
                case C + Dsm.DAT_SETUPMEMXFER * 0x1000 + Dsm.MSG_GET:
                    return Ok(1024, 1 << 20, 64 << 10);
                case I + Dsm.DAT_IMAGENATIVEXFER * 0x1000 + Dsm.MSG_GET:
                case I + Dsm.DAT_IMAGEMEMXFER * 0x1000 + Dsm.MSG_GET:
                    if (State != 6 && !(State == 7 && (triplet & 0xfff000) == Dsm.DAT_IMAGEMEMXFER * 0x1000)) return Fail(Dsm.TWCC_SEQERROR);
                    Page current = CurrentPage();
                    if ((long)current.Width * current.Height * current.Bpp / 8 > MemoryLimit) return Fail(Dsm.TWCC_LOWMEMORY);
                    if (State == 6) memoryRow = 0;
                    State = 7;
                    // A native transfer here puts the whole DIB in the reply as base64 text. A
                    // real source on Windows instead returns a handle to global memory holding the
                    // DIB, which the application locks and frees.
                    return (triplet & 0xfff000) == Dsm.DAT_IMAGENATIVEXFER * 0x1000 ? new Reply(Dsm.TWRC_XFERDONE, 0, Convert.ToBase64String(current.Dib())) : Strip(current, int.Parse(data[0]));
            }
            return Fail(Dsm.TWCC_BADPROTOCOL);
        }

        Reply Capability(int msg, string[] data)
        {
            if (!caps.TryGetValue(int.Parse(data[0]), out Cap cap)) return Fail(Dsm.TWCC_CAPUNSUPPORTED);
            if (cap.Id == CAP_FEEDERLOADED) cap.Current = feeder > 0 ? "1" : "0";
            if (cap.Id == ICAP_FRAMES)
            {
                cap.Current = FrameText(frames[0]);
                cap.Items = frames.Select(FrameText).ToList();
            }
            switch (msg)
            {
                case Dsm.MSG_QUERYSUPPORT:
                    return Ok(cap.Id, Cap.TWON_ONEVALUE, 2, cap.ReadOnly ? 0x0d : 0x1f);
                case Dsm.MSG_GETCURRENT:
                case Dsm.MSG_GETDEFAULT:
                    if (cap.Container == Cap.TWON_ARRAY) break;
                    return Ok(cap.Id, Cap.TWON_ONEVALUE, cap.ItemType, msg == Dsm.MSG_GETCURRENT ? cap.Current : cap.Id == ICAP_FRAMES ? FrameText(Size(3)) : cap.Default);
                case Dsm.MSG_SET:
                case Dsm.MSG_RESET:
                    if (State != 4) return Fail(Dsm.TWCC_SEQERROR);
                    if (cap.ReadOnly) return Fail(Dsm.TWCC_CAPBADOPERATION);
                    if (msg == Dsm.MSG_RESET) Apply(cap, cap.Id == ICAP_FRAMES ? new List<string> { FrameText(Size(3)) } : new List<string> { cap.Default });
                    else Apply(cap, Values(data));
                    return Capability(Dsm.MSG_GETCURRENT, data);
            }
            var answer = new List<object> { cap.Id, cap.Container, cap.ItemType };
            if (cap.Container == Cap.TWON_ONEVALUE) answer.Add(cap.Current);
            if (cap.Container == Cap.TWON_RANGE) answer.AddRange(new object[] { cap.Min, cap.Max, cap.Step, cap.Default, cap.Current });
            if (cap.Container == Cap.TWON_ENUMERATION)
                answer.AddRange(new object[] { Math.Max(0, cap.Items.IndexOf(cap.Current)), Math.Max(0, cap.Items.IndexOf(cap.Default)) });
            if (cap.Container == Cap.TWON_ENUMERATION || cap.Container == Cap.TWON_ARRAY)
                answer.AddRange(new object[] { cap.Items.Count }.Concat(cap.Items));
            return Ok(answer.ToArray());
        }

        /// <summary>The values a MSG_SET container asks for: one for a one value, range or enumeration (its current item), all for an array or a frame list.</summary>
        static List<string> Values(string[] d)
        {
            switch (int.Parse(d[1]))
            {
                case Cap.TWON_ONEVALUE: return new List<string> { d[3] };
                case Cap.TWON_RANGE: return new List<string> { d[7] };
                case Cap.TWON_ENUMERATION:
                    if (d[2] == Cap.TWTY_FRAME.ToString()) return d.Skip(6).Take(int.Parse(d[5])).ToList();
                    return new List<string> { d[6 + int.Parse(d[3])] };
                case Cap.TWON_ARRAY: return d.Skip(4).Take(int.Parse(d[3])).ToList();
            }
            throw new ArgumentException();
        }

        void Apply(Cap cap, List<string> values)
        {
            if (values.Count == 0) throw new ArgumentException();
            if (cap.Id == ICAP_FRAMES)
            {
                frames = values.Select(ParseFrame).ToList();
                return;
            }
            if (values.Count != 1) throw new ArgumentException();
            string value = values[0];
            if (cap.IsText)
            {
                if (value.Length > (cap.ItemType == Cap.TWTY_STR32 ? 32 : 128) || (cap.Container == Cap.TWON_ENUMERATION && !cap.Items.Contains(value)))
                    throw new ArgumentException();
                cap.Current = value;
                return;
            }
            double v = Dsm.Number(value);
            bool valid = cap.Container == Cap.TWON_ENUMERATION ? cap.Items.Any(i => Dsm.Number(i) == v)
                : cap.Container == Cap.TWON_RANGE ? v >= cap.Min && v <= cap.Max && Math.Abs(Math.IEEERemainder(v - cap.Min, cap.Step)) < 1e-9
                : cap.Valid(v);
            if (!valid) throw new ArgumentException();
            if (cap.Id == CAP_FEEDPAGE || cap.Id == CAP_REWINDPAGE)
            {
                // An action, not a setting: feed ejects a sheet, rewind brings the last one back.
                if (v == 1 && (cap.Id == CAP_FEEDPAGE ? feeder == 0 || Value(CAP_FEEDERENABLED) == 0 : feeder == FeederCapacity))
                    throw new ArgumentException();
                if (v == 1) feeder += cap.Id == CAP_FEEDPAGE ? -1 : 1;
                return;
            }
            cap.Current = Dsm.Text(v);
            if (cap.Id == ICAP_PIXELTYPE)
            {
                Cap depth = caps[ICAP_BITDEPTH];
                // Each pixel type allows exactly one bit depth here (1, 8 or 24), and that value
                // replaces the depth's current value, its default and its list. A real source may
                // offer several depths for one pixel type, such as 8 or 16 for gray.
                depth.Current = depth.Default = v == 0 ? "1" : v == 1 ? "8" : "24";
                depth.Items = new List<string> { depth.Current };
            }
            if (cap.Id == ICAP_SUPPORTEDSIZES) frames = new List<double[]> { Size((int)v) };
        }

        /// <summary>The virtual interface: with no interface the scan starts at once; with one, a
        /// command (its Scan or OK button) starts it and a close asks to close.</summary>
        Reply Event(int message)
        {
            if (State != 5) return new Reply(Dsm.TWRC_NOTDSEVENT, 0, 0);
            // The interface here is no window: the application's own WM_CLOSE or WM_COMMAND,
            // passed in through MSG_PROCESSEVENT, stands in for the user's click. A real source
            // shows its own dialog and reacts to the controls on it.
            if (showUI && message == WM_CLOSE) return new Reply(Dsm.TWRC_DSEVENT, 0, Dsm.MSG_CLOSEDSREQ);
            if (showUI && message != WM_COMMAND) return new Reply(Dsm.TWRC_NOTDSEVENT, 0, 0);
            if (uiOnly) return new Reply(Dsm.TWRC_DSEVENT, 0, Dsm.MSG_CLOSEDSOK);
            bool feed = Value(CAP_FEEDERENABLED) == 1;
            // An empty feeder here refills itself with three sheets when a scan starts, and
            // CAP_FEEDERLOADED is read from that count. A real feeder holds only the paper a user
            // has loaded.
            if (feed && feeder == 0) feeder = FeederCapacity;
            int sides = duplex && Value(CAP_DUPLEXENABLED) == 1 ? 2 : 1;
            pending = (feed ? feeder : 1) * sides;
            if (Value(CAP_XFERCOUNT) > 0) pending = Math.Min(pending, (int)Value(CAP_XFERCOUNT));
            if (feed) feeder -= (pending + sides - 1) / sides;
            State = 6;
            return new Reply(Dsm.TWRC_DSEVENT, 0, Dsm.MSG_XFERREADY, pending);
        }

        Page CurrentPage()
        {
            if (page != null) return page;
            pages++;
            if (!duplex || Value(CAP_DUPLEXENABLED) == 0 || pages % 2 == 1) documents++;
            double[] f = frames[0];
            int type = (int)Value(ICAP_PIXELTYPE);
            return page = new Page
            {
                XRes = Value(ICAP_XRESOLUTION), YRes = Value(ICAP_YRESOLUTION), PixelType = type, Bpp = type == 0 ? 1 : type == 1 ? 8 : 24,
                Width = (int)Math.Round((f[2] - f[0]) * Value(ICAP_XRESOLUTION)), Height = (int)Math.Round((f[3] - f[1]) * Value(ICAP_YRESOLUTION)),
                Number = pages, Brightness = Value(ICAP_BRIGHTNESS), Contrast = Value(ICAP_CONTRAST),
                Barcode = Name.Substring(Name.Length - 1) + "-" + pages.ToString("D4"),
            };
        }

        IEnumerable<object> ExtendedInfo(int id)
        {
            Page p = CurrentPage();
            switch (id)
            {
                // Barcode fields are answered for every page here, with no barcode detection
                // capability to enable. In TWAIN a source reports them only after the application
                // has set ICAP_BARCODEDETECTIONENABLED.
                case TWEI_BARCODECOUNT: return new object[] { id, 5, 1, 1 };
                case TWEI_BARCODEX: return new object[] { id, 5, 1, p.BarcodeX };
                case TWEI_BARCODEY: return new object[] { id, 5, 1, p.BarcodeY };
                case TWEI_BARCODETYPE: return new object[] { id, 5, 1, 4 };
                case TWEI_BARCODEROTATION: return new object[] { id, 5, 1, 0 };
                case TWEI_BARCODECONFIDENCE: return new object[] { id, 5, 1, (int)Math.Max(0, 100 - Math.Abs(p.Brightness) / 10) };
                case TWEI_BARCODETEXTLENGTH: return new object[] { id, 5, 1, p.Barcode.Length };
                case TWEI_BARCODETEXT: return new object[] { id, Cap.TWTY_STR128, 1, p.Barcode };
                case TWEI_MAGTYPE: if (duplex) return new object[] { id, 4, 1, 0 }; break;
                case TWEI_MAGDATA: if (duplex) return new object[] { id, Cap.TWTY_STR128, 1, "C" + p.Number.ToString("D6") + "A" + documents.ToString("D4") + "C" }; break;
            }
            return new object[] { id, 0, 0 };
        }

        Reply Strip(Page p, int bufferSize)
        {
            byte[] rows = p.Rows();
            int rowCount = Math.Max(1, Math.Min(p.Height - memoryRow, bufferSize / p.BytesPerRow));
            string data = Convert.ToBase64String(rows, memoryRow * p.BytesPerRow, rowCount * p.BytesPerRow);
            var reply = new Reply(memoryRow + rowCount >= p.Height ? Dsm.TWRC_XFERDONE : Dsm.TWRC_SUCCESS, 0, 0, p.BytesPerRow, p.Width, rowCount, 0, memoryRow, data);
            memoryRow += rowCount;
            return reply;
        }
    }

    /// <summary>One scanned page: white paper, a black border, a barcode of its text at half an
    /// inch from the top left corner, and a band whose length gives the page number.</summary>
    class Page
    {
        public int Width, Height, Bpp, PixelType, Number;
        public double XRes, YRes, Brightness, Contrast;
        public string Barcode;
        byte[] rows;
        public int BarcodeX => (int)(0.5 * XRes);
        public int BarcodeY => (int)(0.5 * YRes);
        public int BytesPerRow => (Width * Bpp + 7) / 8;

        int Gray(int x, int y)
        {
            int border = Math.Max(1, (int)(XRes / 50)), bar = Math.Max(1, (int)(XRes / 100));
            int g = 255;
            if (x < border || y < border || x >= Width - border || y >= Height - border) g = 0;
            else if (y >= BarcodeY && y < BarcodeY + YRes / 2 && x >= BarcodeX && x < BarcodeX + Barcode.Length * 8 * bar)
            {
                int bit = (x - BarcodeX) / bar;
                g = ((Barcode[bit / 8] >> (7 - bit % 8)) & 1) == 1 ? 0 : 255;
            }
            else if (y >= Height - YRes / 2 && y < Height - YRes / 4 && x >= XRes / 2 && x < XRes / 2 + Number * XRes / 4) g = 96;
            g = (int)((g - 128) * (1 + Contrast / 1000) + 128 + Brightness * 127 / 1000);
            return Math.Max(0, Math.Min(255, g));
        }

        /// <summary>Rows top-down, as a memory transfer sends them (RGB order for colour).</summary>
        public byte[] Rows()
        {
            if (rows != null) return rows;
            rows = new byte[BytesPerRow * Height];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    int g = Gray(x, y), i = y * BytesPerRow;
                    if (Bpp == 1) { if (g >= 128) rows[i + x / 8] |= (byte)(0x80 >> (x % 8)); }
                    else if (Bpp == 8) rows[i + x] = (byte)g;
                    else { rows[i + 3 * x] = (byte)g; rows[i + 3 * x + 1] = (byte)g; rows[i + 3 * x + 2] = (byte)Math.Min(255, g + 8 * Number % 64); }
                }
            return rows;
        }

        /// <summary>The page as a native transfer hands it over: a DIB (header, palette, rows
        /// bottom-up padded to four bytes, colour in BGR order).</summary>
        public byte[] Dib()
        {
            int colors = Bpp == 24 ? 0 : 1 << Bpp, stride = (Width * Bpp + 31) / 32 * 4;
            var dib = new byte[40 + colors * 4 + stride * Height];
            int[] header = { 40, Width, Height };
            Buffer.BlockCopy(header, 0, dib, 0, 12);
            BitConverter.GetBytes((short)1).CopyTo(dib, 12);
            BitConverter.GetBytes((short)Bpp).CopyTo(dib, 14);
            BitConverter.GetBytes(stride * Height).CopyTo(dib, 20);
            BitConverter.GetBytes((int)(XRes / 0.0254)).CopyTo(dib, 24);
            BitConverter.GetBytes((int)(YRes / 0.0254)).CopyTo(dib, 28);
            BitConverter.GetBytes(colors).CopyTo(dib, 32);
            for (int c = 0; c < colors; c++)
                dib[40 + 4 * c] = dib[41 + 4 * c] = dib[42 + 4 * c] = (byte)(c * 255 / (colors - 1));
            byte[] top = Rows();
            for (int y = 0; y < Height; y++)
            {
                int to = 40 + colors * 4 + (Height - 1 - y) * stride;
                Buffer.BlockCopy(top, y * BytesPerRow, dib, to, BytesPerRow);
                if (Bpp == 24)
                    for (int x = 0; x < Width; x++) { byte r = dib[to + 3 * x]; dib[to + 3 * x] = dib[to + 3 * x + 2]; dib[to + 3 * x + 2] = r; }
            }
            return dib;
        }
    }

    class Program
    {
        /// <summary>Run as a child process: one request line in, one reply line out, until the
        /// input closes.</summary>
        static void Main()
        {
            var output = new System.IO.StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            var input = new System.IO.StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            string line;
            while ((line = input.ReadLine()) != null)
                output.WriteLine(Dsm.Entry(line.TrimStart('\uFEFF')));
        }
    }
}
