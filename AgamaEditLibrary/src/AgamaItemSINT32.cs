/*
 * Fits a signed 32-bit item to the shared numeric storage. Each element spans two registers, so a
 * count of 3 gives an MBCount of 6. Text, limits and Int16 input pass through long, and FromLong
 * refuses anything outside int.
 */
namespace NorriZo {

/// <summary>A signed 32-bit value per element, two registers each, high word first.</summary>
public class AgamaItemSINT32 : AgamaItemNumeric<int> {

  public AgamaItemSINT32(int def, int count, int min, int max) : base(def, count, min, max) {}

  public override int SizeInLockoutSnapshot { get { return 4; } }
  protected override int WordsPerValue { get { return 2; } }

  protected override long ToLong(int v)   { return v; }
  protected override int FromLong(long v) { return (int)InRange(v, int.MinValue, int.MaxValue); }
  /// <summary>
  /// The high word is shifted up as unsigned and the whole is then read as signed, so the words
  /// 0xFFFF, 0xFFFE give -2.
  /// </summary>
  protected override int FromWords(ushort[] arr, int offset) { return unchecked((int)(((uint)arr[offset] << 16) | arr[offset + 1])); }
  protected override void ToWords(int v, ushort[] arr, int offset) {
    // The shift keeps the sign, but the cast keeps only the low 16 bits, so -2 is stored as
    // 0xFFFF, 0xFFFE.
    arr[offset] = unchecked((ushort)(v >> 16));
    arr[offset + 1] = unchecked((ushort)(v & 0xFFFF));
  }
}
}
