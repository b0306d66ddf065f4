#!/usr/bin/env bash
# unit.sh: starts the STAND-IN for the Level tracking unit hardware (stubs/LevelUnit) on TCP
# 127.0.0.1:PORT and a socat pseudo-terminal serial line to it (default /dev/ttyACM0 = COM20 under
# mono, see ComStream.cs), then prints the LD_PRELOAD setting the programs need for that line.
# Usage: bash stubs/unit.sh [PORT=7700] [DEVID=7560001] [PASSWORD=] [TTY=/dev/ttyACM0] [HW] [FW] [PRODUCT TYPE]
# Stop with Ctrl+C (ends the unit and socat started here).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${1:-7700}"; devid="${2:-7560001}"; psw="${3:-}"; tty="${4:-/dev/ttyACM0}"
exe="$root/bin/LevelUnit.exe"; so="$root/bin/ptyioctl.so"
[ -f "$exe" ] || { echo "build first: dotnet build stubs/LevelUnit/LevelUnit.csproj" >&2; exit 1; }
[ -f "$so" ] || gcc -shared -fPIC -O2 -o "$so" "$root/stubs/ptyioctl.c" -ldl
mono "$exe" "$port" "$devid" "$psw" "${@:5}" & unit=$!
trap 'kill $unit ${sc:-} 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
socat "PTY,link=$tty,raw,echo=0" "TCP:127.0.0.1:$port" & sc=$!
echo "unit $devid on TCP 127.0.0.1:$port, serial line $tty"
echo "run the serial programs with:  export LD_PRELOAD=$so"
wait $unit
