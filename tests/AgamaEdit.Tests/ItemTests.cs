/*
 * Checks single items with no controller or file: how each numeric type packs its values into
 * 16-bit words, how text is parsed and shown with a decimal point, enum display, limit checks,
 * equality and copies, and a decimal point taken from another item. The assembly attribute turns
 * off parallel runs for every test class in the assembly, not just this one.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using NorriZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorriZo.Tests {

  /// <summary>Item text, words, limits and equality per kind of type, and the lazy decimal point.</summary>
  public class ItemTests {

    static AgamaItemDef Def1 { get { return AgamaItemDef.GetItemDef(1); } }

    [Fact]
    public void WordsFollowEachTypesRegisterLayout() {
      // The first constructor argument is the starting value and the second the element count.
      // Each 32-bit value takes two words, high word first, so 0x12345678 gives 0x1234 then
      // 0x5678, and two elements take 4 words.
      var u32 = new AgamaItemUINT32(0, 2, uint.MinValue, uint.MaxValue);
      u32.SetRawValue(0, 0x12345678);
      u32.SetRawValue(1, 0xFFFF0001);
      Assert.Equal(4, u32.MBCount);
      Assert.Equal(new ushort[] { 0x1234, 0x5678, 0xFFFF, 0x0001 }, u32.GetWordArray());
      var back = new AgamaItemUINT32(0, 2, uint.MinValue, uint.MaxValue);
      back.SetWordArray(u32.GetWordArray());
      Assert.Equal(0xFFFF0001u, back.GetRawValue(1));

      var s32 = new AgamaItemSINT32(-2, 1, int.MinValue, int.MaxValue);
      // The starting value -2 gives the two's-complement words 0xFFFF and 0xFFFE.
      Assert.Equal(new ushort[] { 0xFFFF, 0xFFFE }, s32.GetWordArray());
      s32.SetWordArray(new ushort[] { 0x8000, 0x0000 });
      Assert.Equal(int.MinValue, s32.GetRawValue(0));

      var s8 = new AgamaItemSINT8(-1, 1, sbyte.MinValue, sbyte.MaxValue);
      // An SINT8 of -1 fills its whole word with 0xFFFF; reading 0x00FE takes the low byte, which
      // is -2.
      Assert.Equal(new ushort[] { 0xFFFF }, s8.GetWordArray());
      s8.SetWordArray(new ushort[] { 0x00FE });
      Assert.Equal((sbyte)-2, s8.GetRawValue(0));

      var s16 = new AgamaItemSINT16(-300, 1, short.MinValue, short.MaxValue, (sbyte)0);
      // -300 is 65536 - 300 = 65236, which is 0xFED4.
      Assert.Equal(new ushort[] { 0xFED4 }, s16.GetWordArray());
      Assert.Equal(2, s16.SizeInLockoutSnapshot);
      // The UINT32 reports 4 even though it holds two elements.
      Assert.Equal(4, u32.SizeInLockoutSnapshot);

      var bit = new AgamaItemBit(0, 3, 0, 1);
      // Each bit takes a word of its own, and any nonzero word, such as 5, reads as 1.
      bit.SetWordArray(new ushort[] { 0, 5, 1 });
      Assert.Equal("0,1,1", string.Join(",", bit.GetStringValues()));
      Assert.Equal(3, bit.MBCount);
    }

    [Fact]
    public void TextAppliesTheDecimalPointInTheInvariantCulture() {
      var saved = Thread.CurrentThread.CurrentCulture;
      // de-DE writes decimals with a comma, so accepting and showing "-2.5" with a dot shows the
      // item uses the invariant culture.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try {
        var trim = Def1.GetNewItem("pTrimOffset"); // SINT16, one literal decimal place
        trim.SetStringValue(0, "-2.5");
        // With one decimal place, -2.5 is stored as -25; "1.25" has too many places and is
        // refused.
        Assert.Equal((short)-25, ((AgamaItemSINT16)trim).GetRawValue(0));
        Assert.Equal("-2.5", trim.GetStringValue(0));
        Assert.Equal("-2.5", trim.GetValueDisplayString());
        Assert.Throws<FormatException>(() => trim.SetStringValue(0, "1.25"));

        var u8 = Def1.GetNewItem("pIgnitionTrials");
        Assert.Throws<FormatException>(() => u8.SetStringValue(0, "2.5"));
        // An integer item refuses a fraction; 300 is too big for a byte and throws an
        // ArithmeticException or a subclass of it.
        Assert.ThrowsAny<ArithmeticException>(() => u8.SetStringValue(0, "300"));
      } finally {
        Thread.CurrentThread.CurrentCulture = saved;
      }
    }

    [Fact]
    public void EnumItemsShowTheEnumNameAndStoreTheNumber() {
      var env = Def1.NewDefaultPersistentEnvironment();
      var fuel = env.GetItem("pFuel2Type");
      // The item stores and shows the number as text, while the display string is the name of
      // entry 2 of FuelType.
      fuel.SetStringValue(0, "2");
      Assert.Equal("2", fuel.GetStringValue(0));
      Assert.Equal(Def1.GetEnumGroup("FuelType").GetEnum(2).DisplayName, fuel.GetValueDisplayString());
      Assert.Equal((short)2, fuel.GetInt16Val());
    }

    [Fact]
    public void LimitsAreCheckedAndASetOfValuesIsAllOrNothing() {
      var env = Def1.NewDefaultPersistentEnvironment();
      var delays = env.GetItem("pAuxInputDelay");
      Assert.Equal("0", delays.GetMin().GetValueDisplayString());
      Assert.Equal("600", delays.GetMax().GetValueDisplayString());
      // The limits are single-value items even though the item they belong to is an array.
      Assert.False(delays.GetMin().IsArray);

      var before = delays.GetStringValues();
      // One bad value rejects the whole set and leaves the earlier values; a set of the wrong
      // length is refused too.
      var e = Assert.ThrowsAny<Exception>(() => delays.SetStringValues(new[] { "7", "601", "8" }));
      Assert.Contains("601", e.Message);
      Assert.Equal(before, delays.GetStringValues());
      Assert.ThrowsAny<Exception>(() => delays.SetStringValues(new[] { "7" }));

      // A single out-of-range value is accepted when set; the range is checked only when
      // CheckMinMax asks for that index.
      delays.SetStringValue(1, "700");
      var range = Assert.ThrowsAny<Exception>(() => delays.CheckMinMax(1));
      Assert.Contains("0 to 600", range.Message);
      delays.CheckMinMax(0);

      var trim = env.GetItem("pTrimOffset");
      Assert.Equal("-10.0", trim.GetMin().GetValueDisplayString());
    }

    [Fact]
    public void EqualityIsByValueAndCopiesAreIndependent() {
      var a = Def1.GetNewItem("pServoMinPosition");
      var b = a.Copy();
      Assert.True(a.Equals(b));
      b.SetStringValue(2, "55");
      // Changing the copy makes it unequal, and the original keeps "0", so the copy holds its own
      // values.
      Assert.False(a.Equals(b));
      Assert.Equal("0", a.GetStringValue(2));
      // Different items are not equal even when both are fresh.
      Assert.False(a.Equals(Def1.GetNewItem("pServoMaxPosition")));
    }

    [Fact]
    public void DecimalPointFromAnotherItemIsParsedLazily() {
      var env = new AgamaItemEnvironment(Def1);
      var limit = Def1.GetNewItem("pStackTempLimit");
      Assert.Equal(new[] { "pTempDecimalPoint" }, limit.ParseDependencyList.ToArray());
      env.PutItem(limit);
      // With no pTempDecimalPoint in the environment, "12.34" is kept as text and shown back
      // unchanged, but a forced parse of a copy fails.
      limit.SetStringValues(new[] { "12.34" });
      Assert.Equal("12.34", limit.GetStringValue(0));
      Assert.ThrowsAny<Exception>(() => limit.Copy().ForceParse());

      var digits = Def1.GetNewItem("pTempDecimalPoint");
      env.PutItem(digits);
      digits.SetStringValue(0, "2");
      limit.ForceParse();
      // With the decimal point at 2, "12.34" parses to 1234.
      Assert.Equal((short)1234, ((AgamaItemSINT16)limit).GetRawValue(0));
      digits.SetStringValue(0, "1");
      // The raw 1234 is kept when the decimal point changes, so the text now shows 123.4.
      Assert.Equal("123.4", limit.GetStringValue(0));
    }
  }
}
