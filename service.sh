#!/bin/sh
# Starts or stops the call-record service (CAS_WinService.exe) from the install folder under
# mono-service, as the Windows service control manager would.
dir="$(cd "$(dirname "$0")" && pwd)/install"
lock="$dir/CAS_WinService.lock"
export MONO_IOMAP=all
case "$1" in
  start) cd "$dir" && exec mono-service -l:"$lock" -d:"$dir" CAS_WinService.exe ;;
  stop)
    # SIGTERM runs OnStop; the listener's foreground thread then keeps the process, so end it.
    pid=$(cat "$lock" 2>/dev/null) || exit 0
    kill -TERM "$pid" 2>/dev/null; sleep 2; kill -KILL "$pid" 2>/dev/null; rm -f "$lock" ;;
  *) echo "usage: $0 start|stop"; exit 2 ;;
esac
