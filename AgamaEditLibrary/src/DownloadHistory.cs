/*
 * Downloads lockout snapshots and event history over an AgamaConnection and decodes them into
 * LockoutSnapshot and EventRecord objects. The constructor reads buffer and descriptor sizes. Init
 * must run before either Get method, because it downloads the ModBus map and both snapshot
 * descriptors, resolves which items a snapshot record contains, and sets the record length and
 * counts those methods loop over. Progress callbacks receive a running byte count in which each
 * message is counted at a fixed estimate of 80 bytes, so reported totals are approximate.
 * StartTransaction and FinishTransaction only forward to the connection.
 */
using NorriZo;
using System;
using System.Collections.Generic;

namespace NorriZo
{
    public class HistoryDownloader
    {
        private AgamaConnection conn;

        private ModBusMap mbmap;
        private LockoutElementBOOL8[] lo8desc;
        /// <summary>
        /// Items found for each standard descriptor entry, in descriptor order, which is also the
        /// byte order of their values in a snapshot record.
        /// </summary>
        private AgamaItem[] itemTmpls;
        /// <summary>
        /// Items named by the templates' dependency lists, fetched once in Init and cloned into
        /// every snapshot environment.
        /// </summary>
        private List<AgamaItem> elemDeps = new List<AgamaItem>();
        private int loCnt;
        private int evcount;
        private int evsize;

        /// <summary>
        /// Progress total for Init, the sum of the three downloads it performs.
        /// </summary>
        private int descriptorsTotalSize;
        private int lockoutsTotalSize;
        private int eventsTotalSize;

        public int DescriptorsTotalSize
        {
            get { return descriptorsTotalSize; }
        }

        public int LockoutsTotalSize
        {
            get { return lockoutsTotalSize; }
        }

        public int EventsTotalSize
        {
            get { return eventsTotalSize; }
        }

        int sbsize, mbmapsize, lodescsize, lo8descsize;

        public HistoryDownloader(AgamaConnection conn)
        {
            this.conn = conn;
            sbsize = conn.GetSlaveResponseBufferSize();
            mbmapsize = conn.GetModBusMapSize();
            lodescsize = conn.GetLockoutSnapshotDescriptorSize();
            lo8descsize = conn.GetLockoutSnapshotBOOL8DescriptorSize();
            descriptorsTotalSize = mbmapsize + lodescsize + lo8descsize;
        }

        public void StartTransaction()
        {
            conn.LcdTransactionStart();
        }

        public void FinishTransaction()
        {
            conn.LcdTransactionFinish();
        }

        public void Init(ProgressReportCallbackWithoutTotal descCallback)
        {
            int offset = 0;

            // The delegate captures offset itself, not its value, so bumping offset after each
            // download shifts later reports. With mbmapsize 100, a report of 20 during the
            // descriptor download reaches descCallback as 120.
            ProgressReportCallbackWithoutTotal newcb = delegate(int soFar)
            {
                if (descCallback != null)
                    descCallback(soFar + offset);
            };

            byte[] mbmapBytes = conn.GetModBusMap(mbmapsize, newcb);
            offset += mbmapsize;
            byte[] lodescBytes = conn.GetLockoutSnapshotDescriptor(lodescsize, sbsize, newcb);
            offset += lodescsize;
            byte[] lo8descBytes = conn.GetLockoutSnapshotBOOL8Descriptor(lo8descsize, sbsize, newcb);

            this.mbmap = new ModBusMap(mbmapBytes);
            LockoutElement[] loelem = ParseLockoutSnapshotDescriptor(lodescBytes);
            this.lo8desc = ParseLockoutSnapshotBOOL8Descriptor(lo8descBytes);
            itemTmpls = LockoutSnapshotElementItems(this.mbmap, loelem);
            int elemsSize = LockoutSnapshotElementDataSize(itemTmpls);
            // Record length is the 9-byte header, the summed element sizes, and one byte per BOOL8
            // descriptor entry.
            lossize = lockoutSnapshotHeaderSize + elemsSize + this.lo8desc.Length;

            // Dependencies are fetched here once so that GetLockoutSnapshots needs no extra reads
            // per snapshot.
            foreach (AgamaItem t in itemTmpls)
                elemDeps.AddRange(conn.GetItems(t.ParseDependencyList, AgamaOp.NullProgressCallback));

            loCnt = conn.GetLockoutSnapshotCount();
            // Estimated only: each snapshot counts its record length plus an 80-byte message
            // allowance, whatever the message's real size.
            lockoutsTotalSize = loCnt * (lossize + estimatedMessageSize);

            evcount = conn.GetEventRecordCount();
            // The size of record 0 is used for every event record.
            evsize = conn.GetEventRecordSize(0);
            eventsTotalSize = evcount * (evsize + estimatedMessageSize);
        }

