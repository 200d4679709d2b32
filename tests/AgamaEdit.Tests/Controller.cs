using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NorriZo;

namespace NorriZo.Tests {

  /// <summary>
  /// Runs stubs/start-controller.sh (the controller stand-in behind a pseudo-terminal) for one
  /// test. The test process must run with stubs/ptyshim.so preloaded, as tests/run-tests.sh does.
  /// </summary>
  public sealed class Controller : IDisposable {
    readonly Process process;
    readonly List<AgamaConnection> connections = new List<AgamaConnection>();
    /// <summary>
    /// The GUID gives each instance its own terminal path.
    /// </summary>
    public readonly string Port = Path.Combine(Path.GetTempPath(), "agama-pty-" + Guid.NewGuid().ToString("N"));

    public static string RepoRoot {
      get {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
        return dir.FullName;
      }
    }

    public Controller(int version = 1, int securityLevel = 6) {
      var script = Path.Combine(RepoRoot, "stubs", "start-controller.sh");
      var info = new ProcessStartInfo("sh", string.Format("\"{0}\" \"{1}\" {2} {3}", script, Port, version, securityLevel));
      info.UseShellExecute = false;
      process = Process.Start(info);
      var sw = Stopwatch.StartNew();
      // Polls every 100 ms for up to 30 s, giving up early if the script exits.
      while (!File.Exists(Port)) {
        if (sw.ElapsedMilliseconds > 30000 || process.HasExited) throw new Exception("controller stand-in did not start");
        Thread.Sleep(100);
      }
    }

    /// <summary>A connection to the stand-in, closed when the controller is disposed.</summary>
    public AgamaConnection Connect() {
      var conn = new AgamaConnection(new ModbusAscii(new AgamaSerial(Port)));
      connections.Add(conn);
      return conn;
    }

    public void Dispose() {
      foreach (var conn in connections) conn.Close();
      // Kill throws InvalidOperationException once the process has exited; it is ignored so the
      // path is still deleted.
      try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
      File.Delete(Port);
    }
  }
}
