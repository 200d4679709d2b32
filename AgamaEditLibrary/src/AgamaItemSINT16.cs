namespace NorriZo {

using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A signed 16-bit value per element, one register each, shown with a decimal point: a fixed
/// number of digits, or the value of another item of the same environment.
/// </summary>
public class AgamaItemSINT16 : AgamaItemNumeric<short> {

  private sbyte    DecimalPoint;         // Literal number of decimal digits
  private string   DecimalPointItemName; // Item holding the number of decimal digits, or null
  /// <summary>
  /// Text set while the decimal point item may still be missing or about to change; ForceParse
  /// turns it into values. Null where an element holds no such text.
  /// </summary>
  private string[] PendingText;

  public AgamaItemSINT16(short def, int count, short min, short max, sbyte decimalPoint) : base(def, count, min, max) {
    DecimalPoint = decimalPoint;
  }

  public AgamaItemSINT16(short def, int count, short min, short max, string decimalPointItemName) : base(def, count, min, max) {
    DecimalPointItemName = decimalPointItemName;
  }

  public override int SizeInLockoutSnapshot { get { return 2; } }

  protected override long  ToLong(short v)  { return v; }
  protected override short FromLong(long v) { return (short)InRange(v, short.MinValue, short.MaxValue); }
  protected override short FromWords(ushort[] arr, int offset) { return unchecked((short)arr[offset]); }
  protected override void  ToWords(short v, ushort[] arr, int offset) { arr[offset] = unchecked((ushort)v); }

  public override IEnumerable<string> ParseDependencyList {
    get {
      var deps = new List<string>();
      if (DecimalPointItemName != null) deps.Add(DecimalPointItemName);
      return deps;
    }
  }

  /// <summary>
  /// False when the decimal point comes from an item that the environment does not hold (yet).
  /// </summary>
  private bool TryGetDecimalPoint(out int digits) {
    digits = DecimalPoint;
    if (DecimalPointItemName == null) return true;
    if (Environment == null) return false;
    try {
      digits = Environment.GetItem(DecimalPointItemName).GetInt16Val(0);
      return true;
    } catch (KeyNotFoundException) {
      return false;
    }
  }

  private static decimal Scale(int digits) {
    decimal scale = 1;
    for (int i = 0; i < digits; i++) scale *= 10;
    return scale;
  }

  protected override string FormatValue(short v) {
    int digits;
    if (!TryGetDecimalPoint(out digits)) digits = 0;
    return (v / Scale(digits)).ToString("F" + digits, CultureInfo.InvariantCulture);
  }

  protected override short ParseValue(string s) {
    int digits;
    if (!TryGetDecimalPoint(out digits)) {
      throw new KeyNotFoundException(string.Format("Decimal point item {0} of {1} not found", DecimalPointItemName, Name));
    }
    decimal scaled = decimal.Parse(s.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * Scale(digits);
    if (scaled != decimal.Truncate(scaled)) {
      throw new FormatException(string.Format("{0} has more than {1} decimal places", s.Trim(), digits));
    }
    if (scaled < short.MinValue || scaled > short.MaxValue) {
      throw new OverflowException(string.Format("{0} is outside the range of the item's type", s.Trim()));
    }
    return (short)scaled;
  }

  public override void SetStringValue(int idx, string val) {
    if (DecimalPointItemName == null) {
      base.SetStringValue(idx, val);
      return;
    }
    if (PendingText == null) PendingText = new string[ValueCount];
    PendingText[idx] = val;
  }

  public override void SetStringValues(string[] vals) {
    if (DecimalPointItemName == null || vals.Length != ValueCount) {
      base.SetStringValues(vals);
      return;
    }
    PendingText = (string[])vals.Clone();
  }

  public override string GetStringValue(int idx) {
    if (PendingText != null && PendingText[idx] != null) return PendingText[idx];
    return base.GetStringValue(idx);
  }

  /// <summary>
  /// Parses the pending text with the decimal point the environment holds now and checks it
  /// against the limits. On an error the values stay as they were and the text is dropped.
  /// </summary>
  public override void ForceParse() {
    if (PendingText == null) return;
    string[] text = PendingText;
    PendingText = null;
    var parsed = (short[])Values.Clone();
    for (int i = 0; i < text.Length; i++) {
      if (text[i] != null) {
        parsed[i] = ParseValue(text[i]);
        CheckLimits(parsed[i]);
      }
    }
    Values = parsed;
  }

  public override object Clone() {
    var copy = (AgamaItemSINT16)base.Clone();
    if (PendingText != null) copy.PendingText = (string[])PendingText.Clone();
    return copy;
  }

  protected override AgamaItem LimitItem(short limit) {
    var item = (AgamaItemSINT16)base.LimitItem(limit);
    item.PendingText = null;
    return item;
  }

  public override bool Equals(object obj) {
    if (!base.Equals(obj)) return false;
    string[] mine = PendingText ?? new string[ValueCount];
    string[] theirs = ((AgamaItemSINT16)obj).PendingText ?? new string[ValueCount];
    for (int i = 0; i < mine.Length; i++) {
      if (mine[i] != theirs[i]) return false;
    }
    return true;
  }

  public override int GetHashCode() {
    return base.GetHashCode();
  }
}
}