        const int lockoutSnapshotYearOffset = 4;
        const int lockoutSnapshotMonthOffset = 5;
        const int lockoutSnapshotDayOffset = 6;
        const int lockoutSnapshotHourOffset = 7;
        const int lockoutSnapshotMinuteOffset = 8;
        const int lockoutSnapshotHeaderSize = 9;

        /// <summary>
        /// Snapshot record length in bytes, set by Init; it is 0 until Init runs.
        /// </summary>
        int lossize;

        public LockoutSnapshot[] GetLockoutSnapshots(ProgressReportCallbackWithoutTotal dataCallback)
        {
            var snapshots = new List<LockoutSnapshot>();
            int offset = 0;
            for (int i = 0; i < loCnt; i++)
            {
                // These lists are created per snapshot, so each snapshot's environment and
                // DisplayOrder hold only its own items.
                List<AgamaItem> snapshotItems = new List<AgamaItem>();
                List<string> displayOrder = new List<string>();

                ProgressReportCallbackWithoutTotal newcb = delegate(int soFar)
                {
                    if (dataCallback != null)
                        dataCallback(soFar + offset);
                };

                byte[] loData = conn.GetLockoutSnapshot(i, lossize, sbsize, newcb);

                // Offset advances by the real record length but by the message estimate, so
                // progress may drift from actual bytes read.
                offset += lossize;

                int loMsgSize = conn.GetLockoutSnapshotMessageSize(i);
                string message = conn.GetLockoutSnapshotMessage(i, loMsgSize, sbsize, newcb);

                offset += estimatedMessageSize;

                // The year byte is an offset added to 2000; the remaining fields are taken as-is.
                int year = 2000 + loData[lockoutSnapshotYearOffset];
                int month = loData[lockoutSnapshotMonthOffset];
                int day = loData[lockoutSnapshotDayOffset];
                int hour = loData[lockoutSnapshotHourOffset];
                int min = loData[lockoutSnapshotMinuteOffset];
                DateTime timestamp;
                try
                {
                    timestamp = new DateTime(year, month, day, hour, min, 0);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Out-of-range fields, such as month 0 or day 31 in a 30-day month, make the
                    // constructor throw, and the snapshot gets this default timestamp instead of
                    // being dropped.
                    timestamp = new DateTime(2000, 1, 1);
                }

                // Element values begin right after the header, and ptr keeps advancing across all
                // elements and then the BOOL8 bytes.
                int ptr = lockoutSnapshotHeaderSize;
                foreach (AgamaItem it in itemTmpls)
                {
                    int byte_cnt = it.SizeInLockoutSnapshot;
                    int raw = 0;
                    for (int k = 0; k < byte_cnt; ++k, ++ptr)
                    {
                        // Bytes are little-endian: a 2-byte element stored as 0x34, 0x12 gives raw
                        // 0x1234.
                        raw |= loData[ptr] << (8 * k);
                    }
                    var snapshotItem = conn.ItemDef.GetNewItem(it.Name);

                    // The cast keeps only the low 16 bits, so each element fills a single word.
                    snapshotItem.SetWordArray(new ushort[] { (ushort)raw });

                    snapshotItems.Add(snapshotItem);
                    displayOrder.Add(snapshotItem.Name);
                }

                // Each BOOL8 entry uses one byte, and every set bit of its mask adds an item.
                // Example: Mask 0x05 with byte 0x04 gives the item at base+0 with value 0 and the
                // one at base+2 with value 1.
                foreach (LockoutElementBOOL8 elem in lo8desc)
                {
                    byte val = loData[ptr++];
                    for (int b = 0; b < 8; ++b)
                    {
                        int msk = (1 << b);
                        if ((elem.Mask & msk) != 0)
                        {
                            int bitValue = ((val & msk) == 0 ? 0 : 1);
                            // The base address is always looked up with hasindex true, and the bit
                            // number picks the item above it.
                            int addr = mbmap.GetAddress(elem.ShadowedID, elem.Kind, true) + b;
                            var ai = FindItemByModBusAddress(addr);
                            var snapshotItem = conn.ItemDef.GetNewItem(ai.Name);

                            snapshotItem.SetWordArray(new ushort[] { (ushort)bitValue });

                            snapshotItems.Add(snapshotItem);
                            displayOrder.Add(snapshotItem.Name);
                        }
                    }
                }

                // A new environment per snapshot keeps items from different snapshots apart.
                AgamaItemEnvironment snapshotEnv = new AgamaItemEnvironment(conn.ItemDef);
                snapshotEnv.PutItems(snapshotItems, AgamaOp.NullProgressCallback);

                foreach (AgamaItem it in elemDeps)
                {
                    // Cloning gives each snapshot its own copy of the dependency items, so changes
                    // in one environment do not reach another or elemDeps.
                    snapshotEnv.PutItem((AgamaItem)it.Clone());
                }

                LockoutSnapshot snapshot = new LockoutSnapshot();
                snapshot.Timestamp = timestamp;
                snapshot.Message = message;
                snapshot.DisplayOrder = displayOrder.ToArray();
                snapshot.Environment = snapshotEnv;

                snapshots.Add(snapshot);
            }

            // The final report is the estimated total, so progress ends at the figure Init gave
            // even when real message sizes differ.
            if (dataCallback != null)
                dataCallback(lockoutsTotalSize);

            return snapshots.ToArray();
        }

