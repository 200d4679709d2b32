/*
 * Tests the file jobs with no controller: a default environment, saving and reopening parameter
 * files, converting between definition versions 1 and 2, comparing environments, serial numbers,
 * and log files. xUnit makes a new instance for each test, so each test gets its own temporary
 * folder: the constructor creates it and Dispose deletes it with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorriZo;
using Xunit;

namespace NorriZo.Tests {

  /// <summary>The file jobs: New, Open, Save, Convert Version, Compare, serial numbers and log files.</summary>
  public class FileJobTests : IDisposable {

    /// <summary>
    /// The GUID in "N" format is 32 hex digits with no hyphens, so each instance's folder name is
    /// distinct.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "agama-tests-" + Guid.NewGuid().ToString("N"));

    public FileJobTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { Directory.Delete(dir, true); }

    static AgamaItemDef Def(int v) { return AgamaItemDef.GetItemDef(v); }

    [Fact]
    public void NewHoldsEveryPersistentItemAtItsDefault() {
      // Exactly two definitions, versions 1 and 2, must be available.
      Assert.Equal(new[] { 1, 2 }, AgamaItemDef.AvailableDefs.Select(d => d.Version).OrderBy(v => v).ToArray());
      var env = Def(1).NewDefaultPersistentEnvironment();
      // Assert.Equal compares sequences in order, so the environment must list its names in
      // ordinal order.
      var persistent = Def(1).GetAllItems().Where(i => i.Persistent).Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal);
      Assert.Equal(persistent, env.GetItemNames());
      Assert.Equal("30", env.GetItem("pPurgeTime").GetStringValue(0));
      // An item taken from the environment points back to that same environment.
      Assert.Same(env, env.GetItem("pPurgeTime").Environment);
      // vFlameSignal exists as an item (LogFileRoundTrip creates it), so missing here means it is
      // not persistent.
      Assert.Throws<ItemNotFoundException>(() => env.GetItem("vFlameSignal"));
    }

    [Fact]
    public void SaveAndOpenRoundTripWithUnknownAndMissingItems() {
      var env = Def(1).NewDefaultPersistentEnvironment();
      // A comma, a backslash and a line break in Unit and Comment must all survive the round trip.
      env.Unit = "Boiler, \\ 2";
      env.Comment = "line one\nline two";
      env.GetItem("pTempDecimalPoint").SetStringValue(0, "2");
      // With the decimal point at 2, "25.75" is parsed at once, and it must read back as the same
      // text.
      env.GetItem("pStackTempLimit").SetStringValue(0, "25.75");
      env.GetItem("pStackTempLimit").ForceParse();
      env.GetItem("pAuxInputDelay").SetStringValues(new[] { "1", "2", "3" });
      env.GetItem("pTrimOffset").SetStringValue(0, "-4.5");
      var path = Path.Combine(dir, "a.fxf");
      AgamaCsv.WriteParameterCsv(path, env);

      List<string> unknown, missing;
      var back = AgamaCsv.ReadParameterCsv(path, out unknown, out missing);
      Assert.Empty(unknown);
      Assert.Empty(missing);
      Assert.Empty(AgamaOp.CompareEnvironments(env, back));
      Assert.Equal("25.75", back.GetItem("pStackTempLimit").GetStringValue(0));
      Assert.Equal(env.Unit, back.Unit);
      Assert.Equal(env.Comment, back.Comment);

      // Dropping the pPurgeTime line and adding a line for an unknown name makes the reader report
      // each in its own list; the missing item keeps its default, 30.
      var lines = File.ReadAllLines(path).Where(l => !l.StartsWith("pPurgeTime,")).ToList();
      lines.Add("pNotInThisVersion, 1");
      File.WriteAllLines(path, lines);
      back = AgamaCsv.ReadParameterCsv(path, out unknown, out missing);
      Assert.Equal(new[] { "pNotInThisVersion" }, unknown);
      Assert.Equal(new[] { "pPurgeTime" }, missing);
      Assert.Equal("30", back.GetItem("pPurgeTime").GetStringValue(0));

      File.WriteAllText(path, "no version tag\n");
      // A file without the version tag is rejected with IOException.
      Assert.Throws<IOException>(() => AgamaCsv.ReadParameterCsv(path, out unknown, out missing));
      // A file that cannot be written is reported, so Save keeps the edits marked unsaved.
      Assert.Throws<IOException>(() => AgamaCsv.WriteParameterCsv(Path.Combine(dir, "missing", "a.fxf"), env));
    }

    [Fact]
    public void ConvertVersionCopiesValuesAndReportsTheDifferences() {
      var old = Def(1).NewDefaultPersistentEnvironment();
      old.GetItem("pPurgeTime").SetStringValue(0, "45");
      old.GetItem("pAuxInputDelay").SetStringValues(new[] { "7", "8", "9" });
      old.GetItem("pModbusAddress").SetStringValue(0, "200");
      List<string> messages;
      // Converts to version 2 and returns the messages for the user.
      var converted = AgamaOp.ConvertVersion(old, 2, out messages);
      Assert.Equal(2, converted.ItemDef.Version);
      Assert.Equal("45", converted.GetItem("pPurgeTime").GetStringValue(0));
      // Version 2 holds four delays; the three old values are copied, and the fourth is 5, set by
      // the conversion itself, not by the old environment.
      Assert.Equal(new[] { "7", "8", "9", "5" }, converted.GetItem("pAuxInputDelay").GetStringValues());
      Assert.Equal("200", converted.GetItem("pModbusAddress").GetStringValue(0));
      // The messages must name the lengthened item and the two items whose descriptions are taken
      // from the old and the new environment, but report no conversion errors.
      string text = string.Join("\n", messages);
      Assert.Contains("longer in new version R2.0", text);
      Assert.Contains(old.GetItem("pAuxInputDelay").GetDescriptionDisplayStringQuoted(), text);
      Assert.Contains(old.GetItem("pPostPurgeTime").GetDescriptionDisplayStringQuoted(), text);
      Assert.Contains(converted.GetItem("pFanDelay").GetDescriptionDisplayStringQuoted(), text);
      Assert.DoesNotContain("errors during conversion", text);

      // The narrowed type: a value the new type cannot hold keeps the new default.
      ((AgamaItemUINT16)old.GetItem("pModbusAddress")).SetRawValue(0, 300);
      converted = AgamaOp.ConvertVersion(old, 2, out messages);
      // The error heading comes first, followed by the failing item's quoted description.
      Assert.Contains("errors during conversion", messages[0]);
      Assert.Equal(converted.GetItem("pModbusAddress").GetDescriptionDisplayStringQuoted(), messages[1]);
      Assert.Equal("1", converted.GetItem("pModbusAddress").GetStringValue(0));
    }

    [Fact]
    public void CompareListsTheItemsThatDiffer() {
      var a = Def(1).NewDefaultPersistentEnvironment();
      var b = Def(1).NewDefaultPersistentEnvironment();
      // Two fresh default environments have no differences.
      Assert.Empty(AgamaOp.CompareEnvironments(a, b));
      // Changing only element 3 is enough for the item to count as different.
      b.GetItem("pServoMaxPosition").SetStringValue(3, "900");
      b.GetItem("pTrimOffset").SetStringValue(0, "1.5");
      // The names are sorted before comparing, because the order of the result is not checked.
      Assert.Equal(new[] { "pServoMaxPosition", "pTrimOffset" }, AgamaOp.CompareEnvironments(a, b).OrderBy(n => n));
      // Environments of different versions cannot be compared.
      Assert.Throws<ApplicationException>(() => AgamaOp.CompareEnvironments(a, Def(2).NewDefaultPersistentEnvironment()));
    }

    [Fact]
    public void SerialNumbersAreHexTextOfTheDate() {
      Assert.Equal("71423875", AgamaOp.SerialNumberForDate(new DateTime(2023, 7, 14, 14, 35, 0), 1));
      Assert.Equal("C0108000", AgamaOp.SerialNumberForDate(new DateTime(2008, 12, 1, 0, 0, 0), 1));
      var env = Def(1).NewDefaultPersistentEnvironment();
      // The serial number maps to exactly one UINT32 item, whose raw value has the same hex
      // digits.
      var items = AgamaOp.GetSerialNumberItems(env, "71423875");
      Assert.Equal(0x71423875u, ((AgamaItemUINT32)items.Single()).GetRawValue(0));
      // SetSerialNumber works on an environment as well as on a connection.
      AgamaOp.SetSerialNumber(env, "00C0FFEE");
      Assert.Equal("00C0FFEE", AgamaOp.GetSerialNumber(env));
      // Text that is not hex is refused with FormatException.
      Assert.Throws<FormatException>(() => AgamaOp.GetSerialNumberItems(env, "serial"));
    }

    [Fact]
    public void LogFileRoundTrip() {
      var def = Def(1);
      var snapshot = new LockoutSnapshot();
      snapshot.Timestamp = new DateTime(2024, 3, 5, 6, 7, 0);
      snapshot.Message = "LOCKOUT: Flame failure, retry";
      // The snapshot environment is built item by item and holds only these four;
      // pTempDecimalPoint keeps its new-item value.
      snapshot.Environment = new AgamaItemEnvironment(def);
      foreach (var name in new[] { "vFlameSignal", "vSupplyVoltage", "vStackTemp", "pTempDecimalPoint" }) {
        snapshot.Environment.PutItem(def.GetNewItem(name));
      }
      // Raw words go in as 512, 238 and 1850 and must show as "512", "23.8" and "185.0" after
      // reading back.
      snapshot.Environment.GetItem("vFlameSignal").SetWordArray(new ushort[] { 512 });
      snapshot.Environment.GetItem("vSupplyVoltage").SetWordArray(new ushort[] { 238 });
      snapshot.Environment.GetItem("vStackTemp").SetWordArray(new ushort[] { 1850 });
      // The display order lists three of the four items and leaves out pTempDecimalPoint.
      snapshot.DisplayOrder = new[] { "vFlameSignal", "vSupplyVoltage", "vStackTemp" };
      var evt = new EventRecord { ItemDef = def, Timestamp = snapshot.Timestamp, Message = "Flame failure",
                                  Type = def.GetEnum("EventHistoryType", "Lockout") };
      var path = Path.Combine(dir, "log.flg");
      AgamaCsv.WriteLogCsv(path, new[] { snapshot }, new[] { evt });

      var back = AgamaCsv.ReadLogCsv(path);
      var lo = back.Item1.Single();
      Assert.Equal(snapshot.Timestamp, lo.Timestamp);
      Assert.Equal(snapshot.Message, lo.Message);
      Assert.Equal(snapshot.DisplayOrder, lo.DisplayOrder);
      Assert.Equal("23.8", lo.Environment.GetItem("vSupplyVoltage").GetValueDisplayString());
      Assert.Equal("185.0", lo.Environment.GetItem("vStackTemp").GetValueDisplayString());
      Assert.Equal("512", lo.Environment.GetItem("vFlameSignal").GetValueDisplayString());
      var ev = back.Item2.Single();
      // The event type read back must be the very object from the definition, not an equal copy.
      Assert.Same(evt.Type, ev.Type);
      Assert.Equal(evt.Timestamp, ev.Timestamp);
      Assert.Equal(evt.Message, ev.Message);

      // Writing empty lists must still give a file that reads back with no snapshots.
      AgamaCsv.WriteLogCsv(path, new LockoutSnapshot[0], new EventRecord[0]);
      Assert.Empty(AgamaCsv.ReadLogCsv(path).Item1);
    }
  }
}
