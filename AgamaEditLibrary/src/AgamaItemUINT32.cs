/*
 * Fits an unsigned 32-bit item to the shared numeric storage, two registers per element, high word
 * first. Values pass through long, so uint.MaxValue fits, but any Int16 input below 0 throws.
 */
namespace NorriZo {

/// <summary>An unsigned 32-bit value per element, two registers each, high word first.</summary>
public class AgamaItemUINT32 : AgamaItemNumeric<uint> {

  public AgamaItemUINT32(uint def, int count, uint min, uint max) : base(def, count, min, max) {}

  public override int SizeInLockoutSnapshot { get { return 4; } }
  protected override int WordsPerValue { get { return 2; } }

  protected override long ToLong(uint v)   { return v; }
  protected override uint FromLong(long v) { return (uint)InRange(v, uint.MinValue, uint.MaxValue); }
  /// <summary>
  /// The words 0x0001, 0x0002 give 65538.
  /// </summary>
  protected override uint FromWords(ushort[] arr, int offset) { return ((uint)arr[offset] << 16) | arr[offset + 1]; }
  protected override void ToWords(uint v, ushort[] arr, int offset) {
    arr[offset] = (ushort)(v >> 16);
    arr[offset + 1] = (ushort)(v & 0xFFFF);
  }
}
}