        const int eventRecordTypeOffset = 0;
        const int eventRecordYearOffset = 1;
        const int eventRecordMonthOffset = 2;
        const int eventRecordDayOffset = 3;
        const int eventRecordHourOffset = 4;
        const int eventRecordMinuteOffset = 5;
        const int eventRecordFlagsOffset = 6;
        const int eventRecordMessageOffset = 7;

        const int estimatedMessageSize = 80;

        public EventRecord[] GetEventRecords(ProgressReportCallbackWithoutTotal dataCallback)
        {
            var records = new List<EventRecord>();
            int offset = 0;
            // One delegate serves the whole loop because it reads offset when called, not when
            // created.
            ProgressReportCallbackWithoutTotal newcb = delegate(int soFar)
            {
                if (dataCallback != null)
                    dataCallback(soFar + offset);
            };

            for (int i = 0; i < evcount; i++)
            {
                byte[] erData = conn.GetEventRecord(i, evsize, sbsize, newcb);
                offset += evsize;
                int erMsgSize = conn.GetEventMessageSize(i);
                string message = conn.GetEventMessage(i, erMsgSize, sbsize, newcb);
                offset += estimatedMessageSize;

                int type = erData[eventRecordTypeOffset];
                int year = 2000 + erData[eventRecordYearOffset];
                int month = erData[eventRecordMonthOffset];
                int day = erData[eventRecordDayOffset];
                int hour = erData[eventRecordHourOffset];
                int min = erData[eventRecordMinuteOffset];
                DateTime timestamp;
                try
                {
                    timestamp = new DateTime(year, month, day, hour, min, 0);
                }
                catch (ArgumentOutOfRangeException)
                {
                    timestamp = new DateTime(2000, 1, 1);
                }

                EventRecord eventRecord = new EventRecord();
                eventRecord.Timestamp = timestamp;
                eventRecord.Message = message;
                eventRecord.ItemDef = conn.ItemDef;
                // The type byte is resolved through the "EventHistoryType" enum group of the item
                // definition.
                eventRecord.Type = conn.ItemDef.GetEnumGroup("EventHistoryType").GetEnum(type);

                records.Add(eventRecord);
            }

            if (dataCallback != null)
                dataCallback(eventsTotalSize);

            return records.ToArray();
        }

