// Stand-in for the controller, for tests and for trying the program without the device: the
// slave file transfer (general references, type 6) that serves the history file's records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ControllerStub
{
    /// <summary>
    /// Files: 0 commands (written), 1 status, 2 response, 8 sizes, 9 Modbus map. Collections of
    /// slave 0: 0 lockout descriptor, 1 BOOL8 descriptor, 2 lockouts, 3 lockout messages,
    /// 4 events, 5 event messages.
    /// </summary>
    class SlaveFiles
    {
        private const int ResponseBufferSize = 64;

        private const int CmdTransFinish = 0x0100;
        private const int CmdTransStart = 0x0200;
        private const int CmdGetColCnt = 0x0400;
        private const int CmdGetSize = 0x0800;
        private const int CmdGetData = 0x1000;

        private const ushort StatusReady = 1;
        private const ushort StatusFailed = 2;

        // Map entry kind byte (bits 7..6) by descriptor kind 1 var, 2 param, 3 local.
        private static readonly int[] MapKinds = { -1, 0x00, 0x40, 0xC0 };

        private class MapEntry
        {
            public int Reg;
            public int ID;
            public int Kind;    // 0x00, 0x40 or 0xC0
            public int Extra;
        }

        private class Descriptor
        {
            public int ID;
            public int ShadowedID;
            public int Kind;    // 1, 2 or 3
            public bool NeedIndex;
            public int Index;
        }

        private List<MapEntry> mapEntries = new List<MapEntry>();
        private List<Descriptor> descriptors = new List<Descriptor>();
        private List<byte> bool8Desc = new List<byte>();
        private List<byte[]>[] collections = new List<byte[]>[6];
        private byte[] map;
        private byte[] response = new byte[0];
        private ushort status = StatusReady;

        public SlaveFiles(string historyFile, Definitions defs)
        {
            for (int i = 0; i < collections.Length; i++)
            {
                collections[i] = new List<byte[]>();
            }

            List<string[]> lockouts = new List<string[]>();
            foreach (string line in File.ReadAllLines(historyFile))
            {
                string t = line.Trim();
                if (t.Length == 0 || t.StartsWith("#"))
                {
                    continue;
                }
                string[] f = t.Split('|');
                for (int i = 0; i < f.Length; i++)
                {
                    f[i] = f[i].Trim();
                }
                switch (f[0])
                {
                    case "map":
                        MapEntry e = new MapEntry();
                        e.Reg = Num(f[1]);
                        e.ID = Num(f[2]);
                        e.Kind = MapKinds[Kind(f[3])];
                        e.Extra = Num(f[4]);
                        mapEntries.Add(e);
                        break;
                    case "desc":
                        Descriptor d = new Descriptor();
                        d.ID = Num(f[1]);
                        d.ShadowedID = Num(f[2]);
                        d.Kind = Kind(f[3]);
                        d.NeedIndex = Num(f[4]) != 0;
                        d.Index = Num(f[5]);
                        descriptors.Add(d);
                        break;
                    case "bool8":
                        FindEntry(Num(f[2]), Kind(f[4]), true);
                        bool8Desc.AddRange(new byte[] { (byte)Num(f[1]), (byte)Num(f[2]), (byte)Num(f[3]), (byte)Kind(f[4]) });
                        break;
                    case "lockout":
                        // Encoded after all lines are read, when every descriptor is known.
                        lockouts.Add(f);
                        break;
                    case "event":
                        DateTime et = Time(f[2]);
                        collections[4].Add(new byte[] {
                            (byte)Num(f[1]), (byte)(et.Year - 2000), (byte)et.Month, (byte)et.Day,
                            (byte)et.Hour, (byte)et.Minute, (byte)Num(f[3]) });
                        collections[5].Add(Encoding.ASCII.GetBytes(f[4]));
                        break;
                    default:
                        throw new FormatException("unknown history line: " + line);
                }
            }

            List<byte> mapBytes = new List<byte>();
            foreach (MapEntry e in mapEntries)
            {
                mapBytes.AddRange(new byte[] { (byte)e.Reg, (byte)(e.Reg >> 8), (byte)e.ID, (byte)(e.Kind | e.Extra) });
            }
            map = mapBytes.ToArray();

            List<byte> descBytes = new List<byte>();
            List<int> widths = new List<int>();
            foreach (Descriptor d in descriptors)
            {
                descBytes.AddRange(new byte[] { (byte)d.ID, (byte)d.ShadowedID, (byte)(d.Kind | (d.NeedIndex ? 4 : 0) | (d.Index << 3)) });
                MapEntry e = FindEntry(d.ShadowedID, d.Kind, d.NeedIndex);
                widths.Add(defs.ItemAt(e.Reg + (d.NeedIndex ? d.Index : 0)).Width);
            }
            collections[0].Add(descBytes.ToArray());
            collections[1].Add(bool8Desc.ToArray());

            foreach (string[] f in lockouts)
            {
                collections[2].Add(LockoutRecord(Time(f[1]), f[2], f[3], widths));
                collections[3].Add(Encoding.ASCII.GetBytes(f[4]));
            }
        }

        /// <summary>
        /// 9-byte header (year-2000, month, day, hour, minute at bytes 4..8), each element
        /// little-endian in its item's byte width, then one byte per BOOL8 descriptor.
        /// </summary>
        private byte[] LockoutRecord(DateTime t, string values, string bool8Values, List<int> widths)
        {
            List<byte> rec = new List<byte> { 0, 0, 0, 0, (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute };
            string[] v = Words(values);
            string[] b = Words(bool8Values);
            if (v.Length != widths.Count || b.Length != bool8Desc.Count / 4)
            {
                throw new FormatException("lockout needs " + widths.Count + " element values and " + bool8Desc.Count / 4 + " BOOL8 bytes");
            }
            for (int i = 0; i < v.Length; i++)
            {
                int raw = Num(v[i]);
                for (int k = 0; k < widths[i]; k++)
                {
                    rec.Add((byte)(raw >> (8 * k)));
                }
            }
            foreach (string s in b)
            {
                rec.Add((byte)Num(s));
            }
            return rec.ToArray();
        }

        /// <summary> The map entry a descriptor points at, found the way the program looks it up. </summary>
        private MapEntry FindEntry(int id, int kind, bool indexed)
        {
            foreach (MapEntry e in mapEntries)
            {
                if (e.ID == id && e.Kind == MapKinds[kind] && (e.Extra != 0) == indexed)
                {
                    return e;
                }
            }
            throw new FormatException("no " + (indexed ? "indexed" : "plain") + " map entry with ID " + id + " and kind " + kind);
        }

        private static string[] Words(string s)
        {
            return s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static int Num(string s)
        {
            if (s.StartsWith("0x"))
            {
                return int.Parse(s.Substring(2), NumberStyles.AllowHexSpecifier);
            }
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        private static int Kind(string s)
        {
            switch (s)
            {
                case "var": return 1;
                case "param": return 2;
                case "local": return 3;
            }
            throw new FormatException("unknown kind: " + s);
        }

        private static DateTime Time(string s)
        {
            return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary> Registers from addr, zero past the end of the file. </summary>
        public ushort[] Read(int file, int addr, int count)
        {
            ushort[] words;
            switch (file)
            {
                case 1: words = new ushort[] { status }; break;
                case 2: words = ToRegs(response); break;
                case 8: words = new ushort[] { ResponseBufferSize, (ushort)map.Length }; break;
                case 9: words = ToRegs(map); break;
                default: return null;
            }
            ushort[] res = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                res[i] = addr + i < words.Length ? words[addr + i] : (ushort)0;
            }
            return res;
        }

        /// <summary> Only the command file is written; each write is one command. </summary>
        public bool Write(int file, int addr, ushort[] values)
        {
            if (file != 0)
            {
                return false;
            }
            status = StatusFailed;
            int cmd = values[0] & 0xFF00;
            int slave = values[0] & 0x00FF;
            if (slave != 0)
            {
                return true;
            }
            switch (cmd)
            {
                case CmdTransStart:
                case CmdTransFinish:
                    break;
                case CmdGetColCnt:
                    if (values[1] >= collections.Length)
                    {
                        return true;
                    }
                    response = LittleEndian(collections[values[1]].Count);
                    break;
                case CmdGetSize:
                    byte[] rec = Record(values[1], values[2]);
                    if (rec == null)
                    {
                        return true;
                    }
                    response = LittleEndian(rec.Length);
                    break;
                case CmdGetData:
                    byte[] data = Record(values[1], values[2]);
                    if (data == null)
                    {
                        return true;
                    }
                    response = new byte[values[4]];
                    int n = Math.Max(0, Math.Min(values[4], data.Length - values[3]));
                    Array.Copy(data, Math.Min((int)values[3], data.Length), response, 0, n);
                    break;
                default:
                    return true;
            }
            status = StatusReady;
            return true;
        }

        private byte[] Record(int collection, int index)
        {
            if (collection >= collections.Length || index >= collections[collection].Count)
            {
                return null;
            }
            return collections[collection][index];
        }

        /// <summary> A count or size goes into the response as two bytes, low byte first. </summary>
        private static byte[] LittleEndian(int n)
        {
            return new byte[] { (byte)n, (byte)(n >> 8) };
        }

        /// <summary> Bytes to registers, high byte first. </summary>
        private static ushort[] ToRegs(byte[] b)
        {
            ushort[] w = new ushort[(b.Length + 1) / 2];
            for (int i = 0; i < b.Length; i++)
            {
                w[i / 2] |= (ushort)(i % 2 == 0 ? b[i] << 8 : b[i]);
            }
            return w;
        }
    }
}
