/*
 * Runs the controller jobs against an in-process Controller: each test builds one, connects, and
 * checks what the connection reads, writes or downloads. Template loads a parameter file from the
 * test output folder and requires it to read with no unknown or missing items. ReadAll checks that
 * switches "0" and "1" are offered, then reads the persistent environment, logging how much is
 * left at each progress report. Each test disposes its own controller, so no state carries between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorriZo;
using Xunit;

namespace NorriZo.Tests {

  /// <summary>The controller jobs through AgamaSerial, ModbusAscii and AgamaConnection on the stand-in.</summary>
  public class ControllerJobTests {

    internal static AgamaItemEnvironment Template(int version) {
      List<string> unknown, missing;
      // The path is under the test assembly's base directory, so the templates must be copied
      // there; for version 1 it is templates/1/Gas Boiler.fxf.
      var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates", version.ToString(), "Gas Boiler.fxf");
      var env = AgamaCsv.ReadParameterCsv(path, out unknown, out missing);
      Assert.Empty(unknown);
      Assert.Empty(missing);
      return env;
    }

    static AgamaItemEnvironment ReadAll(AgamaConnection conn, List<int> progress) {
      var switches = conn.GetAvailableSwitches();
      Assert.Equal(new[] { "0", "1" }, switches);
      // Each report adds total - soFar, the amount still to do, so a last entry of 1 means the
      // final report came one step short of total.
      return AgamaOp.ReadPersistentEnvironmentFromAgama(conn, (soFar, total) => progress.Add(total - soFar), switches);
    }

    [Fact]
    public void ReadsThePersistentConfiguration() {
      using (var ctl = new Controller(2, 6)) {
        var conn = ctl.Connect();
        // The first constructor argument, 2, comes back as the connection's item definition
        // version.
        Assert.Equal(2, conn.ItemDef.Version);
        Assert.Equal(Common.eSecLevel.F, conn.SecurityLevel);
        var progress = new List<int>();
        var env = ReadAll(conn, progress);
        // The read must give exactly the item names of a fresh default version-2 environment, no
        // more and no fewer.
        Assert.Equal(AgamaItemDef.GetItemDef(2).NewDefaultPersistentEnvironment().GetItemNames(), env.GetItemNames());
        Assert.Equal(1, progress.Last());
        Assert.Equal("0", env.GetItem("ccFuel_1_FixedSpeed").GetStringValue(9));
      }
    }

    [Fact]
    public void ReadingCurvesNeedsTheCurveLockLevel() {
      using (var ctl = new Controller(1, 1)) {
        var conn = ctl.Connect();
        // With the second constructor argument at 1 instead of 6, the full read must fail with the
        // security-level message.
        var e = Assert.Throws<AgamaConnectionException>(() => ReadAll(conn, new List<int>()));
        Assert.Contains("Insufficient security level", e.Message);
      }
    }

    [Fact]
    public void WritesAConfigurationWithReadbackAndAsksAboutRules() {
      using (var ctl = new Controller(1, 6)) {
        var conn = ctl.Connect();
        var env = Template(1);
        env.GetItem("pPurgeTime").SetStringValue(0, "10");
        var prompts = new List<string>();
        // The handler captures this variable, so changing it between writes changes the reply to
        // later prompts.
        int answer = 1;
        var writer = new AgamaEnvironmentWriter { Environment = env, Connection = conn };
        writer.ProgressMade += (soFar, total) => { };
        writer.NewOperationName += message => { };
        writer.InteractionRequired += (caption, text, options, def) => { prompts.Add(caption + ": " + text); return answer; };

        // With reply 1 the write is refused after one prompt, which names the rule failure and
        // pPurgeTime's description; the controller keeps "0".
        Assert.False(writer.WriteEnvironmentToAgama());
        Assert.Single(prompts);
        Assert.Contains("Write violates rules", prompts[0]);
        Assert.Contains(env.GetItem("pPurgeTime").GetDescriptionDisplayStringQuoted(), prompts[0]);
        Assert.Equal("0", conn.GetItem("pPurgeTime").GetStringValue(0));

        answer = -1;  // the question closed without a choice
        Assert.False(writer.WriteEnvironmentToAgama());
        Assert.Equal("0", conn.GetItem("pPurgeTime").GetStringValue(0));

        answer = 0;
        // Reply 0 lets the write through; the count of 3 means each of the three writes asked
        // exactly once.
        Assert.True(writer.WriteEnvironmentToAgama());
        Assert.Equal(3, prompts.Count);
        var back = ReadAll(conn, new List<int>());
        // Reading back must match what was written, and the two air curves must still hold
        // different values.
        Assert.Empty(AgamaOp.CompareEnvironments(env, back));
        Assert.NotEqual(back.GetItem("ccAir_1_VariableSpeed").GetStringValues(), back.GetItem("ccAir_1_FixedSpeed").GetStringValues());
      }
    }

    [Fact]
    public void EditsOnlineThroughPutItemAndRefusesRuleFailures() {
      using (var ctl = new Controller(1, 6)) {
        var conn = ctl.Connect();
        // The copy is edited, so the connection's own item changes only through PutItem.
        var purge = conn.GetItem("pPurgeTime").Copy();
        purge.SetStringValue(0, "45");
        conn.PutItem(purge);
        Assert.Equal("45", conn.GetItem("pPurgeTime").GetStringValue(0));

        purge.SetStringValue(0, "10");
        // 45 was accepted, but 10 breaks a rule; the failed PutItem must leave 45 on the
        // controller.
        var e = Assert.Throws<AgamaConnectionException>(() => conn.PutItem(purge));
        Assert.Contains("Rule failure", e.Message);
        Assert.Equal("45", conn.GetItem("pPurgeTime").GetStringValue(0));

        var fixedCurve = conn.GetItem("ccFuel_1_FixedSpeed").Copy();
        fixedCurve.SetStringValue(0, "123");
        conn.PutItem(fixedCurve);
        Assert.Equal("123", conn.GetItem("ccFuel_1_FixedSpeed").GetStringValue(0));
        // Writing the fixed-speed fuel curve must not touch the variable-speed one.
        Assert.Equal("0", conn.GetItem("ccFuel_1_VariableSpeed").GetStringValue(0));
      }
    }

    [Fact]
    public void SetsAndReadsTheSerialNumber() {
      using (var ctl = new Controller(1, 6)) {
        var conn = ctl.Connect();
        AgamaOp.SetSerialNumber(conn, "71423875");
        Assert.Equal("71423875", AgamaOp.GetSerialNumber(conn));
        // The eight-character text is stored as the UINT32 whose hex digits it spells.
        Assert.Equal((uint)0x71423875, ((AgamaItemUINT32)conn.GetItem("pSerialNumber")).GetRawValue(0));
      }
    }

    [Fact]
    public void DownloadsTheLogs() {
      using (var ctl = new Controller(1, 6)) {
        var conn = ctl.Connect();
        var digits = conn.GetItem("pTempDecimalPoint").Copy();
        digits.SetStringValue(0, "1");
        // Set before the transaction starts, so the download runs with this value in place.
        conn.PutItem(digits);

        var progress = new List<int>();
        var dl = new HistoryDownloader(conn);
        // Calls follow the order StartTransaction, Init, GetLockoutSnapshots, GetEventRecords,
        // FinishTransaction.
        dl.StartTransaction();
        dl.Init(soFar => progress.Add(soFar));
        // Progress from Init must end at the descriptors' total size, and from the snapshot read
        // at the lockouts' total size.
        Assert.Equal(dl.DescriptorsTotalSize, progress.Last());
        LockoutSnapshot[] snaps = dl.GetLockoutSnapshots(soFar => progress.Add(soFar));
        Assert.Equal(dl.LockoutsTotalSize, progress.Last());
        EventRecord[] events = dl.GetEventRecords(soFar => { });
        dl.FinishTransaction();

        Assert.Equal(2, snaps.Length);
        var order = new[] { "vFlameSignal", "vBurnerState", "vSupplyVoltage", "vStackTemp", "vAirServoPos1", "vAirServoPos2",
                            "vLimitCircuit1", "vLimitCircuit2", "vLimitCircuit3" };
        Assert.Equal(order, snaps[0].DisplayOrder);
        Assert.Equal(order, snaps[1].DisplayOrder);
        Assert.Equal(new DateTime(2024, 3, 14, 8, 15, 0), snaps[0].Timestamp);
        Assert.Equal("LOCKOUT: Flame failure", snaps[0].Message);
        var values = snaps[0].DisplayOrder.Select(n => snaps[0].Environment.GetItem(n).GetValueDisplayString());
        // The values are taken in display order and joined with spaces.
        Assert.Equal("512 7 23.8 185.0 455 460 1 1 1", string.Join(" ", values));
        Assert.Equal("0", snaps[1].Environment.GetItem("vLimitCircuit3").GetValueDisplayString());

        Assert.Equal(new[] { "PowerOn", "Lockout", "Alarm" }, events.Select(e => e.Type.Name));
        // The Lockout event must carry the same time as the first snapshot.
        Assert.Equal(snaps[0].Timestamp, events[1].Timestamp);
        Assert.Equal("ALARM: Stack temperature high", events[2].Message);
      }
    }
  }
}
