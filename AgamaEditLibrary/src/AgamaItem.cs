namespace NorriZo {

using System;
using System.Collections.Generic;

public abstract class AgamaItem : ICloneable {

  public AgamaItemSource Environment;

  // Actual parameters in file:
  public string Name;                 // Identifier
  public string Description;          // Verbose
  public int    MBAddress;            // Address in modbus space
  public int    SecurityLevel;        // Minimum security level to write to
  public bool   Persistent;           // Whether to write this item to agama
  public bool   SafeStart;            // Whether this is a switch in SafeStart
  public bool   Switched;             // Whether this is a switched parameter
  public int    SwitchSetting;        // What switch this parameter belongs to
  public string StatusItemName;       // for switches
  public Rule   Rule;                 // The rule used to define when two items are changed together in the Curve/Schedule configuration
  public string EnumGroupName;        // Nametag for enumgroup.  This is not globally unique.  Used with the VB application to map enum nametags to enum values
  public int    IndexOffset;          // Used for some cmd 13 reads to offset their index arrays
  public bool   NoWrite;              // If true, prevents this item from being written in normal operations.

  // Metadata for agama viewer:
  public List<AgamaItemGroup> Groups       = new List<AgamaItemGroup>(); // Defined in groups.fxf.  Used by the viewer to structure its user interface.
  public List<int>            PositionInGroup = new List<int>();         // Defined in groups.fxf.  Used to define the order of items in groups.
  public List<string>         DocNum        = new List<string>();        // Defined in docnum.fxf.

  // Class fields:
  public abstract int ValueCount { get; set; }            // How many values the item has
  /// <summary>
  /// Single-valued means exactly one value. A count of 0 also counts as not an array.
  /// </summary>
  public bool IsArray { get { return ValueCount > 1; } }  // Whether the item has more than one value
  public abstract int SizeInLockoutSnapshot { get; }      // How many bytes the item occupies in a log file snapshot

  // Abstract class methods
  public abstract void            ParseMin(string s);
  public abstract void            ParseMax(string s);
  public abstract object          Clone();
  public abstract void            SetWordArray(ushort[] arr);
  public abstract ushort[]        GetWordArray();
  public abstract void            SetStringValue(int idx, string val);
  public abstract void            SetStringValues(string[] vals);
  public abstract string[]        GetStringValues();
  public abstract string          GetStringValue(int idx);
  public abstract AgamaItem       GetMin();
  public abstract AgamaItem       GetMax();
  public abstract void            CheckMinMax(int idx);
  public abstract void			SetInt16Vals(Int16[] vals);
  public abstract void			SetInt16Val(int idx, Int16 val);
  public abstract Int16			GetInt16Val(int i);
  public Int16 GetInt16Val() { return GetInt16Val(0); }
  public abstract Int16[] 		GetInt16Vals();
  public abstract string          GetValueDisplayString(int idx);
  public         virtual string   GetValueDisplayString() {
    if (IsArray) {
      return "...";
    } else {
      return GetValueDisplayString(0);
    }
  }
  public           virtual string[]        GetValueDisplayStrings() {
    string[] vals = new string[ValueCount];
    for (int i = 0; i < ValueCount; i++) {
      vals[i] = GetValueDisplayString(i);
    }
    return vals;
  }
  public          virtual string          GetDescriptionDisplayStringQuoted() { 
    // An empty description falls back to the name. A null description is formatted as "\"\"".
    if (Description == "") return Name;
    else return string.Format("\"{0}\"", Description); 
  }
  public         virtual string          GetDescriptionDisplayString() { 
    if (Description == "") return Name;
    else                   return Description; 
  }


  /// <summary>
  /// Takes its depth from each subclass's Clone. The undo path relies on the copy not being changed
  /// by later puts.
  /// </summary>
  public AgamaItem Copy() { return (AgamaItem) Clone(); }

  /// <summary>
  /// The default does nothing. Subclasses that parse lazily override it, and the loaders call it
  /// after all items exist.
  /// </summary>
  public virtual void ForceParse() {}
  public         abstract int    MBCount { get; }

  public virtual IEnumerable<string> ParseDependencyList {
    get { return new List<string>(); }
  }

  public virtual string GetDocNumString() {
    var dns = new string[this.DocNum.Count];
    for (var i = 0; i < dns.Length; i++) {
      dns[i] = DocNum[i].ToString();
    }
    return String.Join(", ", dns);
  }

  protected AgamaItem () {}
}
}
