// Stand-in for the controller, for tests and for trying the program without the device: answers
// Modbus ASCII frames (device address 251) read from stdin and writes the replies to stdout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace ControllerStub
{
    class Program
    {
        private const byte DeviceAddress = 251;
        private const int VersionWire = 9998;   // PLC register 49999

        private const byte FuncReadCoils = 1;
        private const byte FuncReadRegs = 3;
        private const byte FuncWriteCoils = 15;
        private const byte FuncWriteRegs = 16;
        private const byte FuncReadGenRef = 20;
        private const byte FuncWriteGenRef = 21;

        private const byte ExcIllegalFunction = 1;
        private const byte ExcIllegalAddress = 2;
        private const byte ExcIllegalValue = 3;

        private const int StandardRefType = 6;

        // Wire offsets 0..65535. Switched registers keep their fixed-curve value in fixedRegs.
        private static bool[] coils = new bool[65536];
        private static ushort[] regs = new ushort[65536];
        private static ushort[] fixedRegs = new ushort[65536];
        private static bool[] switched = new bool[65536];
        private static int curveSelectCoil;
        private static int curveStatusReg;
        private static SlaveFiles slaveFiles;

        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: ControllerStub.exe <itemDefsFolder> <version> <securityLevel> <historyFile>");
                return 2;
            }
            int version = int.Parse(args[1]);
            int level = int.Parse(args[2]);

            Definitions defs = new Definitions(args[0], version);
            regs[VersionWire] = (ushort)version;
            regs[Wire(defs.Items[defs.KeyValues["PasswordLevelName"]].Address)] = (ushort)level;
            curveSelectCoil = Wire(defs.Items[defs.KeyValues["CurveSelectName"]].Address);
            curveStatusReg = Wire(defs.Items["ccFuel_Status"].Address);
            foreach (ItemInfo item in defs.Items.Values)
            {
                if (item.Switched && item.Address >= 40001)
                {
                    for (int k = 0; k < item.RegCount; k++)
                    {
                        switched[Wire(item.Address) + k] = true;
                    }
                }
            }
            slaveFiles = new SlaveFiles(args[3], defs);

            Console.Error.WriteLine("controller stand-in: version {0}, security level {1}, address {2}", version, level, DeviceAddress);
            Serve(Console.OpenStandardInput(), Console.OpenStandardOutput());
            return 0;
        }

        /// <summary> PLC address (coil 1..9999, register 40001..49999) to wire offset. </summary>
        public static int Wire(int plcAddress)
        {
            return plcAddress <= 9999 ? plcAddress - 1 : plcAddress - 40001;
        }

        /// <summary> Collects the characters between ':' and LF and answers each complete frame. </summary>
        private static void Serve(Stream input, Stream output)
        {
            List<byte> frame = new List<byte>();
            bool inFrame = false;
            byte[] buf = new byte[512];
            int n;
            while ((n = input.Read(buf, 0, buf.Length)) > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    byte b = buf[i];
                    if (b == ':')
                    {
                        frame.Clear();
                        inFrame = true;
                    }
                    else if (b == '\n')
                    {
                        if (inFrame)
                        {
                            HandleFrame(frame, output);
                        }
                        inFrame = false;
                    }
                    else if (inFrame && b != '\r')
                    {
                        frame.Add(b);
                    }
                }
            }
        }

        /// <summary> Frames with bad hex, a bad LRC or another device address get no reply. </summary>
        private static void HandleFrame(List<byte> hex, Stream output)
        {
            if (hex.Count < 6 || hex.Count % 2 != 0)
            {
                return;
            }
            byte[] bin = new byte[hex.Count / 2];
            for (int i = 0; i < bin.Length; i++)
            {
                string pair = "" + (char)hex[2 * i] + (char)hex[2 * i + 1];
                if (!byte.TryParse(pair, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bin[i]))
                {
                    return;
                }
            }
            int sum = 0;
            foreach (byte b in bin)
            {
                sum += b;
            }
            // Broadcast address 0 is dropped here as well, unlike Modbus, where a device carries
            // out a broadcast write without replying.
            if ((sum & 0xFF) != 0 || bin[0] != DeviceAddress)
            {
                return;
            }

            byte[] pdu = new byte[bin.Length - 2];
            Array.Copy(bin, 1, pdu, 0, pdu.Length);
            byte[] reply;
            try
            {
                reply = Answer(pdu);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("bad request: " + ex.Message);
                reply = Exception(pdu[0], ExcIllegalValue);
            }
            WriteFrame(reply, output);
        }

        private static void WriteFrame(byte[] pdu, Stream output)
        {
            byte[] bin = new byte[pdu.Length + 2];
            bin[0] = DeviceAddress;
            Array.Copy(pdu, 0, bin, 1, pdu.Length);
            int sum = 0;
            for (int i = 0; i < bin.Length - 1; i++)
            {
                sum += bin[i];
            }
            bin[bin.Length - 1] = (byte)(-sum);

            StringBuilder sb = new StringBuilder(":");
            foreach (byte b in bin)
            {
                sb.Append(b.ToString("X2"));
            }
            sb.Append("\r\n");
            byte[] ascii = Encoding.ASCII.GetBytes(sb.ToString());
            output.Write(ascii, 0, ascii.Length);
            output.Flush();
        }

        private static byte[] Exception(byte func, byte code)
        {
            return new byte[] { (byte)(func | 0x80), code };
        }

        private static int U16(byte[] pdu, int at)
        {
            return (pdu[at] << 8) | pdu[at + 1];
        }

        private static byte[] Answer(byte[] pdu)
        {
            switch (pdu[0])
            {
                case FuncReadCoils: return ReadCoils(pdu);
                case FuncReadRegs: return ReadRegs(pdu);
                case FuncWriteCoils: return WriteCoils(pdu);
                case FuncWriteRegs: return WriteRegs(pdu);
                case FuncReadGenRef: return ReadGenRef(pdu);
                case FuncWriteGenRef: return WriteGenRef(pdu);
                default: return Exception(pdu[0], ExcIllegalFunction);
            }
        }

        /// <summary> Request: func, start, count. Reply: func, byte count, coils packed LSB first. </summary>
        private static byte[] ReadCoils(byte[] pdu)
        {
            int addr = U16(pdu, 1);
            int count = U16(pdu, 3);
            // A count of 0, or one above 2000, is not refused here, unlike Modbus, which answers
            // exception 3.
            if (addr + count > coils.Length)
            {
                return Exception(pdu[0], ExcIllegalAddress);
            }
            byte[] reply = new byte[2 + (count + 7) / 8];
            reply[0] = pdu[0];
            reply[1] = (byte)((count + 7) / 8);
            for (int i = 0; i < count; i++)
            {
                if (coils[addr + i])
                {
                    reply[2 + i / 8] |= (byte)(1 << (i % 8));
                }
            }
            return reply;
        }

        /// <summary> Request: func, start, count. Reply: func, byte count, registers high byte first. </summary>
        private static byte[] ReadRegs(byte[] pdu)
        {
            int addr = U16(pdu, 1);
            int count = U16(pdu, 3);
            // A count of 0, or one above 125, is not refused here, unlike Modbus, which answers
            // exception 3.
            if (addr + count > regs.Length)
            {
                return Exception(pdu[0], ExcIllegalAddress);
            }
            byte[] reply = new byte[2 + 2 * count];
            reply[0] = pdu[0];
            reply[1] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                ushort v = ReadReg(addr + i);
                reply[2 + 2 * i] = (byte)(v >> 8);
                reply[3 + 2 * i] = (byte)v;
            }
            return reply;
        }

        /// <summary> Request: func, start, count, byte count, packed coils. Reply: func, start, count. </summary>
        private static byte[] WriteCoils(byte[] pdu)
        {
            int addr = U16(pdu, 1);
            // The byte count in pdu[5] is ignored, unlike Modbus, which answers exception 3 when
            // it does not match the count.
            int count = U16(pdu, 3);
            if (addr + count > coils.Length)
            {
                return Exception(pdu[0], ExcIllegalAddress);
            }
            for (int i = 0; i < count; i++)
            {
                coils[addr + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
            }
            byte[] reply = new byte[5];
            Array.Copy(pdu, reply, 5);
            return reply;
        }

        /// <summary> Request: func, start, count, byte count, registers. Reply: func, start, count. </summary>
        private static byte[] WriteRegs(byte[] pdu)
        {
            int addr = U16(pdu, 1);
            // The byte count in pdu[5] is ignored, unlike Modbus, which answers exception 3 when
            // it is not twice the count.
            int count = U16(pdu, 3);
            if (addr + count > regs.Length)
            {
                return Exception(pdu[0], ExcIllegalAddress);
            }
            for (int i = 0; i < count; i++)
            {
                WriteReg(addr + i, (ushort)U16(pdu, 6 + 2 * i));
            }
            byte[] reply = new byte[5];
            Array.Copy(pdu, reply, 5);
            return reply;
        }

        /// <summary>
        /// Request: func, 7, reference type, file, address, count. Reply: func, response length,
        /// sub-response length, reference type, registers high byte first.
        /// </summary>
        private static byte[] ReadGenRef(byte[] pdu)
        {
            // Only the first sub-request is read and its reference type is taken from pdu[2],
            // unlike Modbus function 20, which allows several sub-requests after the byte count in
            // pdu[1] and answers each one.
            int refType = pdu[2];
            int file = U16(pdu, 3);
            int addr = U16(pdu, 5);
            int count = U16(pdu, 7);
            ushort[] data = refType == StandardRefType ? slaveFiles.Read(file, addr, count) : null;
            if (data == null)
            {
                return Exception(pdu[0], ExcIllegalAddress);
            }
            byte[] reply = new byte[4 + 2 * count];
            reply[0] = pdu[0];
            reply[1] = (byte)(2 + 2 * count);
            reply[2] = (byte)(1 + 2 * count);
            reply[3] = (byte)refType;
            for (int i = 0; i < count; i++)
            {
                reply[4 + 2 * i] = (byte)(data[i] >> 8);
                reply[5 + 2 * i] = (byte)data[i];
            }
            return reply;
        }

        /// <summary>
        /// Request: func, length, reference type, file, address, count, registers. The reply
        /// echoes the request.
        /// </summary>
        private static byte[] WriteGenRef(byte[] pdu)
        {
            // Only the first sub-request is written, unlike Modbus function 21, which allows
            // several in one request; the length in pdu[1] and any bytes after the first block are
            // ignored.
            int refType = pdu[2];
            int file = U16(pdu, 3);
            int addr = U16(pdu, 5);
            int count = U16(pdu, 7);
            ushort[] values = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = (ushort)U16(pdu, 9 + 2 * i);
            }
            if (refType != StandardRefType || !slaveFiles.Write(file, addr, values))
            {
                return Exception(pdu[0], ExcIllegalAddress);
            }
            return (byte[])pdu.Clone();
        }

        /// <summary>
        /// The curve status reads 1 while the curve select coil is 1 (variable) and 2 while it is
        /// 0 (fixed). Switched registers read the bank picked by the curve select coil.
        /// </summary>
        private static ushort ReadReg(int wire)
        {
            if (wire == curveStatusReg)
            {
                return (ushort)(coils[curveSelectCoil] ? 1 : 2);
            }
            if (switched[wire] && !coils[curveSelectCoil])
            {
                return fixedRegs[wire];
            }
            return regs[wire];
        }

        private static void WriteReg(int wire, ushort value)
        {
            if (switched[wire] && !coils[curveSelectCoil])
            {
                fixedRegs[wire] = value;
            }
            else
            {
                regs[wire] = value;
            }
        }
    }

    /// <summary> What the stand-in needs to know about one item of the definitions. </summary>
    class ItemInfo
    {
        public int Address;     // PLC address as in the definitions
        public bool Switched;
        public int Width;       // bytes in a lockout snapshot
        public int RegCount;    // registers (or coils) the item covers
    }

    /// <summary> Items (A file) and key values (B file) of one definition version. </summary>
    class Definitions
    {
        public Dictionary<string, ItemInfo> Items = new Dictionary<string, ItemInfo>();
        public Dictionary<string, string> KeyValues = new Dictionary<string, string>();

        public Definitions(string folder, int version)
        {
            XmlDocument a = new XmlDocument();
            a.Load(FindFile(folder, version, "A"));
            foreach (XmlElement e in a.DocumentElement.SelectNodes("AgamaItem"))
            {
                XmlElement address = (XmlElement)e.SelectSingleNode("Address");
                XmlNode type = e.SelectSingleNode("ValueType");
                XmlNode count = e.SelectSingleNode("Count");
                ItemInfo info = new ItemInfo();
                info.Address = int.Parse(address.InnerText.Trim());
                info.Switched = address.HasAttribute("switch");
                switch (type.InnerText.Trim())
                {
                    case "UINT32":
                    case "SINT32": info.Width = 4; break;
                    case "UINT16":
                    case "SINT16": info.Width = 2; break;
                    default: info.Width = 1; break;
                }
                info.RegCount = (count == null ? 1 : int.Parse(count.InnerText.Trim())) * (info.Width == 4 ? 2 : 1);
                Items[e.GetAttribute("id")] = info;
            }

            XmlDocument b = new XmlDocument();
            b.Load(FindFile(folder, version, "B"));
            foreach (XmlElement e in b.DocumentElement.SelectNodes("KeyValues/Value"))
            {
                KeyValues[e.GetAttribute("name")] = e.InnerText.Trim();
            }
        }

        /// <summary> Definition files are named &lt;prefix&gt;def&lt;version&gt;A and ...B. </summary>
        private static string FindFile(string folder, int version, string suffix)
        {
            foreach (string path in Directory.GetFiles(folder))
            {
                if (Path.GetFileName(path).EndsWith("def" + version + suffix))
                {
                    return path;
                }
            }
            throw new FileNotFoundException("no definition file for version " + version + suffix + " in " + folder);
        }

        /// <summary> The unswitched item at a PLC address. </summary>
        public ItemInfo ItemAt(int address)
        {
            foreach (ItemInfo info in Items.Values)
            {
                if (info.Address == address && !info.Switched)
                {
                    return info;
                }
            }
            throw new KeyNotFoundException("no item at address " + address);
        }
    }
}
