/*
 * Holds each coil element as a byte. Reading a register word yields 1 for any nonzero value and 0
 * otherwise, and each element takes one unit in a lockout snapshot.
 */
namespace NorriZo {

/// <summary>A coil: one value of 0 or 1 per element.</summary>
public class AgamaItemBit : AgamaItemNumeric<byte> {

  public AgamaItemBit(byte def, int count, byte min, byte max) : base(def, count, min, max) {}

  public override int SizeInLockoutSnapshot { get { return 1; } }

  protected override long ToLong(byte v)   { return v; }
  protected override byte FromLong(long v) { return (byte)InRange(v, byte.MinValue, byte.MaxValue); }
  protected override byte FromWords(ushort[] arr, int offset) { return (byte)(arr[offset] != 0 ? 1 : 0); }
  protected override void ToWords(byte v, ushort[] arr, int offset) { arr[offset] = v; }
}
}
