namespace NorriZo {

using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Storage shared by the item types: the values and limits in the type's own raw type T, their
/// text and their Modbus words. The subclasses give the conversions and the register layout.
/// </summary>
public abstract class AgamaItemNumeric<T> : AgamaItem where T : struct, IComparable<T> {

  protected T[] Values;
  protected T   Min;
  protected T   Max;

  protected AgamaItemNumeric(T def, int count, T min, T max) {
    Values = new T[count];
    for (int i = 0; i < count; i++) {
      Values[i] = def;
    }
    Min = min;
    Max = max;
  }

  // Conversions of the raw type
  protected abstract long ToLong(T v);
  /// <summary>Throws OverflowException when v does not fit the type.</summary>
  protected abstract T    FromLong(long v);
  protected abstract T    FromWords(ushort[] arr, int offset);
  protected abstract void ToWords(T v, ushort[] arr, int offset);
  protected virtual  int  WordsPerValue { get { return 1; } }

  protected static long InRange(long v, long typeMin, long typeMax) {
    if (v < typeMin || v > typeMax) {
      throw new OverflowException(string.Format("{0} is outside the range {1} to {2} of the item's type", v, typeMin, typeMax));
    }
    return v;
  }

  /// <summary>The text of one value; the SINT16 type applies its decimal point here.</summary>
  protected virtual string FormatValue(T v) {
    return ToLong(v).ToString(CultureInfo.InvariantCulture);
  }

  /// <summary>Raw integer text, as in the definitions' Default and Limits.</summary>
  private T ParseRaw(string s) {
    return FromLong(long.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture));
  }

  protected virtual T ParseValue(string s) {
    return ParseRaw(s.Trim());
  }

  public T    GetRawValue(int i)      { return Values[i]; }
  public void SetRawValue(int i, T v) { Values[i] = v; }

  public override int ValueCount {
    get { return Values.Length; }
    set { Array.Resize(ref Values, value); }
  }

  public override int MBCount { get { return Values.Length * WordsPerValue; } }

  public override void ParseMin(string s) { Min = ParseRaw(s); }
  public override void ParseMax(string s) { Max = ParseRaw(s); }

  public override object Clone() {
    var copy = (AgamaItemNumeric<T>)MemberwiseClone();
    copy.Values = (T[])Values.Clone();
    return copy;
  }

  public override void SetWordArray(ushort[] arr) {
    for (int i = 0; i < Values.Length; i++) {
      Values[i] = FromWords(arr, i * WordsPerValue);
    }
  }

  public override ushort[] GetWordArray() {
    var arr = new ushort[MBCount];
    for (int i = 0; i < Values.Length; i++) {
      ToWords(Values[i], arr, i * WordsPerValue);
    }
    return arr;
  }

  public override void SetStringValue(int idx, string val) {
    Values[idx] = ParseValue(val);
  }

  /// <summary>
  /// All values are parsed and checked against the limits before any is stored, so on an error
  /// the item keeps its old values.
  /// </summary>
  public override void SetStringValues(string[] vals) {
    if (vals.Length != Values.Length) {
      throw new FormatException(string.Format("{0} needs {1} values, not {2}", Name, Values.Length, vals.Length));
    }
    var parsed = new T[vals.Length];
    for (int i = 0; i < vals.Length; i++) {
      parsed[i] = ParseValue(vals[i]);
      CheckLimits(parsed[i]);
    }
    Values = parsed;
  }

  public override string GetStringValue(int idx) {
    return FormatValue(Values[idx]);
  }

  public override string[] GetStringValues() {
    var vals = new string[ValueCount];
    for (int i = 0; i < vals.Length; i++) {
      vals[i] = GetStringValue(i);
    }
    return vals;
  }

  public override AgamaItem GetMin() { return LimitItem(Min); }
  public override AgamaItem GetMax() { return LimitItem(Max); }

  protected virtual AgamaItem LimitItem(T limit) {
    var item = (AgamaItemNumeric<T>)MemberwiseClone();
    item.Values = new T[] { limit };
    return item;
  }

  public override void CheckMinMax(int idx) {
    CheckLimits(Values[idx]);
  }

  protected void CheckLimits(T v) {
    if (v.CompareTo(Min) < 0 || v.CompareTo(Max) > 0) {
      throw new ArgumentException(string.Format("{0} is outside the limits {1} to {2}", FormatValue(v), FormatValue(Min), FormatValue(Max)));
    }
  }

  public override void SetInt16Vals(Int16[] vals) {
    for (int i = 0; i < vals.Length; i++) {
      SetInt16Val(i, vals[i]);
    }
  }
  public override void SetInt16Val(int idx, Int16 val) { Values[idx] = FromLong(val); }
  public override Int16 GetInt16Val(int i) { return unchecked((Int16)ToLong(Values[i])); }
  public override Int16[] GetInt16Vals() {
    var vals = new Int16[ValueCount];
    for (int i = 0; i < vals.Length; i++) {
      vals[i] = GetInt16Val(i);
    }
    return vals;
  }

  /// <summary>
  /// An enum item shows its enum's display name; a value outside the enum list, or an item with no
  /// environment to look the enum up in, shows its text.
  /// </summary>
  public override string GetValueDisplayString(int idx) {
    if (!string.IsNullOrEmpty(EnumGroupName) && Environment != null) {
      var enums = Environment.ItemDef.GetEnumGroup(EnumGroupName).Enums;
      long raw = ToLong(Values[idx]);
      if (raw >= 0 && raw < enums.Count) {
        return enums[(int)raw].DisplayName;
      }
    }
    return GetStringValue(idx);
  }

  public override bool Equals(object obj) {
    var other = obj as AgamaItemNumeric<T>;
    if (other == null || other.GetType() != GetType() || other.Name != Name || other.Values.Length != Values.Length) {
      return false;
    }
    for (int i = 0; i < Values.Length; i++) {
      if (!EqualityComparer<T>.Default.Equals(Values[i], other.Values[i])) {
        return false;
      }
    }
    return true;
  }

  public override int GetHashCode() {
    return Name == null ? 0 : Name.GetHashCode();
  }
}
}