        /// <summary>
        /// The Lockout Snapshot descriptor is made of 3-byte records
        /// The fields are as follows
        /// field 1: the ID number of the modbus map entry
        /// field 2: the ID number of the Shadow byte the ID indicates
        /// field 3: a packed version of information:
        /// bits 1:0 indicate the kind (variable, param or local)
        /// bit 2 indicates whether we need an index
        /// bits 7:3 indicate the index value
        /// </summary>
        /// <returns></returns>
        LockoutElement[] ParseLockoutSnapshotDescriptor(byte[] losdescfile)
        {
            var l = new List<LockoutElement>();

            for (int ofs = 0; ofs < losdescfile.Length; ofs += 3)
            {
                LockoutElement e = new LockoutElement();
                e.ID = losdescfile[ofs + 0];
                e.ShadowedID = losdescfile[ofs + 1];
                int packed = losdescfile[ofs + 2];
                e.Kind = packed & 3;
                e.NeedIndex = (((packed >> 2) & 1) == 1);
                e.Index = packed >> 3;
                l.Add(e);
            }

            return l.ToArray();
        }

        LockoutElementBOOL8[] ParseLockoutSnapshotBOOL8Descriptor(byte[] los8descfile)
        {
            var l = new List<LockoutElementBOOL8>();

            // Records here are 4 bytes, and Kind is a whole byte rather than the two packed bits
            // of the standard descriptor.
            for (int ofs = 0; ofs < los8descfile.Length; ofs += 4)
            {
                LockoutElementBOOL8 e = new LockoutElementBOOL8();
                e.ID = los8descfile[ofs + 0];
                e.ShadowedID = los8descfile[ofs + 1];
                e.Mask = los8descfile[ofs + 2];
                e.Kind = los8descfile[ofs + 3];
                l.Add(e);
            }

            return l.ToArray();
        }

        /// <summary>
        /// This produces a list of items, given both a modbus map and a list of descriptors into the modbus map
        /// Once we have the list of items, we can compute the size of the lockout snapshot record
        /// </summary>
        /// <param name="mbmap"></param>
        /// <param name="lodesc"></param>
        /// <returns></returns>
        AgamaItem[] LockoutSnapshotElementItems(ModBusMap mbmap, LockoutElement[] lodesc)
        {
            int i = 0;
            var items = new AgamaItem[lodesc.Length];
            foreach (LockoutElement l in lodesc)
            {
                int index = 0;
                if (l.NeedIndex)
                    index = l.Index;
                // The index offsets the entry's base register only when NeedIndex is set;
                // otherwise 0 is added.
                int addr = mbmap.GetAddress(l.ShadowedID, l.Kind, l.NeedIndex) + index;
                items[i] = FindItemByModBusAddress(addr);
                i++;
            }

            return items;
        }

        int LockoutSnapshotElementDataSize(AgamaItem[] items)
        {
            int size = 0;

            foreach (AgamaItem item in items)
                size += item.SizeInLockoutSnapshot;

            return size;
        }

