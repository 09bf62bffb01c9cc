// Stand-in for a TWAIN data source manager with two virtual scanners behind it; no real manager or
// scanner exists here. It answers the TWAIN triplets (DG/DAT/MSG) that the engine sends as one
// tab-separated line per call: "origin dest DG DAT MSG data..." answered by "TWRC data...". The
// engine loads this exe and calls Dsm.Entry in-process, or runs it as a child process (no
// arguments) and relays the same lines over its standard streams.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace TwainDsm
{
    public static class Dsm
    {
        internal const int DG_CONTROL = 1, DG_IMAGE = 2;
        internal const int DAT_CAPABILITY = 1, DAT_EVENT = 2, DAT_IDENTITY = 3, DAT_PARENT = 4, DAT_PENDINGXFERS = 5,
            DAT_SETUPMEMXFER = 6, DAT_SETUPFILEXFER = 7, DAT_STATUS = 8, DAT_USERINTERFACE = 9, DAT_CUSTOMDSDATA = 0xc,
            DAT_IMAGEINFO = 0x101, DAT_IMAGELAYOUT = 0x102, DAT_IMAGEMEMXFER = 0x103, DAT_IMAGENATIVEXFER = 0x104, DAT_EXTIMAGEINFO = 0x10b;
        internal const int MSG_GET = 1, MSG_GETCURRENT = 2, MSG_GETDEFAULT = 3, MSG_GETFIRST = 4, MSG_GETNEXT = 5, MSG_SET = 6,
            MSG_RESET = 7, MSG_QUERYSUPPORT = 8, MSG_XFERREADY = 0x101, MSG_CLOSEDSREQ = 0x102, MSG_CLOSEDSOK = 0x103,
            MSG_OPENDSM = 0x301, MSG_CLOSEDSM = 0x302, MSG_OPENDS = 0x401, MSG_CLOSEDS = 0x402, MSG_USERSELECT = 0x403,
            MSG_DISABLEDS = 0x501, MSG_ENABLEDS = 0x502, MSG_ENABLEDSUIONLY = 0x503, MSG_PROCESSEVENT = 0x601, MSG_ENDXFER = 0x701;
        internal const int TWRC_SUCCESS = 0, TWRC_FAILURE = 1, TWRC_DSEVENT = 4, TWRC_NOTDSEVENT = 5, TWRC_XFERDONE = 6, TWRC_ENDOFLIST = 7;
        internal const int TWCC_SUCCESS = 0, TWCC_BUMMER = 1, TWCC_LOWMEMORY = 2, TWCC_NODS = 3, TWCC_BADPROTOCOL = 9, TWCC_BADVALUE = 10,
            TWCC_SEQERROR = 11, TWCC_BADDEST = 12, TWCC_CAPUNSUPPORTED = 13, TWCC_CAPBADOPERATION = 14;

        static readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        static int nextId = 1;

        /// <summary>One call into the manager: a request line in, a reply line out.</summary>
        public static string Entry(string request)
        {
            string[] f = request.Split('\t');
            int origin = int.Parse(f[0]), dest = int.Parse(f[1]), dg = int.Parse(f[2]), dat = int.Parse(f[3]), msg = int.Parse(f[4]);
            string[] data = f.Skip(5).ToArray();
            Session session;
            lock (sessions)
            {
                if (dg == DG_CONTROL && dat == DAT_PARENT && msg == MSG_OPENDSM)
                {
                    session = new Session(nextId++, data);
                    sessions[session.Id] = session;
                    return Reply(TWRC_SUCCESS, session.Id);
                }
                if (!sessions.TryGetValue(origin, out session))
                    return Reply(TWRC_FAILURE);
            }
            lock (session)
            {
                Reply reply = session.Call(dest, dg, dat, msg, data);
                if (dg == DG_CONTROL && dat == DAT_PARENT && msg == MSG_CLOSEDSM && reply.Rc == TWRC_SUCCESS)
                    lock (sessions) sessions.Remove(origin);
                return reply.ToString();
            }
        }

        internal static string Reply(int rc, params object[] data) => new Reply(rc, 0, data).ToString();

        internal static string Text(object value)
        {
            if (value is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            if (value is float s) return s.ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    }

    class Reply
    {
        public int Rc, Cc;
        public object[] Data;
        public Reply(int rc, int cc, params object[] data) { Rc = rc; Cc = cc; Data = data; }
        public override string ToString() => string.Join("\t", new object[] { Rc }.Concat(Data).Select(Dsm.Text));
    }

    /// <summary>One application's view of the manager (TWAIN states 3 and up) and its sources.</summary>
    class Session
    {
        public readonly int Id;
        public readonly string Manager;
        readonly VirtualSource[] sources;
        int enumerator;
        int dsmStatus;

        public Session(int id, string[] parent)
        {
            Id = id;
            Manager = parent.Length > 1 ? parent[1] : "";
            sources = new[] { new VirtualSource(1, "Virtual Scanner A", false, 0), new VirtualSource(2, "Virtual Scanner B", true, 400) };
        }

        public Reply Call(int dest, int dg, int dat, int msg, string[] data)
        {
            if (dest != 0)
            {
                VirtualSource source = sources.FirstOrDefault(s => s.Id == dest && s.State >= 4);
                if (source == null && dat == Dsm.DAT_STATUS)
                    return new Reply(Dsm.TWRC_SUCCESS, 0, dsmStatus);
                if (source == null)
                {
                    dsmStatus = Dsm.TWCC_BADDEST;
                    return new Reply(Dsm.TWRC_FAILURE, Dsm.TWCC_BADDEST);
                }
                return source.Call(dg, dat, msg, data);
            }
            Reply reply = Manage(dat, msg, data);
            if (dat != Dsm.DAT_STATUS)
                dsmStatus = reply.Cc;
            return reply;
        }

        static object[] Identity(VirtualSource s) => new object[] { s.Id, "Virtual Devices", "Virtual Scanners", s.Name };

        Reply Manage(int dat, int msg, string[] data)
        {
            VirtualSource open = sources.FirstOrDefault(s => s.State >= 4);
            switch (dat * 0x10000 + msg)
            {
                case Dsm.DAT_STATUS * 0x10000 + Dsm.MSG_GET:
                    int status = dsmStatus;
                    dsmStatus = 0;
                    return new Reply(Dsm.TWRC_SUCCESS, 0, status);
                case Dsm.DAT_PARENT * 0x10000 + Dsm.MSG_CLOSEDSM:
                    return open != null ? Fail(Dsm.TWCC_SEQERROR) : new Reply(Dsm.TWRC_SUCCESS, 0);
                case Dsm.DAT_IDENTITY * 0x10000 + Dsm.MSG_GETFIRST:
                    enumerator = 0;
                    goto case Dsm.DAT_IDENTITY * 0x10000 + Dsm.MSG_GETNEXT;
                case Dsm.DAT_IDENTITY * 0x10000 + Dsm.MSG_GETNEXT:
                    return enumerator < sources.Length ? new Reply(Dsm.TWRC_SUCCESS, 0, Identity(sources[enumerator++])) : new Reply(Dsm.TWRC_ENDOFLIST, 0);
                // Both messages always give the first source here, whereas a real manager keeps as
                // its default the source the user last chose.
                case Dsm.DAT_IDENTITY * 0x10000 + Dsm.MSG_GETDEFAULT:
                case Dsm.DAT_IDENTITY * 0x10000 + Dsm.MSG_USERSELECT:
                    // The manager's selection dialog has no user here: it picks the default source.
                    return new Reply(Dsm.TWRC_SUCCESS, 0, Identity(sources[0]));
                // Here the identity's id must name a source exactly, so an id of 0 fails with
                // TWCC_NODS, whereas a real manager opens the default source for 0. Only one
                // source may be open at a time here; a real manager lets an application open
                // several at once.
                case Dsm.DAT_IDENTITY * 0x10000 + Dsm.MSG_OPENDS:
                    VirtualSource wanted = sources.FirstOrDefault(s => data.Length > 0 && s.Id.ToString() == data[0]);
                    if (wanted == null) return Fail(Dsm.TWCC_NODS);
                    if (open != null) return Fail(Dsm.TWCC_SEQERROR);
                    wanted.Open();
                    return new Reply(Dsm.TWRC_SUCCESS, 0, Identity(wanted));
                case Dsm.DAT_IDENTITY * 0x10000 + Dsm.MSG_CLOSEDS:
                    if (open == null || data.Length == 0 || open.Id.ToString() != data[0] || open.State != 4) return Fail(Dsm.TWCC_SEQERROR);
                    open.State = 3;
                    return new Reply(Dsm.TWRC_SUCCESS, 0);
            }
            // Only the triplets above are answered. Others that a real manager handles, such as
            // DAT_ENTRYPOINT or DAT_CALLBACK, fail here with TWCC_BADPROTOCOL.
            return Fail(Dsm.TWCC_BADPROTOCOL);
        }

        static Reply Fail(int cc) => new Reply(Dsm.TWRC_FAILURE, cc);
    }
}
