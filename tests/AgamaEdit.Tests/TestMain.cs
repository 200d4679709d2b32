using System;
using System.Runtime.InteropServices;

namespace NorriZo.Tests {

  /// <summary>
  /// Runs the xunit console runner, then leaves through _exit: Mono's own shutdown now and then
  /// aborts on the runner's pool threads after every result is written (SIGABRT, exit code 134).
  /// </summary>
  static class TestMain {
    [DllImport("libc")]
    static extern void _exit(int status);

    static int Main(string[] args) {
      int result = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
      Console.Out.Flush();
      Console.Error.Flush();
      _exit(result);
      return result;
    }
  }
}
