/*
 * Loads every item definition version found beside the executable and answers lookups against one
 * of them. Each version is read from a required A file and an optional B file. The A file's
 * Enumeration, AgamaItem and Curves elements fill the enum maps, the inherited item set and the
 * curve list. The B file's Groups, KeyValues, ReleaseName and Conversion elements attach items to
 * numbered groups and fill the key, release and conversion data. The constructor must parse A
 * before B, because B's EditInfo entries look up items created from A, and it builds the group and
 * item catalogs only after both. Instances are created only inside the static AvailableDefs
 * initializer and are fetched by version with GetItemDef.
 */
using System;

namespace NorriZo
{
    using System.Xml.XPath;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO;

    public class AgamaItemDef : AgamaItemSet
    {
        /// <summary>
        /// Parsed A and B documents, walked by m_navA and m_navB during loading; the B document and
        /// navigator stay null when no B file exists.
        /// </summary>
        private XPathDocument m_xmlDocA;
        private XPathDocument m_xmlDocB;

        private XPathNavigator m_navA;
        private XPathNavigator m_navB;

        /// <summary>
        /// Supplies the whiteSpace character set that trims every text value read from both files,
        /// so it must exist before loading starts.
        /// </summary>
        private Common m_common;

        /// <summary>
        /// Group id to group, filled by ProcessGroup; ids are the decimal strings of
        /// m_groupIdCounter, not the group names from the file.
        /// </summary>
        private Dictionary<string, AgamaItemGroup> m_groupMap = new Dictionary<string, AgamaItemGroup>();
        /// <summary>
        /// Built once in the constructor after both files are parsed: parent group id to child ids,
        /// and group id to item names.
        /// </summary>
        private Dictionary<string, List<string>> m_groupCatalog;
        private Dictionary<string, List<string>> m_itemCatalog;
        /// <summary>
        /// Ids of groups declared directly under a Groups element, in document order.
        /// </summary>
        private List<string> groupRoots = new List<string>();
        private List<string> curves = new List<string>();
        /// <summary>
        /// Name attribute to text from KeyValues; a later duplicate name overwrites the earlier
        /// value.
        /// </summary>
        private Dictionary<string, string> KeyValueMap = new Dictionary<string, string>();
        private string m_sFileA = "";
        private string m_sFileB = "";

        /// <summary>
        /// Target version to the ordered conversion function names listed by a Conversion element
        /// of this definition's B file; ConvertVersion reads it from the old environment's
        /// definition.
        /// </summary>
        public Dictionary<int, List<string>> ConversionFuncs = new Dictionary<int, List<string>>();

        /// <summary>
        /// Creates one definition per version found on disk, in the order Directory.GetFiles
        /// returns the A files, which that method does not guarantee.
        /// </summary>
        private static List<AgamaItemDef> LoadAgamaDefs()
        {
            List<AgamaItemDef> defs = new List<AgamaItemDef>();
            List<string> availableVersions = GetAvailableAgamaVersions();
            foreach (string sVerNum in availableVersions)
            {
                int version = Int32.Parse(sVerNum);
                AgamaItemDef newDef = new AgamaItemDef(version);
                defs.Add(newDef);
            }
            return defs;
        }

        /// <summary>
        /// Runs when the class is first used; an exception from any definition file surfaces as a
        /// TypeInitializationException, and the type then stays unusable for the rest of the
        /// application domain.
        /// </summary>
        public static List<AgamaItemDef> AvailableDefs = LoadAgamaDefs();

        /// <summary>
        /// Linear search over the loaded definitions; an unknown version throws a plain Exception
        /// carrying a user-facing message.
        /// </summary>
        public static AgamaItemDef GetItemDef(int ver)
        {
            foreach (AgamaItemDef availdef in AvailableDefs)
            {
                if (availdef.Version == ver)
                    return availdef;
            }
            throw new Exception(String.Format("This Version of FlexFit Edit does not support FlexFit version {0}. You must upgrade FlexFit Edit to Read / Write to this controller.", ver));

        }
        
