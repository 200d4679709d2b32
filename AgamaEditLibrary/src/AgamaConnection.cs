/*
 * Reads and writes named device items over a Modbus ASCII link, and pulls files from the device
 * through general-reference reads. The constructor sets the device address, reads a version
 * register to choose the item definition map, then does a test read of the security level. Item
 * reads and writes split items into unswitched and switched sets. Switched items are handled under
 * a curve lock: each curve is selected, and its status register is polled until its low two bits
 * match before the registers are touched. File transfers write command words to one
 * general-reference file, poll a status file for ready or failed bits, then read a response file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace NorriZo
{
    /// <summary>
    /// Thrown for device-level failures such as rule failures, version mismatches and status or
    /// file-transfer timeouts. Because it derives from IOException, callers can catch it together
    /// with other I/O errors.
    /// </summary>
    public class AgamaConnectionException : IOException
    {
        public AgamaConnectionException(string message) : base(message) { }
    }

    public class AgamaConnection : AgamaItemSource
    {
        /// <summary>
        /// Register address read by ReadAgamaVersion; the value read there selects the item
        /// definition through AgamaItemDef.GetItemDef.
        /// </summary>
        private const int _nAgamaVersionAdd = 49999;
        private const byte _yAgamaPublicAdd = 1;
        /// <summary>
        /// Device address written into the link by the constructor, so every later poll on this
        /// connection is sent to it.
        /// </summary>
        private const byte _yAgamaPrivateAdd = 251;

        private const int _nFixed = 1;
        /// <summary>
        /// GroupSwitchedItems puts items whose SwitchSetting equals this value into the variable
        /// group. Every other setting goes to the fixed group, not just the value _nFixed.
        /// </summary>
        private const int _nVariable = 0;

        /// <summary>
        /// The link is owned by this object: both Close and a failed constructor close it and set
        /// it to null. After that, any member that uses the link throws a NullReferenceException.
        /// </summary>
        private ModbusAscii MBConnection;
        /// <summary>
        /// Chosen once in the constructor from the device's version register. It maps item names
        /// and keys to Modbus addresses for every later call.
        /// </summary>
        private AgamaItemDef itemDef;

        public AgamaItemDef ItemDef
        {
            get { return itemDef; }
        }

        /// <summary>
        /// Always reads as false, and any value assigned to it is discarded.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Always false for this device-backed source.
        /// </summary>
        public bool Local
        {
            get
            {
                return false;
            }
        }

        /*
        Enumerate the Agama Version, to figure out what memory map we are working with
         */
        public AgamaConnection(ModbusAscii mbconn)
        {
            // The order of steps matters. The device address must be set before the version read.
            // itemDef must be assigned before ReadAgamaSecurityLevel, because that method resolves
            // its item name through ItemDef. On any failure the passed-in link is closed before
            // the exception is rethrown.
            try
            {
                MBConnection = mbconn;
                MBConnection.DeviceAddress = _yAgamaPrivateAdd;
                itemDef = AgamaItemDef.GetItemDef(ReadAgamaVersion());
                ReadAgamaSecurityLevel(); // Do a test read of a standard register, to flush out comm problems early
            }
            catch (Exception ex)
            {
                MBConnection.Close();
                MBConnection = null;
                throw ex;
            }
        }

        public IEnumerable<string> GetItemNames()
        {
            // Delegates to the item definition chosen at construction, so the names follow the
            // device version.
            return ItemDef.GetItemNames();
        }

        private int ReadAgamaVersion()
        {
            // A single register read; its value is passed directly to AgamaItemDef.GetItemDef.
            return MBConnection.ReadRegister(_nAgamaVersionAdd);
        }

        public Common.eSecLevel SecurityLevel 
        {
            // Each access does a fresh device read through the full GetItem path; the value is not
            // cached.
            get { return ReadAgamaSecurityLevel(); }
        }

        /// <summary>
        /// After this, any member that touches the link throws, because MBConnection is null.
        /// </summary>
        public void Close()
        {
            MBConnection.Close();
            MBConnection = null;
        }

        private Common.eSecLevel ReadAgamaSecurityLevel()
        {
            // Resolves the item name from a definition key and reads it through GetItem, which
            // goes through GetItems and its switched-item handling. The Int16 value is then cast
            // directly to the enum.
            return (Common.eSecLevel)(this.GetItem(ItemDef.GetKeyValue("PasswordLevelName")).GetInt16Val());
        }

        private bool ReadAgamaRAMDirtyStatus()
        {
            // Any nonzero register value converts to true.
            return System.Convert.ToBoolean(this.GetItem(ItemDef.GetKeyValue("ParamRAMDirtyName")).GetInt16Val());
        }

        public void SetUsbWriteLock(bool state)
        {
            // Writes 1 to lock or 0 to unlock into the single register at that item's Modbus
            // address.
            MBConnection.PollWriteSingle(ItemDef.GetItemByKey("UsbWriteEnableName").MBAddress, (ushort)(state ? 0x01 : 0x00));
        }

        public void SetCurveLock(bool state)
        {
            MBConnection.PollWriteSingle(ItemDef.GetItemByKey("CurveLockName").MBAddress, (ushort)(state ? 0x01 : 0x00));
        }

        public void SelectCurve(Common.eAgamaCurveSel eAgamaCurveSel)
        {
            // Only eVariable writes 1; every other selection writes 0.
            bool select = false;
            if (eAgamaCurveSel == Common.eAgamaCurveSel.eVariable)
            {
                select = true;
            }
            MBConnection.PollWriteSingle(ItemDef.GetItemByKey("CurveSelectName").MBAddress,
                (ushort)(select ? 0x01 : 0x00));
        }

        public AgamaItem GetItem(string ItemName)
        {
            // Building the List enumerates the lazy GetItems result completely. This runs its
            // finally block, which releases the curve lock, before the single item is returned.
            // GetItems yields one item per name, so index 0 exists for the one name passed here.
            return new List<AgamaItem>(this.GetItems(new List<string>(new string[] { ItemName }), AgamaOp.NullProgressCallback))[0];
        }

        /// <summary>
        /// Runs lazily, creating one new item per name; a repeated name gives separate item
        /// objects.
        /// </summary>
        private IEnumerable<AgamaItem> AllocateNewItems(IEnumerable<string> names)
        {
            foreach (string n in names)
            {
                yield return ItemDef.GetNewItem(n);
            }
        }

        /// <summary>
        /// Splits items into three lists: unswitched items, and switched items by SwitchSetting.
        /// Each item lands in exactly one list.
        /// </summary>
        private void GroupSwitchedItems(IEnumerable<AgamaItem> items,
            out List<AgamaItem> unswitched, out List<AgamaItem> switchedVariable, out List<AgamaItem> switchedFixed)
        {
            unswitched = new List<AgamaItem>();
            switchedVariable = new List<AgamaItem>();
            switchedFixed = new List<AgamaItem>();
            foreach (AgamaItem item in items)
            {
                if (item.Switched)
                {
                    if (item.SwitchSetting == _nVariable)
                    {
                        switchedVariable.Add(item);
                    }
                    else
                    {
                        switchedFixed.Add(item);
                    }
                }
                else
                {
                    unswitched.Add(item);
                }
            }
        }

        /// <summary>
        /// Total register count, used as the denominator for progress callbacks. For example, items
        /// with MBCount 2 and 3 give 5.
        /// </summary>
        private Int32 CountModBusAddresses(IEnumerable<AgamaItem> items)
        {
            Int32 res = 0;
            foreach (AgamaItem item in items)
            {
                res += item.MBCount;
            }
            return res;
        }

        /// <summary>
        /// An iterator: no device traffic happens until the caller starts enumerating. Items come
        /// back in group order, not input order: unswitched first, then switched-variable, then
        /// switched-fixed. For example, names [A (switched, variable), B (unswitched)] yield B and
        /// then A.
        /// </summary>
        public IEnumerable<AgamaItem> GetItems(IEnumerable<string> ItemNames, ProgressReportCallback callback)
        {
            // Materialised once, so counting, grouping and the value fill-in all work on the same
            // item objects.
            List<AgamaItem> items = new List<AgamaItem>(this.AllocateNewItems(ItemNames));
            Int32 mbCount = CountModBusAddresses(items);
            Int32 sofar = 0;

            //Group the Items
            List<AgamaItem> unswitched;
            List<AgamaItem> switchedVariable;
            List<AgamaItem> switchedFixed;
            GroupSwitchedItems(items, out unswitched, out switchedVariable, out switchedFixed);

            //Read the Unswitched Items
            List<Int32> unswitchedAddrs = GetAllModBusAddrs(unswitched);
            Dictionary<Int32, UInt16> unswitchedMBResults = new Dictionary<Int32, UInt16>();
            // All unswitched registers are read in one PollReadAny call. The callback gets the
            // count before the increment, so the first report is (0, mbCount).
            foreach (KeyValuePair<Int32, UInt16> pair in MBConnection.PollReadAny(unswitchedAddrs))
            {
                unswitchedMBResults[pair.Key] = pair.Value;
                callback(sofar++, mbCount);
            }
            // Each value is pulled from the result map by address. If PollReadAny did not return a
            // needed address, ExtractMBValues throws KeyNotFoundException.
            foreach (AgamaItem i in unswitched)
            {
                AgamaItemValueFromModBus(i, unswitchedMBResults);
                yield return i;
            }

            // Read the switched Items
            if (switchedVariable.Count > 0 || switchedFixed.Count > 0)
            {
                // Holds the curve lock while the curve is switched and the reads are made. The
                // lock is released after both passes, or when a read or status wait throws.
                this.SetCurveLock(true);
                try
                {
                    // The switch setting of each pass is compared with the status register, and the
                    // same key is turned into the curve selection.
                    foreach (KeyValuePair<Int32, List<AgamaItem>> item
                        in new KeyValuePair<Int32, List<AgamaItem>>[] {
                            new KeyValuePair<Int32, List<AgamaItem>>((Int32)Common.eSwitchSetting.eSetToVariable, switchedVariable),
                            new KeyValuePair<Int32, List<AgamaItem>>((Int32)Common.eSwitchSetting.eSetToFixed, switchedFixed)
                        }
                        )
                    {
                        Int32 curveSetting = item.Key;
                        List<AgamaItem> curveItems = item.Value;

                        // Group items by Curve status register
                        Dictionary<string, List<AgamaItem>> itemgroups = GroupByStatus(curveItems);
                        // Shared by all status groups in one pass, so every item of that curve can
                        // be filled in after all of its groups are read.
                        Dictionary<int, UInt16> curveMBResults = new Dictionary<int, UInt16>();

                        //Do the switching
                        SelectCurve(Helper.SwitchSettingToCurveSel(curveSetting));
                        // The curve is selected once per pass. Each status group then waits for
                        // its own status register, because different groups can report the switch
                        // through different registers.
                        foreach (KeyValuePair<string, List<AgamaItem>> statusGroup in itemgroups)
                        {
                            string statusRegisterName = statusGroup.Key;
                            List<AgamaItem> thisGroup = statusGroup.Value;

                            // Up to four reads of the status register; if the low two bits never
                            // equal the setting, an AgamaConnectionException is thrown.
                            this.WaitForCurveStatusMatch(statusRegisterName, (UInt16)curveSetting);
                            List<Int32> switchedAddrs = GetAllModBusAddrs(thisGroup);
                            foreach (KeyValuePair<Int32, UInt16> pair in MBConnection.PollReadAny(switchedAddrs))
                            {
                                curveMBResults[pair.Key] = pair.Value;
                                callback(sofar++, mbCount);
                            }

                            this.WaitForCurveStatusMatch(statusRegisterName, (UInt16)curveSetting); //Check the curve didn't change whilst we're reading
                        }

                        // These yields sit inside the try block. The curve lock therefore stays
                        // held while the caller handles each yielded item, and is released only
                        // when enumeration ends or is disposed.
                        foreach (AgamaItem i in curveItems)
                        {
                            AgamaItemValueFromModBus(i, curveMBResults);
                            yield return i;
                        }
                    }
                }
                finally
                {
                    this.SetCurveLock(false);
                }
            }
        }

        /// <summary>
        /// Tries switch settings 1 and 2 in turn, with the USB write enable and curve lock held.
        /// For each setting whose status register matches, it adds i - 1 as text: setting 1 adds
        /// "0" and setting 2 adds "1". If the status wait throws for a setting, that setting is
        /// silently left out.
        /// </summary>
        public List<string> GetAvailableSwitches()
        {
            List<string> results = new List<string>();
            this.SetUsbWriteLock(true);
            this.SetCurveLock(true);
            for (int i = 1; i < 3; i++)
            {
                SelectCurve(Helper.SwitchSettingToCurveSel(i));
                try
                {
                    this.WaitForCurveStatusMatch("ccFuel_Status", (UInt16)i);
                    results.Add((i - 1).ToString());
                }
                catch (Exception)
                {

                }
            }
            this.SetCurveLock(false);
            this.SetUsbWriteLock(false);
            return results;
        }

        /// <summary>
        /// Consecutive addresses from start. For example, (100, 3) gives 100, 101, 102; a length of
        /// 0 gives an empty list.
        /// </summary>
        private List<int> EnumerateAddresses(int start, int length)
        {
            List<int> addrs = new List<int>();
            for (int i = 0; i < length; i++)
            {
                addrs.Add(start + i);
            }
            return addrs;
        }

        /// <summary>
        /// Gathers count words starting at addr. A missing address throws KeyNotFoundException from
        /// the dictionary indexer.
        /// </summary>
        private UInt16[] ExtractMBValues(Dictionary<int, UInt16> vals, int addr, int count)
        {
            List<UInt16> ints = new List<UInt16>();
            for (int x = 0; x < count; x++)
            {
                ints.Add(vals[addr + x]);
            }
            return ints.ToArray();
        }

        /// <summary>
        /// Concatenates each item's address range in order; items with overlapping ranges produce
        /// repeated addresses.
        /// </summary>
        private List<int> GetAllModBusAddrs(List<AgamaItem> items)
        {
            List<Int32> addrs = new List<int>();
            foreach (AgamaItem ai in items)
            {
                addrs.AddRange(EnumerateAddresses(ai.MBAddress, ai.MBCount));
            }
            return addrs;
        }

        /// <summary>
        /// Fills in the item's words and sets its environment to this connection. PutItem later
        /// reads item.Environment.ItemDef from this environment.
        /// </summary>
        private void AgamaItemValueFromModBus(AgamaItem item, Dictionary<int, UInt16> mbResults)
        {
            item.SetWordArray(ExtractMBValues(mbResults, item.MBAddress, item.MBCount));
            item.Environment = this;
        }

        /// <summary>
        /// Validates before writing. It gathers every other item named by the item's rule and parse
        /// dependencies, reads their current values from the device, and builds a temporary
        /// environment from them plus a copy of the item. It runs the rules there, and only writes
        /// if no rule fails. item.Environment must be non-null, because its ItemDef is read first.
        /// </summary>
        public void PutItem(AgamaItem item)
        {
            // Using the names as dictionary keys removes duplicates, so each dependency is read
            // only once. The item's own name is skipped so the device value does not displace the
            // new one.
            Dictionary<string, Boolean> needed = new Dictionary<string,bool>();
            AgamaItemEnvironment tempAie = new AgamaItemEnvironment(item.Environment.ItemDef);
            foreach (string s in item.Rule.GetReferencedItems())
            {
                if (s != item.Name)
                {
                    needed[s] = true;
                }
            }
            foreach (string s in item.ParseDependencyList)
            {
                if (s != item.Name)
                {
                    needed[s] = true;
                }
            }
            tempAie.PutItems(GetItems(needed.Keys, AgamaOp.NullProgressCallback), AgamaOp.NullProgressCallback);
            tempAie.PutItem(item.Copy()); //dont want the env to become this, so copy it.
            // Only the first failure message is carried into the exception, and nothing is written
            // to the device in that case.
            List<string> fails =
                    new List<string>(RulesEngine.CheckRules(new AgamaItem[] { tempAie.GetItem(item.Name) }));
            if (fails.Count > 0)
            {
                throw new AgamaConnectionException("Rule failure on item write: " + fails[0]);
            }
            this.PutItems(new AgamaItem[] { item }, AgamaOp.NullProgressCallback);
        }

        /// <summary>
        /// Every item's version is checked before any write, so a mismatch aborts with nothing
        /// written. Items with no environment skip the check. items is enumerated three times
        /// (version check, count, grouping), so a lazy source such as GetItems would run once per
        /// enumeration.
        /// </summary>
        public void PutItems(IEnumerable<AgamaItem> items, ProgressReportCallback callback)
        {
            foreach (AgamaItem item in items)
            {
                if ((item.Environment != null) && item.Environment.ItemDef.Version != this.ItemDef.Version)
                {
                    throw new AgamaConnectionException(String.Format("Can't write items of version {0} to FlexFit version {1}",
                        item.Environment.ItemDef.ReleaseName, this.ItemDef.ReleaseName));
                }
            }

            // Progress reports the running sum of poll sizes against this total.
            Int32 mbCount = CountModBusAddresses(items);
            Int32 sofar = 0;

            // The USB write enable stays on until the RAM dirty wait at the end finishes. It and the
            // curve lock are released even when a write or a curve status wait throws.
            this.SetUsbWriteLock(true);
            try
            {
                //Group the Items
                List<AgamaItem> unswitched;
                List<AgamaItem> switchedVariable;
                List<AgamaItem> switchedFixed;
                GroupSwitchedItems(items, out unswitched, out switchedVariable, out switchedFixed);

                // An address-to-word map. If two items cover the same address, the later item's
                // word is the one written.
                Dictionary<Int32, UInt16> unswitchedwrites = ModBusWritesForAgamaItems(unswitched);
                // The address map is turned into write polls. sofar advances by each poll's Size,
                // so progress reports whole polls rather than single registers.
                List<ModbusAscii.ModBusWritePoll> unswitchedpolls = MBConnection.PollsForAny(unswitchedwrites);
                for (Int32 i = 0; i < unswitchedpolls.Count; i++)
                {
                    MBConnection.TryWritePoll(unswitchedpolls[i]);
                    sofar += unswitchedpolls[i].Size;
                    callback(sofar, mbCount);
                }

                //Write the Switched Items
                if (switchedVariable.Count > 0 || switchedFixed.Count > 0)
                {
                    // Held across both curve passes and released in the finally block even if a
                    // status wait or write throws.
                    this.SetCurveLock(true);
                    try
                    {
                        // Same order as in GetItems: variable first, then fixed, each behind the curve
                        // lock.
                        foreach (KeyValuePair<Int32, List<AgamaItem>> item
                            in new KeyValuePair<Int32, List<AgamaItem>>[] {
                                new KeyValuePair<Int32, List<AgamaItem>>((Int32)Common.eSwitchSetting.eSetToVariable, switchedVariable),
                                new KeyValuePair<Int32, List<AgamaItem>>((Int32)Common.eSwitchSetting.eSetToFixed, switchedFixed)
                            }
                            )
                        {
                            Int32 curveSetting = item.Key;
                            List<AgamaItem> curveItems = item.Value;

                            // Items are grouped by status register before the curve is selected.
                            // Each group then waits for its own register to show the selected
                            // setting.
                            Dictionary<string, List<AgamaItem>> itemgroups = this.GroupByStatus(curveItems);
                            this.SelectCurve(Helper.SwitchSettingToCurveSel(curveSetting));
                            foreach (KeyValuePair<string, List<AgamaItem>> statusGroup in itemgroups)
                            {
                                string statusReg = statusGroup.Key;
                                List<AgamaItem> thisGroup = statusGroup.Value;

                                // The write path checks status only before writing, while the read
                                // path also checks after reading.
                                this.WaitForCurveStatusMatch(statusReg, (UInt16)curveSetting);
                                Dictionary<Int32, UInt16> groupWrites =
                                    this.ModBusWritesForAgamaItems(thisGroup);
                                List<ModbusAscii.ModBusWritePoll> groupPolls = MBConnection.PollsForAny(groupWrites);
                                for (Int32 i = 0; i < groupPolls.Count; i++)
                                {
                                    MBConnection.TryWritePoll(groupPolls[i]);
                                    sofar += groupPolls[i].Size;
                                    callback(sofar, mbCount);
                                }
                            }
                        }
                    }
                    finally
                    {
                        this.SetCurveLock(false);
                    }
                }

                // Waits for the RAM dirty flag to clear. The flag is read before the try counter
                // is compared, so a flag that stays set gives 21 reads and 20 one-second sleeps,
                // about 20 seconds. It then returns without an error.
                Int32 tries = 0;
                while (ReadAgamaRAMDirtyStatus() && (tries < 20))
                {
                    tries++;
                    System.Threading.Thread.Sleep(1000);
                }
            }
            finally
            {
                this.SetUsbWriteLock(false);
            }

        }

        /// <summary>
        /// Buckets items by StatusItemName, creating each list on the first item that names that
        /// register.
        /// </summary>
        private Dictionary<string, List<AgamaItem>> GroupByStatus(IEnumerable<AgamaItem> items)
        {
            Dictionary<string, List<AgamaItem>> res = new Dictionary<string, List<AgamaItem>>();
            foreach (AgamaItem item in items)
            {
                if (!res.ContainsKey(item.StatusItemName))
                {
                    res[item.StatusItemName] = new List<AgamaItem>();
                }
                res[item.StatusItemName].Add(item);
            }
            return res;
        }

        /// <summary>
        /// Allows up to four reads with no delay between them. On the fifth pass, tryCount reaches
        /// 0 and the method throws. Only the low two bits are compared: a status of 0x0006 gives
        /// 0x0006 &amp; 3 = 2, which matches an expected value of 2.
        /// </summary>
        private void WaitForCurveStatusMatch(string statRegName, ushort expectedVal)
        {
            int tryCount = 4;
            UInt16 statword;
            do
            {
                if (tryCount-- == 0)
                {
                    throw new AgamaConnectionException("Could Not Access Curve Data. The FlexFit May not be in STANDBY.");
                }
                statword = (UInt16)(GetItem(statRegName).GetInt16Val());
            } while ((statword & 3) != expectedVal);
        }

        /// <summary>
        /// Expands each item into one entry per word at consecutive addresses. For example, an item
        /// at 200 with words {7, 9} gives 200 → 7 and 201 → 9.
        /// </summary>
        private Dictionary<int, UInt16> ModBusWritesForAgamaItems(IEnumerable<AgamaItem> items)
        {
            Dictionary<int, UInt16> res = new Dictionary<int, UInt16>();
            foreach (AgamaItem ai in items)
            {
                int addr = ai.MBAddress;
                UInt16[] words = ai.GetWordArray();
                for (int i = 0; i < words.Length; i++)
                {
                    res[addr + i] = words[i];
                }
            }
            return res;
        }

        /*
        Current Calculator File Transfer 
        */
        private const int standardRefType = 6;
        /// <summary>
        /// File numbers used with reference type 6. Requests are written to the command file, ready
        /// and failed bits are polled in the status file, replies are read from the response file,
        /// and lengths are read from the sizes file.
        /// </summary>
        private const int sfrCommandFile = 0;
        private const int sfrStatusFile = 1;
        private const int slaveResponseFile = 2;
        private const int ccSizesFile = 8;
        private const int mbMapFile = 9;
        /// <summary>
        /// Register offsets inside the sizes file: the slave response buffer size and the Modbus
        /// map size.
        /// </summary>
        private const int slaveResponseBufSizeAddr = 0;
        private const int modbusMapSizeAddr = 1;

        /*
        Slave File Transfer
         */

        public const int slaveLcdId = 0;
        /// <summary>
        /// Collection numbers sent as the second word of each slave command for the LCD slave.
        /// </summary>
        private const int lcdColLOSnapDesc = 0;
        private const int lcdColLOSnap8Desc = 1;
        private const int lcdColLOSnap = 2;
        private const int lcdColLOSnapMsg = 3;
        private const int lcdColEvents = 4;
        private const int lcdColEventsMsg = 5;

        /// <summary>
        /// Command flags held in the upper bits of the first command word and ORed with the slave
        /// number. For example, a size request for slave 0 sends 0x0800.
        /// </summary>
        private const int slavcmdGetColCntMask = 0x0400;
        private const int slavcmdGetSizeMask = 0x0800;
        private const int slavcmdGetDataMask = 0x1000;
        private const int slavcmdTransStart = 0x0200;
        private const int slavcmdTransFinish = 0x0100;

        /// <summary>
        /// Bit masks applied to the status word read from the status file at offset slavstatAddr.
        /// </summary>
        private const int slavstatAddr = 0;
        private const int slavstatReady = 1;
        private const int slavstatTransFailed = 2;

        /*
        Shared Methods 
         */
        const int GeneralReferenceMaxRegs = 19;

        /// <summary>
        /// One register from the sizes file; pass this value as size to GetModBusMap.
        /// </summary>
        public int GetModBusMapSize()
        {
            return GetCCFileSize(modbusMapSizeAddr);
        }

        public byte[] GetModBusMap(int size, ProgressReportCallbackWithoutTotal callback)
        {
            return GetCCFile(mbMapFile, size, callback);
        }

        private int GetCCFileSize(int fileSizeAddr)
        {
            // Reads one register, so the returned size is in the range 0 to 65535.
            return MBConnection.TryReadGeneralReference(standardRefType, ccSizesFile, fileSizeAddr, 1)[0];
        }

        private byte[] GetCCFile(int file, int size, ProgressReportCallbackWithoutTotal callback)
        {
            // Rounds the byte size up to whole registers; for example, 41 bytes gives 21
            // registers.
            int nregs = (size + 1) / 2;
            ushort[] arr = new ushort[nregs];
            // Reads at most 19 registers per request. For 21 registers, it reads registers 0 to
            // 18, then 19 to 20. The callback gets the byte offset at the start of each chunk (0,
            // then 38), and finally the full size.
            for (int i = 0; i < nregs; i += GeneralReferenceMaxRegs)
            {
                int nregsNow = Math.Min(GeneralReferenceMaxRegs, nregs - i);
                Array.Copy(
                    MBConnection.TryReadGeneralReference(standardRefType, file, i, nregsNow), 0,
                    arr, i, nregsNow);
                if (callback != null)
                {
                    callback(i * 2);
                }
            }
            if (callback != null)
            {
                callback(size);
            }
            return RegsToBytes(arr, size);
        }

        /// <summary>
        /// Registers are unpacked high byte first: 0x4142 gives 0x41 and then 0x42. For an odd
        /// size, the low byte of the last register is dropped. regs must hold at least (size + 1) /
        /// 2 words.
        /// </summary>
        private byte[] RegsToBytes(UInt16[] regs, int size)
        {
            byte[] arr = new byte[size];
            for (int i = 0; i < arr.Length; i++)
            {
                if (i % 2 == 0)
                {
                    arr[i] = (byte)(regs[i / 2] >> 8);
                }
                else
                {
                    arr[i] = (byte)(regs[i / 2] & 0xFF);
                }
            }
            return arr;
        }

        public int GetLockoutSnapshotDescriptorSize()
        {
            // Item index 0 of the descriptor collection; the returned size is passed on to
            // GetLockoutSnapshotDescriptor.
            return GetSlaveFileSize(slaveLcdId, lcdColLOSnapDesc, 0);
        }

        public byte[] GetLockoutSnapshotDescriptor(int size, int sbsize, ProgressReportCallbackWithoutTotal callback)
        {
            return GetSlaveFile(slaveLcdId, lcdColLOSnapDesc, 0, size, sbsize, callback);
        }

        public int GetLockoutSnapshotBOOL8DescriptorSize()
        {
            return GetSlaveFileSize(slaveLcdId, lcdColLOSnap8Desc, 0);
        }

        public byte[] GetLockoutSnapshotBOOL8Descriptor(int size, int sbsize, ProgressReportCallbackWithoutTotal callback)
        {
            return GetSlaveFile(slaveLcdId, lcdColLOSnap8Desc, 0, size, sbsize, callback);
        }

        public int GetLockoutSnapshotCount()
        {
            return GetSlaveFileCollectionCount(slaveLcdId, lcdColLOSnap);
        }

        /// <summary>
        /// The same request, wait and read sequence as a size query. The count is decoded from the
        /// response word exactly as a size is.
        /// </summary>
        private int GetSlaveFileCollectionCount(int slave, int collection)
        {
            RequestSlaveFileCollectionCount(slave, collection);
            SlaveReadyWait();
            return RetrieveSlaveFileSize();
        }

        private void RequestSlaveFileCollectionCount(int slave, int collection)
        {
            // Two words: the command ORed with the slave number, then the collection number.
            MBConnection.TryWriteGeneralReference(standardRefType, sfrCommandFile, 0,
                new ushort[] { (ushort)(slavcmdGetColCntMask | slave), (ushort)collection });
        }

        /// <summary>
        /// Fetches the file in passes of nComp bytes. Each pass writes five command words (command
        /// ORed with slave, collection, index, byte offset, byte count), waits for ready, then
        /// reads the reply. For size 50 and sbsize 64, nComp is 38: the first pass reads 19
        /// registers into arr[0..18], and the second reads 6 registers into arr[19..24].
        /// </summary>
        private byte[] GetSlaveFile(int slave, int collection, int index, int size, int sbsize, ProgressReportCallbackWithoutTotal callback)
        {
            int nregs = (size + 1) / 2;
            // sbsize is required to be even and 38 is even, so every offset i stays even and i / 2
            // lands exactly on a register boundary.
            int nComp = Math.Min(sbsize, GeneralReferenceMaxRegs * 2);
            ushort[] arr = new ushort[nregs];
            if (sbsize % 2 == 1)
            {
                throw new AgamaConnectionException("Odd slave response buffer size not supported");
            }
            else
            {
                //read
                for (int i = 0; i < size; )
                {
                    int nregsThisPass = Math.Min(size - i, nComp);
                    MBConnection.TryWriteGeneralReference(standardRefType, sfrCommandFile, 0,
                        new ushort[] { 
                            (ushort)(slavcmdGetDataMask | slave), (ushort)collection, (ushort)index, 
                            (ushort)i, (ushort)nregsThisPass });
                    SlaveReadyWait();
                    // The byte count is rounded up to registers, so an odd final pass reads one
                    // padding byte, which RegsToBytes later drops.
                    UInt16[] someData = MBConnection.TryReadGeneralReference(standardRefType, slaveResponseFile, 0, (nregsThisPass + 1) / 2);
                    Array.Copy(someData, 0, arr, i / 2, someData.Length);
                    if (callback != null)
                    {
                        // The callback receives the byte offset at the start of each pass, not the
                        // bytes completed so far.
                        callback(i);
                    }
                    i += nComp;
                }
                //end read
            }
            if (callback != null)
            {
                callback(size);
            }
            return RegsToBytes(arr, size);
        }

        /// <summary>
        /// Writes the size request, waits for the status file to show ready, then decodes the reply
        /// word.
        /// </summary>
        private int GetSlaveFileSize(int slave, int collection, int index)
        {
            RequestSlaveFileSize(slave, collection, index);
            SlaveReadyWait();
            return RetrieveSlaveFileSize();
        }

        private void RequestSlaveFileSize(int slave, int collection, int index)
        {
            MBConnection.TryWriteGeneralReference(standardRefType, sfrCommandFile, 0,
                new ushort[] { (ushort)(slavcmdGetSizeMask | slave), (ushort)collection, (ushort)index });
        }

        private int RetrieveSlaveFileSize()
        {
            // After high-byte-first unpacking, the two bytes are recombined with the second one as
            // the high byte. This swaps them: register 0x3412 gives bytes {0x34, 0x12} and returns
            // 0x1234.
            ushort[] resp = MBConnection.TryReadGeneralReference(standardRefType, slaveResponseFile, 0, 1);
            byte[] arr = RegsToBytes(resp, 2);
            return (arr[1] << 8) | (arr[0]);
        }

        public int GetSlaveResponseBufferSize()
        {
            // Offset 0 of the sizes file. Callers pass this value as sbsize to the slave-file
            // getters.
            return GetCCFileSize(slaveResponseBufSizeAddr);
        }

        /// <summary>
        /// Polls the status word with no delay between reads. It stops on the ready bit, the failed
        /// bit, or after 2000 ms. Failure is checked first, so a word with both bits set throws
        /// "File Transaction Failed".
        /// </summary>
        private void SlaveReadyWait()
        {
            bool ready;
            bool transferFailed;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            long elapsedMS;
            do
            {
                UInt16[] regs = MBConnection.TryReadGeneralReference(standardRefType, sfrStatusFile, slavstatAddr, 1);
                ready = (regs[0] & slavstatReady) != 0;
                transferFailed = ((regs[0] & slavstatTransFailed) != 0);
                elapsedMS = sw.ElapsedMilliseconds;
            } while (!ready && !transferFailed && elapsedMS < 2000);
            if (transferFailed)
            {
                throw new AgamaConnectionException("File Transaction Failed");
            }
            if (elapsedMS >= 2000)
                throw new AgamaConnectionException("Timeout waiting for Slave file ready");
        }

        /// <summary>
        /// A single command word (start flag ORed with the slave number), followed by the ready
        /// wait, which throws on failure or timeout.
        /// </summary>
        public void SlaveTransactionStart(int slave)
        {
            MBConnection.TryWriteGeneralReference(standardRefType, sfrCommandFile, 0,
                new ushort[] { (ushort)(slavcmdTransStart | slave) });
            SlaveReadyWait();
        }

        public void SlaveTransactionFinish(int slave)
        {
            // Same pattern as SlaveTransactionStart, using the finish flag.
            MBConnection.TryWriteGeneralReference(standardRefType, sfrCommandFile, 0,
                new ushort[] { (ushort)(slavcmdTransFinish | slave) });
            SlaveReadyWait();
        }

        public int GetLockoutSnapshotMessageSize(int i)
        {
            // The index i selects one snapshot message within the collection.
            return GetSlaveFileSize(slaveLcdId, lcdColLOSnapMsg, i);
        }

        public string GetLockoutSnapshotMessage(int i, int size, int sbsize, ProgressReportCallbackWithoutTotal callback)
        {
            byte[] arr = GetSlaveFile(slaveLcdId, lcdColLOSnapMsg, i, size, sbsize, callback);
            // Decoded with Encoding.Default, whose code page depends on the runtime and machine.
            // Any padding or terminator bytes in the file stay in the string.
            return System.Text.Encoding.Default.GetString(arr);
        }

        public byte[] GetLockoutSnapshot(int i, int size, int sbsize, ProgressReportCallbackWithoutTotal callback)
        {
            return GetSlaveFile(slaveLcdId, lcdColLOSnap, i, size, sbsize, callback);
        }

        public int GetEventRecordCount()
        {
            // Counts the records in the LCD slave's event collection.
            return GetSlaveFileCollectionCount(slaveLcdId, lcdColEvents);
        }

        public int GetEventRecordSize(int i)
        {
            return GetSlaveFileSize(slaveLcdId, lcdColEvents, i);
        }

        public byte[] GetEventRecord(int i, int size, int sbsize, ProgressReportCallbackWithoutTotal callback)
        {
            // Reads event record i in passes limited by sbsize, exactly as for lockout snapshots.
            return GetSlaveFile(slaveLcdId, lcdColEvents, i, size, sbsize, callback);
        }

        public int GetEventMessageSize(int i)
        {
            return GetSlaveFileSize(slaveLcdId, lcdColEventsMsg, i);
        }
        public string GetEventMessage(int i, int size, int sbsize, ProgressReportCallbackWithoutTotal callback)
        {
            byte[] arr = GetSlaveFile(slaveLcdId, lcdColEventsMsg, i, size, sbsize, callback);
            // Decoded with Encoding.Default, like the lockout snapshot messages.
            return System.Text.Encoding.Default.GetString(arr);
        }

        public void LcdTransactionFinish()
        {
            // Sends the finish command for the LCD slave and waits for the status file to report
            // ready.
            this.SlaveTransactionFinish(slaveLcdId);
        }

        public void LcdTransactionStart()
        {
            // Sends the start command for the LCD slave and waits for the status file to report
            // ready.
            this.SlaveTransactionStart(slaveLcdId);
        }
    }
}
