/*
 * Fits an unsigned 8-bit item to the shared numeric storage, one register per element. Text above
 * 255 throws OverflowException.
 */
namespace NorriZo {

/// <summary>An unsigned 8-bit value per element, one register each.</summary>
public class AgamaItemUINT8 : AgamaItemNumeric<byte> {

  public AgamaItemUINT8(byte def, int count, byte min, byte max) : base(def, count, min, max) {}

  public override int SizeInLockoutSnapshot { get { return 1; } }

  protected override long ToLong(byte v)   { return v; }
  protected override byte FromLong(long v) { return (byte)InRange(v, byte.MinValue, byte.MaxValue); }
  /// <summary>
  /// Only the low byte of the register is kept, so 0x0105 reads as 5; writing stores the value with
  /// a zero high byte.
  /// </summary>
  protected override byte FromWords(ushort[] arr, int offset) { return unchecked((byte)arr[offset]); }
  protected override void ToWords(byte v, ushort[] arr, int offset) { arr[offset] = v; }
}
}