        /// <summary>
        /// Item definition xml files will look like "flexfitdefXXXA" where the number is the version number.
        /// </summary>
        private const string _sItemDefPrefix = "flexfitdef";
        private const string _sItemDefFolder = "ItemDefs";
        /// <summary>
        /// Scans the ItemDefs folder for file names that start with the prefix, case-sensitively,
        /// and end in A, and returns the text between them. A file named as the ten-character
        /// prefix followed by 12A has length 13, so Substring(10, 13 - 1 - 10) yields 12. B files
        /// are skipped here and found by name later; a missing folder makes Directory.GetFiles
        /// throw.
        /// </summary>
        private static List<string> GetAvailableAgamaVersions()
        {
            List<string> versions = new List<string>();

            string strExeFilePath = Path.GetDirectoryName(Application.ExecutablePath);

            foreach (string filename in Directory.GetFiles(string.Format("{0}\\{1}", strExeFilePath, _sItemDefFolder)))
            {
                string actualfilename = Path.GetFileName(filename);
                if (actualfilename.StartsWith(_sItemDefPrefix) && actualfilename.EndsWith("A"))
                {
                    string sVersion = actualfilename.Substring(_sItemDefPrefix.Length, actualfilename.Length - 1 - _sItemDefPrefix.Length);
                    versions.Add(sVersion);
                }
            }

            return versions;
        }

        /// <summary>
        /// DefVersion is the number the constructor was given; VersionString is the ReleaseName
        /// text from the B file and stays null when there is none.
        /// </summary>
        private int DefVersion;
        private string VersionString;


        private AgamaItemDef(int Version)
        {
            m_common = new Common();
            string strExeFilePath = Path.GetDirectoryName(Application.ExecutablePath);
            // Path without the A or B suffix, which LoadItemDefFile appends.
            string strWorkPath = strExeFilePath + string.Format("\\{0}\\{1}{2}", _sItemDefFolder, _sItemDefPrefix, Version);
            this.DefVersion = Version;
            // Parsing must finish before the catalogs are built, since both walk the group map and
            // the item memberships that parsing fills.
            LoadItemDefFile(strWorkPath);
            m_groupCatalog = MakeGroupCatalog();
            m_itemCatalog = MakeItemCatalog();
        }

        /// <summary>
        /// Hands out the result of Copy() on the stored definition item rather than the item
        /// itself. A name that GetItem cannot find raises KeyNotFoundException, which is rethrown
        /// as ItemNotFoundException with the original as its inner exception.
        /// </summary>
        public AgamaItem GetNewItem(string name)
        {
            try
            {
                return GetItem(name).Copy();
            }
            catch (KeyNotFoundException e)
            {
                throw new ItemNotFoundException(name, e);
            }
        }

        /// <summary>
        /// Builds an environment bound to this definition and puts into it a fresh copy of each
        /// persistent item; non-persistent items are left out.
        /// </summary>
        public AgamaItemEnvironment NewDefaultPersistentEnvironment()
        {
            AgamaItemEnvironment env = new AgamaItemEnvironment(this);
            foreach (string s in GetItemNames())
            {
                AgamaItem item = GetNewItem(s);
                if (item.Persistent)
                    env.PutItem(item);
            }
            return env;
        }


        /// <summary>
        /// The A file must exist, since XPathDocument throws for a missing file, while the B file
        /// is skipped when File.Exists reports false. Each navigator moves from the root to the
        /// document element before its Iterate method steps into that element's children.
        /// </summary>
        private void LoadItemDefFile(string ItemDefFileName)
        {
            m_sFileA = ItemDefFileName + "A";

            m_xmlDocA = new XPathDocument(m_sFileA);
            m_navA = m_xmlDocA.CreateNavigator();
            m_navA.MoveToFirstChild();

            IterateA();

            m_sFileB = ItemDefFileName + "B";

            if (System.IO.File.Exists(m_sFileB) != false)
            {
                m_xmlDocB = new XPathDocument(m_sFileB);
                m_navB = m_xmlDocB.CreateNavigator();
                m_navB.MoveToFirstChild();

                IterateB();
            }
        }

        #region ItemDef A Parsing
        /// <summary>
        /// Visits each child of the A document element; other element names and non-element nodes
        /// such as text or comments are ignored. Each handler receives a Clone, so it can move
        /// freely while m_navA keeps its place for MoveToNext.
        /// </summary>
        private void IterateA()
        {
            m_navA.MoveToFirstChild();
            do
            {
                if (m_navA.NodeType == System.Xml.XPath.XPathNodeType.Element)
                {
                    switch (m_navA.LocalName)
                    {
                        case "Enumeration": ProcessEnumeration(m_navA.Clone()); break;
                        case "AgamaItem": ProcessAgamaItem(m_navA.Clone()); break;
                        case "Curves": ProcessCurves(m_navA.Clone()); break;
                    }
                }
            }
            while (m_navA.MoveToNext() == true);
        }

