#!/bin/sh
# Starts the controller stand-in (for tests and trying the program) on a pseudo-terminal:
#   stubs/start-controller.sh <portPath> [version=1] [securityLevel=6] [historyFile=stubs/history.txt]
# Runs in the foreground until killed. Open the port with LD_PRELOAD=<stubs>/ptyshim.so.
set -e

if [ $# -lt 1 ]; then
    echo "usage: $0 <portPath> [version=1] [securityLevel=6] [historyFile=stubs/history.txt]" >&2
    exit 2
fi

STUBS=$(cd "$(dirname "$0")" && pwd)
REPO=$(dirname "$STUBS")
PORT=$1
VERSION=${2:-1}
LEVEL=${3:-6}
HISTORY=$(realpath "${4:-$STUBS/history.txt}")
EXE=$STUBS/ControllerStub/bin/Debug/net48/ControllerStub.exe

if [ ! -f "$STUBS/ptyshim.so" ]; then
    gcc -shared -fPIC -O2 -o "$STUBS/ptyshim.so" "$STUBS/ptyshim.c" -ldl
fi
if [ ! -f "$EXE" ]; then
    dotnet build "$STUBS/ControllerStub/ControllerStub.csproj" >&2
fi

echo "$PORT"
exec socat pty,raw,echo=0,link="$PORT" EXEC:"mono $EXE $REPO/AgamaEdit/ItemDefs $VERSION $LEVEL $HISTORY"
