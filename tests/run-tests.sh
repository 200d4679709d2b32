#!/usr/bin/env bash
# Builds the solution and the pty shim, then runs the xunit test exe under Mono and Xvfb.
# The controller tests start stubs/start-controller.sh themselves.
set -eo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
cd "$root"
dotnet build AgamaEdit.sln -nologo -v q
gcc -shared -fPIC -O2 -o stubs/ptyshim.so stubs/ptyshim.c -ldl
cd tests/AgamaEdit.Tests/bin/Debug/net48
LD_PRELOAD="$root/stubs/ptyshim.so" MONO_IOMAP=all xvfb-run -a mono AgamaEdit.Tests.exe -noColor "$@"