        private void ProcessEnumeration(XPathNavigator EnumNav)
        {
            // The group is named by the Enumeration's id attribute, and each Enum child is
            // appended in document order.
            AgamaEnumGroup EnumGroup = new AgamaEnumGroup(EnumNav.GetAttribute("id", ""));

            XPathNodeIterator enumIter = EnumNav.Select("./Enum");
            while (enumIter.MoveNext())
            {
                string id = enumIter.Current.GetAttribute("id", "");

                string value;

                // An Enum with no text has no text() node, so SelectSingleNode returns null and
                // .Value throws; the catch stores an empty value instead.
                try
                {
                    value = enumIter.Current.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                }
                catch
                {
                    value = "";
                }
                EnumGroup.AppendEnum(id, value);
            }
            AddEnumGroup(EnumGroup);
        }

        /// <summary>
        /// Reads one AgamaItem element's children into locals, builds the typed item from
        /// ValueType, then sets the shared properties and stores it with PutItem. Children may
        /// appear in any order, and a repeated child overwrites the earlier value.
        /// </summary>
        private void ProcessAgamaItem(XPathNavigator ItemNav)
        {
            string sId = ItemNav.GetAttribute("id", "");
            // Items are persistent unless the attribute reads false in any letter case; a missing
            // attribute yields an empty string and keeps true.
            bool bPersistent = true;
            if (ItemNav.GetAttribute("persistent", "").ToLower() == "false")
                bPersistent = false;
            string status = ItemNav.GetAttribute("status", "");
            string sDescription = "";
            // Values used when a child is absent: address -1, one element, default 0, a literal
            // decimal point of 0, and the full type range until Limits are applied.
            int iMBAddress = -1;
            int iSwitchSetting = 0;
            int iSecurityLevel = 0;
            int iCount = 1;
            string sLowerLimit = "";
            string sUpperLimit = "";
            string sDefaultValue = "0";
            Common.eDecPtType eDecPtType = Common.eDecPtType.eLiteral;
            string sDecPtValue = "0";
            string sRule = null;
            string sEnumGroup = null;
            string sValType = "";
            bool bSafeStart = false;
            bool bSwitched = false;

            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == System.Xml.XPath.XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "Description":
                            sDescription = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityLevel":
                            iSecurityLevel = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "AgamaRule":
                            sRule = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "ValueType":
                            sValType = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "EnumType":
                            sEnumGroup = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Address":
                            iMBAddress = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            // Any attribute on Address marks the item as switched, and the switch
                            // attribute then supplies the setting.
                            if (ItemNav.HasAttributes == true)
                            {
                                iSwitchSetting = Int32.Parse(ItemNav.GetAttribute("switch", ""));
                                bSwitched = true;
                            }
                            break;
                        case "Count":
                            iCount = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "Limits":
                            sLowerLimit = ItemNav.GetAttribute("min", "");
                            sUpperLimit = ItemNav.GetAttribute("max", "");
                            break;
                        case "Default":
                            sDefaultValue = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "DecimalPoint":
                            sDecPtValue = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            // Only type="parameter" selects eItem, which passes the text to the
                            // SINT16 constructor as a string instead of parsing it as an SByte; no
                            // other value type uses the decimal point.
                            if (ItemNav.HasAttributes == true)
                            {
                                if (ItemNav.GetAttribute("type", "") == "parameter")
                                    eDecPtType = Common.eDecPtType.eItem;
                            }
                            break;
                        case "SecurityFlags":
                            if (ItemNav.HasAttributes == true)
                            {
                                if (ItemNav.GetAttribute("safestart", "") == "true")
                                    bSafeStart = true;
                            }
                            break;
                    }
                }
            } while (ItemNav.MoveToNext() == true);

            AgamaItem item = null;
            // Each default is parsed with its own type's Parse, so a default outside that range,
            // such as 300 for UINT8, throws OverflowException and aborts the whole load.
            switch (sValType)
            {
                // Bit items get the fixed range 0 to 1 and never read Limits.
                case "Bit": item = new AgamaItemBit(Byte.Parse(sDefaultValue), iCount, 0, 1); break;
                case "UINT8": item = new AgamaItemUINT8(Byte.Parse(sDefaultValue), iCount, Byte.MinValue, Byte.MaxValue); break;
                case "SINT8": item = new AgamaItemSINT8(SByte.Parse(sDefaultValue), iCount, SByte.MinValue, SByte.MaxValue); break;
                case "UINT16": item = new AgamaItemUINT16(UInt16.Parse(sDefaultValue), iCount, UInt16.MinValue, UInt16.MaxValue); break;
                case "SINT16":
                    if (eDecPtType == Common.eDecPtType.eLiteral)
                        item = new AgamaItemSINT16(Int16.Parse(sDefaultValue), iCount, Int16.MinValue, Int16.MaxValue, SByte.Parse(sDecPtValue));
                    else
                        item = new AgamaItemSINT16(Int16.Parse(sDefaultValue), iCount, Int16.MinValue, Int16.MaxValue, sDecPtValue);
                    break;
                case "UINT32": item = new AgamaItemUINT32(UInt32.Parse(sDefaultValue), iCount, UInt32.MinValue, UInt32.MaxValue); break;
                case "SINT32": item = new AgamaItemSINT32(Int32.Parse(sDefaultValue), iCount, Int32.MinValue, Int32.MaxValue); break;
            }

            item.Name = sId;
            item.MBAddress = iMBAddress;
            item.SecurityLevel = iSecurityLevel;
            item.Persistent = bPersistent;
            item.Switched = bSwitched;
            item.SwitchSetting = iSwitchSetting;
            item.StatusItemName = status;

            item.Description = sDescription;
            item.SafeStart = bSafeStart;
            item.Rule = NorriZo.Rule.Parse(sRule);
            // Limits replace the full-range bounds given to the constructor. Any exception is
            // swallowed: if ParseMin throws, ParseMax is never reached and the max keeps its
            // full-range value.
            try
            {
                if (sValType != "Bit")
                {
                    item.ParseMin(sLowerLimit);
                    item.ParseMax(sUpperLimit);
                }
            }
            catch
            {
            }
            item.EnumGroupName = sEnumGroup;

            PutItem(item);
        }

        /// <summary>
        /// Collects the text of each Curve child in document order, keeping duplicates and ignoring
        /// other children.
        /// </summary>
        private void ProcessCurves(XPathNavigator CurvesNav)
        {
            CurvesNav.MoveToFirstChild();
            do
            {
                if (CurvesNav.NodeType == System.Xml.XPath.XPathNodeType.Element)
                {
                    if (CurvesNav.LocalName == "Curve")
                    {
                        string curveName = CurvesNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                        curves.Add(curveName);
                    }
                }
            }
            while (CurvesNav.MoveToNext() == true);
        }

        #endregion
        #region ItemDef B Parsing
        /// <summary>
        /// Same walk as IterateA over the B document element, dispatching on the four B section
        /// names.
        /// </summary>
        private void IterateB()
        {
            m_navB.MoveToFirstChild();

            do
            {
                if (m_navB.NodeType == System.Xml.XPath.XPathNodeType.Element)
                {
                    switch (m_navB.LocalName)
                    {
                        case "Groups": ProcessGroups(m_navB.Clone()); break;
                        case "KeyValues": ProcessKeyValues(m_navB.Clone()); break;
                        case "ReleaseName": ProcessReleaseName(m_navB.Clone()); break;
                        case "Conversion": ProcessConversion(m_navB.Clone()); break;
                    }
                }
            } while (m_navB.MoveToNext() == true);
        }

        /// <summary>
        /// Shared across every Groups element of the file. Group ids follow depth-first document
        /// order, so a first root gets 0, its nested group 1 and the next root 2. Item positions
        /// number every EditInfo in the file, not per group.
        /// </summary>
        private int m_groupIdCounter = 0;
        private int m_itemPosCounter = 0;

        /// <summary>
        /// Each Group child starts a root with an empty parent; non-element nodes have an empty
        /// LocalName and match nothing.
        /// </summary>
        private void ProcessGroups(XPathNavigator GroupsNav)
        {
            GroupsNav.MoveToFirstChild();
            do
            {
                if (GroupsNav.LocalName == "Group")
                {
                    ProcessGroup(GroupsNav.Clone(), "");
                }
            }
            while (GroupsNav.MoveToNext() == true);
        }

        /// <summary>
        /// The group is added to m_groupMap before its children are read, because nested EditInfo
        /// entries look it up by id. The name attribute becomes Description, while Name holds the
        /// numeric id.
        /// </summary>
        private void ProcessGroup(XPathNavigator GroupNav, string sParent)
        {
            string strGroupId = (m_groupIdCounter++).ToString();
            string strGroupName = GroupNav.GetAttribute("name", "");
            AgamaItemGroup agamaGroup = new AgamaItemGroup(strGroupId);
            agamaGroup.Parent = sParent;
            agamaGroup.Description = strGroupName;
            m_groupMap.Add(strGroupId, agamaGroup);

            if (sParent == string.Empty)
            {
                groupRoots.Add(strGroupId);
            }

            GroupNav.MoveToFirstChild();
            do
            {
                switch (GroupNav.LocalName)
                {
                    case "Group":
                        {
                            ProcessGroup(GroupNav.Clone(), strGroupId);
                        }
                        break;
                    case "EditInfo":
                        {
                            ProcessEditInfo(GroupNav.Clone(), strGroupId);
                        }
                        break;
                }
            } while (GroupNav.MoveToNext() == true);
        }

        /// <summary>
        /// Only Value elements count; each name attribute becomes a key, and a repeated name keeps
        /// the last text.
        /// </summary>
        private void ProcessKeyValues(XPathNavigator InfoNav)
        {
            InfoNav.MoveToFirstChild();
            do
            {
                if (InfoNav.NodeType == XPathNodeType.Element)
                {
                    if (InfoNav.LocalName == "Value")
                    {
                        string strKey = InfoNav.GetAttribute("name", "");
                        string strValue = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);

                        KeyValueMap[strKey] = strValue;
                    }
                }
            }
            while (InfoNav.MoveToNext() == true);
        }

        /// <summary>
        /// The version attribute is required, since int.Parse throws on the empty string
        /// GetAttribute returns. A later Conversion element for the same version replaces the
        /// earlier list.
        /// </summary>
        private void ProcessConversion(XPathNavigator ConvNav)
        {
            int intVersion = int.Parse(ConvNav.GetAttribute("version", ""));
            List<string> FuncNames = new List<string>();
            ConvNav.MoveToFirstChild();
            do
            {
                if (ConvNav.NodeType == XPathNodeType.Element)
                {
                    if (ConvNav.LocalName == "ConversionFunc")
                    {
                        FuncNames.Add(ConvNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                    }
                }
            } while (ConvNav.MoveToNext());
            ConversionFuncs[intVersion] = FuncNames;
        }

        /// <summary>
        /// Adds the group to the named item and records its file-wide position in PositionInGroup,
        /// so an item in two groups has two entries at matching indexes. The counter advances even
        /// when the item is missing, which leaves a gap in the numbering. DocNumber values
        /// accumulate, the last IndexOffset wins, and any NoWrite element sets NoWrite.
        /// </summary>
        private void ProcessEditInfo(XPathNavigator InfoNav, string sGroup)
        {
            string sItem = InfoNav.GetAttribute("item", "");
            int iItemPos = m_itemPosCounter++;
            try
            {
                AgamaItem item = GetItem(sItem);
                item.Groups.Add(m_groupMap[sGroup]);
                item.PositionInGroup.Add(iItemPos);

                InfoNav.MoveToFirstChild();
                do
                {
                    if (InfoNav.NodeType == System.Xml.XPath.XPathNodeType.Element)
                    {
                        if (InfoNav.LocalName == "DocNumber")
                        {
                            string sDoc = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            item.DocNum.Add(sDoc);
                        }
                        else if (InfoNav.LocalName == "IndexOffset")
                        {
                            string sOffset = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            item.IndexOffset = Convert.ToInt32(sOffset);
                        }
                        else if (InfoNav.LocalName == "NoWrite")
                        {
                            item.NoWrite = true;
                        }
                    }
                } while (InfoNav.MoveToNext() == true);
            }
            catch (ItemNotFoundException e)
            {
                // The failed lookup is written to the console and the entry is skipped, so loading
                // continues with the next sibling.
                Console.WriteLine("{0}\n{1}", e.Message, e.InnerException.Message);
            }
        }

        private void ProcessReleaseName(XPathNavigator InfoNav)
        {
            // The trimmed text becomes ReleaseName; a repeated ReleaseName element overwrites the
            // earlier one.
            VersionString = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
        }
        #endregion

        #region Support Functions

        public int Version
        {
            get
            {
                return DefVersion;
            }
        }

        /// <summary>
        /// Identifiers share one map across all groups, so an identifier reused in a later group
        /// replaces the earlier entry for GetEnumByIdentifier, while GetEnum still goes through the
        /// named group.
        /// </summary>
        public void AddEnumGroup(AgamaEnumGroup group)
        {
            enumGroupMap[group.GroupName] = group;
            foreach (AgamaEnum e in group.Enums)
            {
                enumIdentifierMap[e.Identifier] = e;
            }
        }

        /// <summary>
        /// These lookups use the Dictionary indexer and throw KeyNotFoundException for an unknown
        /// id or group name.
        /// </summary>
        public AgamaEnum GetEnumByIdentifier(string id)
        {
            return enumIdentifierMap[id];
        }

        public AgamaEnumGroup GetEnumGroup(string name)
        {
            return enumGroupMap[name];
        }

        public AgamaEnum GetEnum(string GroupName, string Name)
        {
            return enumGroupMap[GroupName].GetEnum(Name);
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by a caller affect this definition.
        /// </summary>
        public List<string> GetGroupRoots()
        {
            return groupRoots;
        }

        public string GetGroupDescription(string sGroup)
        {
            return m_groupMap[sGroup].Description;
        }

        /// <summary>
        /// Inverts Parent links into a map from parent id to child ids. Roots have an empty parent
        /// and appear only as keys, and groups without children get no key. Child order follows
        /// Dictionary enumeration, which is not guaranteed to match insertion.
        /// </summary>
        private Dictionary<string, List<string>> MakeGroupCatalog()
        {
            Dictionary<string, List<string>> groupCatalog = new Dictionary<string, List<string>>();
            foreach (string group in m_groupMap.Keys)
            {
                string parent = m_groupMap[group].Parent;
                if (parent != "")
                {
                    if (!groupCatalog.ContainsKey(parent))
                    {
                        groupCatalog[parent] = new List<string>();
                    }
                    groupCatalog[parent].Add(group);
                }
            }
            return groupCatalog;
        }

        public Dictionary<string, List<string>> GroupCatalog
        {
            get { return m_groupCatalog; }
        }

        /// <summary>
        /// Maps each group id to the names of items placed in it by EditInfo; items without
        /// EditInfo appear nowhere, and an item listed twice in one group appears twice.
        /// </summary>
        private Dictionary<string, List<string>> MakeItemCatalog()
        {
            Dictionary<string, List<string>> itemCatalog = new Dictionary<string, List<string>>();
            foreach (string s in GetItemNames())
            {
                AgamaItem item = GetItem(s);
                foreach (AgamaItemGroup g in item.Groups)
                {
                    string id = g.Name;
                    if (id != "")
                    {
                        if (!itemCatalog.ContainsKey(id))
                            itemCatalog.Add(id, new List<string>());
                        itemCatalog[id].Add(item.Name);
                    }
                }
            }
            return itemCatalog;
        }

        public Dictionary<string, List<string>> ItemCatalog
        {
            get { return m_itemCatalog; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key, which includes every key when no B file
        /// was loaded.
        /// </summary>
        public string GetKeyValue(string key)
        {
            return KeyValueMap[key];
        }

        /// <summary>
        /// Resolves a KeyValues entry to an item; for example, AgamaOp looks up the item named
        /// under CurveLockName to get a security threshold.
        /// </summary>
        public AgamaItem GetItemByKey(string key)
        {
            return GetItem(GetKeyValue(key));
        }

        public List<string> CurveNames
        {
            get { return curves; }
        }

        /// <summary>
        /// Field initializers run before any constructor body, so these maps exist when
        /// LoadItemDefFile calls AddEnumGroup, even though they are declared last.
        /// </summary>
        private Dictionary<string, AgamaEnumGroup> enumGroupMap = new Dictionary<string, AgamaEnumGroup>();
        private Dictionary<string, AgamaEnum> enumIdentifierMap = new Dictionary<string, AgamaEnum>();


        public string ReleaseName
        {
            get { return VersionString; }
        }
        #endregion

    }
}
