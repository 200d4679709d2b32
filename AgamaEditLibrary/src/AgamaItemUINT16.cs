/*
 * Fits an unsigned 16-bit item to the shared numeric storage, one register per element, stored as
 * is. Text or Int16 input below 0 throws OverflowException, and GetInt16Val shows 65535 as -1.
 */
namespace NorriZo {

/// <summary>An unsigned 16-bit value per element, one register each.</summary>
public class AgamaItemUINT16 : AgamaItemNumeric<ushort> {

  public AgamaItemUINT16(ushort def, int count, ushort min, ushort max) : base(def, count, min, max) {}

  public override int SizeInLockoutSnapshot { get { return 2; } }

  protected override long ToLong(ushort v)   { return v; }
  protected override ushort FromLong(long v) { return (ushort)InRange(v, ushort.MinValue, ushort.MaxValue); }
  protected override ushort FromWords(ushort[] arr, int offset) { return arr[offset]; }
  protected override void ToWords(ushort v, ushort[] arr, int offset) { arr[offset] = v; }
}
}