        /// <summary>
        /// Linear scan over all defined items; it returns the first item with that address, or null
        /// when none has it.
        /// </summary>
        AgamaItem FindItemByModBusAddress(int mbaddr)
        {
            foreach (AgamaItem item in conn.ItemDef.GetAllItems())
            {
                if (item.MBAddress == mbaddr)
                    return item;
            }

            return null;
        }

        class LockoutElement
        {
            public int ID;
            public int ShadowedID;
            public int Kind;
            public bool NeedIndex;
            public int Index;
        }

        class LockoutElementBOOL8
        {
            public int ID;
            public int ShadowedID;
            public int Mask;
            public int Kind;
        }

        class ModBusMap
        {
            /// <summary>
            /// The top two bits of each map entry's packed byte hold these ModBus kind values.
            /// </summary>
            private const int ModBusKindVar = 0x00;
            private const int ModBusKindParam = 0x40;
            private const int ModBusKindCCItem = 0x80;
            private const int ModBusKindLocal = 0xc0;

            /// <summary>
            /// Descriptor kind codes, which kindMap translates to the ModBus kind values above.
            /// </summary>
            private const int kindCustom = 0;
            private const int kindVar = 1;
            private const int kindParam = 2;
            private const int kindLocal = 3;

            private int MakeKey(int id, int kind, bool hasindex)
            {
                // Flag in bit 16, kind in bits 14 and 15, id in the low byte. Example: id 7, kind
                // 0x40, indexed gives 0x14007. Ids come from single bytes, so they never overlap
                // the kind bits.
                return ((hasindex ? 0x00010000 : 0x00000000) | kind << 8 | id);
            }

            Dictionary<int, int> kindMap = new Dictionary<int, int>();
            Dictionary<int, Entry> map = new Dictionary<int, Entry>();

            class Entry
            {
                public int Reg;
                public int ID;
                public int Kind;
                public int NumExtraReg;
            }

            /// <summary>
            /// Only kinds 1 to 3 are mapped, so GetAddress with any other kind throws
            /// KeyNotFoundException.
            /// </summary>
            private void InitKindMap()
            {
                kindMap[kindVar] = ModBusKindVar;
                kindMap[kindParam] = ModBusKindParam;
                kindMap[kindLocal] = ModBusKindLocal;
            }

            public ModBusMap(byte[] file)
            {
                InitKindMap();

                // Each 4-byte entry has a little-endian register, an id, and a packed byte. Packed
                // 0x43 gives kind 0x40 and 3 extra registers, so the entry counts as indexed.
                for (int i = 0; i < file.Length; i += 4)
                {
                    Entry e = new Entry();
                    e.Reg = file[i] | (file[i + 1] << 8);
                    e.ID = file[i + 2];
                    int packed = file[i + 3];
                    e.Kind = (packed & 0xc0);
                    e.NumExtraReg = packed & 0x3f;
                    bool hasindex = (e.NumExtraReg != 0);

                    int key = MakeKey(e.ID, e.Kind, hasindex);
                    if (map.ContainsKey(key))
                        throw new AgamaConnectionException("Found duplicate key: " + e.ID + ", " + e.Kind + ", " + hasindex);

                    map[key] = e;
                }
            }

            /// <summary>
            /// Returns the entry's base register; callers add any index or bit number. An unknown
            /// combination throws KeyNotFoundException.
            /// </summary>
            public int GetAddress(int id, int kind, bool hasindex)
            {
                int realkind = kindMap[kind];
                int key = MakeKey(id, realkind, hasindex);
                Entry e = map[key];
                return e.Reg;
            }
        }
    }

    public class LockoutSnapshot
    {
        public DateTime Timestamp;
        public string Message;
        /// <summary>
        /// Item names in the order they were decoded from the record.
        /// </summary>
        public string[] DisplayOrder;
        public AgamaItemEnvironment Environment;
    }

    public class EventRecord
    {
        public AgamaItemDef ItemDef;
        public AgamaEnum Type;
        public DateTime Timestamp;
        public string Message;
    }
}
