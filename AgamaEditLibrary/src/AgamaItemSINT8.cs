/*
 * Stores signed 8-bit values, one Modbus register each, in the shared numeric storage.
 */
namespace NorriZo {

/// <summary>A signed 8-bit value per element, one register each, sign-extended on the wire.</summary>
public class AgamaItemSINT8 : AgamaItemNumeric<sbyte> {

  public AgamaItemSINT8(sbyte def, int count, sbyte min, sbyte max) : base(def, count, min, max) {}

  public override int SizeInLockoutSnapshot { get { return 1; } }

  protected override long ToLong(sbyte v)   { return v; }
  protected override sbyte FromLong(long v) { return (sbyte)InRange(v, sbyte.MinValue, sbyte.MaxValue); }
  /// <summary>
  /// Only the register's low byte counts, so 0x00FE and 0xFFFE both read as -2, and ToWords writes
  /// -2 as 0xFFFE.
  /// </summary>
  protected override sbyte FromWords(ushort[] arr, int offset) { return unchecked((sbyte)arr[offset]); }
  protected override void ToWords(sbyte v, ushort[] arr, int offset) { arr[offset] = unchecked((ushort)v); }
}
}
