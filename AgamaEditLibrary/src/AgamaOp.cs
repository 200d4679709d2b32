/*
 * Static operations on item environments. Reads build an environment from the connection's
 * definition and fill it from conn.GetItems, refusing the whole read when a switched item is
 * requested below the security level of the item named under the CurveLockName key. ConvertVersion
 * starts from the target version's default persistent environment, runs the conversion functions
 * the old definition lists for that version, copies values between matching names and returns
 * messages describing what could not be carried over. Smaller helpers compare two environments of
 * one version and read, write and build hexadecimal serial numbers.
 */
using System;

namespace NorriZo
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    public class AgamaOp
    {
        /// <summary>
        /// No-op progress callback for internal calls that report no progress.
        /// </summary>
        public static ProgressReportCallback NullProgressCallback = new ProgressReportCallback(delegate(int soFar, int Total) { });
        #region Reading Items
        
        /// <summary>
        /// Reads all persistent items whose switch setting is available from an Agama.
        /// </summary>
        public static AgamaItemEnvironment ReadPersistentEnvironmentFromAgama(AgamaConnection conn, ProgressReportCallback callback, List<string> AvailableSwitchStates)
        {
            // This environment only supplies the definition for filtering; the returned
            // environment is a new one built by ReadEnvironmentFromAgama.
            AgamaItemEnvironment newenv = new AgamaItemEnvironment(conn.ItemDef);

            List<string> PersistentItemNames = new List<string>();
            foreach (AgamaItem i in newenv.ItemDef.GetAllItems())
            {
                if (i.Persistent)
                {
                    // Switch settings are matched as decimal strings, so an item with setting 2 is
                    // read only when the list contains "2"; unswitched persistent items are always
                    // included.
                    if (i.Switched == false || AvailableSwitchStates.Contains(i.SwitchSetting.ToString()) == true)
                    {
                        PersistentItemNames.Add(i.Name);
                    }
                }
            }
            return ReadEnvironmentFromAgama(PersistentItemNames, conn, callback);
        }

        /// <summary>
        /// Reads the items listed from an Agama.
        /// </summary>
        public static AgamaItemEnvironment ReadEnvironmentFromAgama(IEnumerable<string> names, AgamaConnection conn, ProgressReportCallback callback)
        {
            AgamaItemEnvironment env = new AgamaItemEnvironment(conn.ItemDef);

            // Looked up before the loop, so the CurveLockName key must resolve even when no
            // switched item is requested.
            AgamaItem minSecurityLevelItem = env.ItemDef.GetItemByKey("CurveLockName");

            bool hasSwitchedItem = false;
            foreach (AgamaItem i in env.ItemDef.GetItems(names, NullProgressCallback))
            {
                // Switched items may only be read when the security level reaches that of the "CurveLockName" item.
                if (i.Switched)
                {
                    hasSwitchedItem = true;
                    break;
                }
            }

            // A single switched item below the required level fails the entire read, and nothing
            // is fetched from the connection.
            if (hasSwitchedItem == false || (int)conn.SecurityLevel >= minSecurityLevelItem.SecurityLevel)
            {
                env.PutItems(conn.GetItems(names, callback), NullProgressCallback);
            }
            else
            {
                throw new AgamaConnectionException("Insufficient security level on FlexFit");
            }
            return env;
        }

        #endregion
        #region Environment Conversion Between Agama Versions


        /// <summary>
        /// What one conversion function reports: item names it converted, created or failed on, and
        /// old-to-new renames as key and value pairs.
        /// </summary>
        private class ConversionResult
        {
            public List<string> CreatedItems = new List<string>();
            public List<string> NoErrorItems = new List<string>();
            public List<string> HadErrorItems = new List<string>();
            public List<KeyValuePair<string, string>> RenameItems = new List<KeyValuePair<string,string>>();
        }

        /// <summary>
        /// The renameMap argument is the live oldToNewMap, which holds renames recorded by earlier
        /// functions.
        /// </summary>
        private delegate ConversionResult ConversionFunction(AgamaItemEnvironment oldenv, AgamaItemEnvironment newenv, Dictionary<string, string> renameMap);
        
        private static List<string> ItemNames(List<AgamaItem> items)
        {
            List<string> ret = new List<string>();
            foreach (AgamaItem i in items)
            {
                ret.Add(i.Name);
            }
            return ret;
        }
        
        /// <summary>
        /// Looked up by the names a definition lists under Conversion; a name with no entry makes
        /// the indexer at the call throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, ConversionFunction> ConversionFunctions = BuildConversionFunctionDictionary();

        private static Dictionary<string, ConversionFunction> BuildConversionFunctionDictionary()
        {
            return new Dictionary<string, ConversionFunction>();
        }

        /// <summary>
        /// newversion must be among AvailableDefs, or GetItemDef throws. Items start at the new
        /// version's defaults, so any item that is neither copied nor converted keeps its default
        /// value.
        /// </summary>
        public static AgamaItemEnvironment ConvertVersion(AgamaItemEnvironment oldenv, int newversion, out List<string> messages)
        {
            AgamaItemEnvironment newenv = AgamaItemDef.GetItemDef(newversion).NewDefaultPersistentEnvironment();

            string sOldName = oldenv.ItemDef.ReleaseName;
            string sNewName = newenv.ItemDef.ReleaseName;

            List<string> olditemnames = new List<string>(oldenv.GetItemNames());
            List<string> newitemnames = new List<string>(newenv.GetItemNames());

            List<string> lostArrayElements = new List<string>(); // extra elements cut off in new environment
            List<string> addedArrayElements = new List<string>(); // array is longer in new environment
            List<string> conversionErrorItemNames = new List<string>(); // items that could not be converted

            Dictionary<string, string> oldToNewMap = new Dictionary<string,string>();
            Dictionary<string, string> newToOldMap = new Dictionary<string,string>();

            List<string> newIdentifierHandled = new List<string>();
            List<string> oldIdentifierHandled = new List<string>();

            List<string> convertedItemNames = new List<string>(); // items handled by a custom conversion
            List<string> createdItemNames = new List<string>(); // items created by a custom conversion

            bool HasConversion = oldenv.ItemDef.ConversionFuncs.ContainsKey(newversion);

            messages = new List<string>();

            if (HasConversion)
            {   // Custom conversion code
                // Functions run in the listed order, and their renames are added to both maps
                // after each call, so later functions see earlier renames.
                foreach (string ConversionName in oldenv.ItemDef.ConversionFuncs[newversion])
                {
                    ConversionResult results = ConversionFunctions[ConversionName].Invoke(oldenv, newenv, oldToNewMap);
                    convertedItemNames.AddRange(results.NoErrorItems);
                    convertedItemNames.AddRange(results.CreatedItems);
                    createdItemNames.AddRange(results.CreatedItems);
                    conversionErrorItemNames.AddRange(results.HadErrorItems);
                    foreach (KeyValuePair<string, string> p in results.RenameItems)
                    {
                        oldToNewMap[p.Key] = p.Value;
                        newToOldMap[p.Value] = p.Key;
                    }
                }
            }
            { // Names without a rename map to themselves
                // newIdentifierHandled ends up holding the old-side name of each new item, and
                // oldIdentifierHandled the new-side name of each old item. A rename of pA to pB
                // puts pA in the first list and pB in the second.
                foreach (string s in newitemnames)
                {
                    if (newToOldMap.ContainsKey(s))
                    {
                        newIdentifierHandled.Add(newToOldMap[s]);
                    }
                    else
                    {
                        newToOldMap[s] = s;
                        newIdentifierHandled.Add(s);
                    }
                }
                foreach (string s in olditemnames)
                {
                    if (oldToNewMap.ContainsKey(s))
                    {
                        oldIdentifierHandled.Add(oldToNewMap[s]);
                    }
                    else
                    {
                        oldToNewMap[s] = s;
                        oldIdentifierHandled.Add(s);
                    }
                }
            }
            // Find the items missing from either version and those in both
            List<string> missingOldItems = Helper.ListDifference<string>(olditemnames, newIdentifierHandled);
            List<string> missingNewItems = Helper.ListDifference<string>(newitemnames, oldIdentifierHandled);
            // sharedItems keeps old-side names, which is why the copy loop maps each one through
            // oldToNewMap.
            List<string> sharedItems = Helper.ListIntersection<string>(olditemnames, newIdentifierHandled);
            if (HasConversion)
            {
                // Items a conversion function handled are removed from all three lists, so they
                // are neither overwritten by the copy nor reported as missing.
                sharedItems = Helper.ListDifference<string>(sharedItems, convertedItemNames);
                missingNewItems = Helper.ListDifference<string>(missingNewItems, convertedItemNames);
                missingOldItems = Helper.ListDifference<string>(missingOldItems, convertedItemNames);
            }

            // copy over known information

            foreach (string sOldItemName in sharedItems)
            {
                AgamaItem olditem = oldenv.GetItem(sOldItemName);
                AgamaItem newitem = newenv.GetItem(oldToNewMap[sOldItemName]);
                string[] oldstrings = olditem.GetStringValues();
                string[] newstrings = newitem.GetStringValues();
                // Copies up to the shorter length: an old item with 4 elements and a new one with
                // 6 fills the first 4, leaves the last 2 at their defaults and lists the item as
                // longer.
                for (int i = 0; i < Math.Min(oldstrings.Length, newstrings.Length); i++)
                {
                    newstrings[i] = oldstrings[i];
                }
                if (oldstrings.Length < newstrings.Length)
                    addedArrayElements.Add(newitem.Name);
                if (oldstrings.Length > newstrings.Length)
                    lostArrayElements.Add(newitem.Name);
                try
                {
                    newitem.SetStringValues(newstrings);
                }
                catch (Exception)
                {
                    // On a failed set the new item keeps its default value. It is reported by
                    // its new name, which the messages below look up in the new environment.
                    conversionErrorItemNames.Add(newitem.Name);
                }
            }

            // Items handled by a custom conversion are not reported as resized.
            lostArrayElements = Helper.ListDifference<string>(lostArrayElements, convertedItemNames);
            addedArrayElements = Helper.ListDifference<string>(addedArrayElements, convertedItemNames);

            // check each item
            foreach (AgamaItem i in newenv.GetItems(newenv.GetItemNames(), NullProgressCallback))
            {
                try
                {
                    // Every item of the new environment is checked; an item that fails ForceParse
                    // is listed for the error message, possibly a second time after the copy loop.
                    i.ForceParse();
                }
                catch (Exception)
                {
                    conversionErrorItemNames.Add(i.Name);
                }
            }

            // Build messages
            if (conversionErrorItemNames.Count > 0)
            {
                messages.Add("The following items encountered errors during conversion and have been reset to defaults:");
                foreach (string s in conversionErrorItemNames)
                {
                    messages.Add(newenv.GetItem(s).GetDescriptionDisplayStringQuoted());
                }
                messages.Add("");
            }
            if (addedArrayElements.Count > 0)
            {
                messages.Add(string.Format("The following arrays are longer in new version {0} and their additional elements have been initialized to default values:", sNewName));
                foreach (string s in addedArrayElements)
                {
                    messages.Add(newenv.GetItem(s).GetDescriptionDisplayStringQuoted());
                }
                messages.Add("");
            }
            if (lostArrayElements.Count > 0)
            {
                messages.Add(string.Format("The following arrays are shorter in new version {0} and their extra elements have been discarded:", sNewName));
                foreach (string s in lostArrayElements)
                {
                    messages.Add(newenv.GetItem(s).GetDescriptionDisplayStringQuoted());
                }
                messages.Add("");
            }
            if (missingOldItems.Count > 0)
            {
                messages.Add(string.Format("The following items exist in old version {0} but not in new version {1}:", sOldName, sNewName));
                foreach (string s in missingOldItems)
                {
                    // Names missing from the new version exist only in the old environment, so
                    // they are looked up there; every other block uses newenv.
                    messages.Add(oldenv.GetItem(s).GetDescriptionDisplayStringQuoted());
                }
                messages.Add("");
            }
            if (missingNewItems.Count > 0)
            {
                messages.Add(string.Format("The following items are new in version {1} and have been initialized to default values:", sOldName, sNewName));
                foreach (string s in missingNewItems)
                {
                    messages.Add(newenv.GetItem(s).GetDescriptionDisplayStringQuoted());
                }
            }

            return newenv;
        }
        #endregion
        #region Environment Utility Functions
        /// <summary>
        /// Only items of left are visited and looked up by the same name in right; names whose
        /// Equals is false are returned in left's order.
        /// </summary>
        public static List<string> CompareEnvironments(AgamaItemEnvironment left, AgamaItemEnvironment right)
        {
            List<string> diffItems = new List<string>();
            if (left.ItemDef.Version != right.ItemDef.Version)
                throw new ApplicationException("Versions to compare must be the same");
            foreach (AgamaItem i in left.GetAllItems())
            {
                if (!i.Equals(right.GetItem(i.Name)))
                    diffItems.Add(i.Name);
            }
            return diffItems;
        }

        public static string GetSerialNumber(AgamaItemSource source)
        {
            // Element 0 of pSerialNumber is formatted as eight uppercase hex digits with leading
            // zeros, so 0x1A2B gives 00001A2B.
            uint intSN = ((AgamaItemUINT32)source.GetItem("pSerialNumber")).GetRawValue(0);

            return string.Format("{0:X8}", intSN);
        }

        public static void SetSerialNumber(AgamaItemSource source, string sn)
        {
            // Writes through the source's own PutItems, which stores a single item built from the
            // definition.
            source.PutItems(GetSerialNumberItems(source, sn), NullProgressCallback);
        }

        public static List<AgamaItem> GetSerialNumberItems(AgamaItemSource source, string sn)
        {
            List<AgamaItem> sn_items = new List<AgamaItem>();

            AgamaItemUINT32 item = (AgamaItemUINT32)source.ItemDef.GetNewItem("pSerialNumber");
            // The string is read as plain hex with no 0x prefix, so 00001A2B parses to 6699; more
            // than eight digits overflow a uint and throw.
            uint intNewSerial = uint.Parse(sn, System.Globalization.NumberStyles.HexNumber);
            item.SetRawValue(0, intNewSerial);
            sn_items.Add(item);
            return sn_items;
        }

        /// <summary>
        /// Packs two decimal digits into two nibbles: 47 becomes (4 &lt;&lt; 4) + 7, which is 0x47.
        /// Values of 100 or more return 0.
        /// </summary>
        private static int bcd(int i)
        {
            int ret;
            if (i < 10)
            {
                ret = i;
            }
            else if (i < 100)
            {
                ret = i / 10;
                ret <<= 4;
                ret += (i % 10);
            }
            else
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Produces eight hex digits: month, BCD day, BCD two-digit year, then minutes since
        /// midnight split into a hundreds digit and BCD remainder. 14:35 gives 875 minutes, so hundreds
        /// 8 and min 0x75.
        /// </summary>
        public static string SerialNumberForDate(System.DateTime date, int version)
        {
            int day = bcd(date.Day);
            // The year minus 2000 fits the two BCD digits only from 0 to 99; anything larger
            // becomes 0 through bcd.
            int year = bcd(date.Year - 2000);

            // Minutes since midnight run from 0 to 1439, so 23:59 gives hundreds 14, written as E,
            // and remainder 39, written as 0x39.
            int min = date.Hour * 60 + date.Minute;
            int minHundreds = min / 100;
            min = bcd(min % 100);

            // Month takes one hex digit, so December prints as C; the version argument does not
            // appear in the result.
            return string.Format("{0:X1}{1:X2}{2:X2}{3:X1}{4:X2}",date.Month, day, year, minHundreds, min);
        }

        #endregion
    }
}
