namespace NorriZo {
  using System.Collections.Generic;

  /// <summary>AgamaEnum represents each ennumerated choice for an item.  Enums have a name, display description, and ordinal.
  /// An enum must contain its parent group for identification purposes.</summary>
  public class AgamaEnum {
    public int Value;
    public string Name;
    public string Description;
    public AgamaEnumGroup Group;

    public AgamaEnum (AgamaEnumGroup group, string name, string desc, int val) {
      Value = val;
      Name = name;
      Description = desc;
      Group = group;
    }

    public string Identifier {
      // The identifier is "e" plus the group name plus the enum name. In group "Mode" the enum
      // "Off" gives "eModeOff".
      get { return string.Format("e{0}{1}", this.Group.GroupName, this.Name); }
    }

    /// <summary>How the enum should be shown in a UI</summary>
    public string DisplayName {
      get {
        // A null description falls back to the name. An empty string is returned as it is.
        if (Description == null) return Name;
        else return Description;
      }
    }
  }

  /// <summary>Class for an enumgroup, which contains a list of enums.</summary>
  public class AgamaEnumGroup {
    public string GroupName;
    public List<AgamaEnum> Enums = new List<AgamaEnum>();
    
    public AgamaEnumGroup (string name) {
      GroupName = name;
    }

    /// <summary>Add an enum to an enumgroup, after all others</summary>
    /// <param name="key">C constant name</param>
    /// <param name="val">String name</param>
    public void AppendEnum (string key, string val) {
      // Ordinals are assigned in order of appending, so GetEnum(int) depends on the enums being
      // appended in raw-value order.
      Enums.Add(new AgamaEnum(this, key, val, Enums.Count));
    }

    /// <summary>Find an enum in a group by its name</summary>
    public AgamaEnum GetEnum (string name) {
      // Linear search. With duplicate names the first one appended wins, and an unknown name
      // returns null.
      foreach (AgamaEnum e in Enums) {
        if (e.Name == name) {
          return e;
        }
      }
      return null;
    }

    /// <summary>Find an enum in a group by its ordinal</summary>
    public AgamaEnum GetEnum (int i) {
      // No range check, so an ordinal outside the list throws ArgumentOutOfRangeException.
      return Enums[i];
    }
  }
}
