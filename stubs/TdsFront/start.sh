#!/usr/bin/env bash
# Starts the TDS front (the SQL Server stand-in) on 127.0.0.1:1433 unless it already listens.
# Needs the solution built. Its output goes to TdsFront.log beside this script.
here=$(cd "$(dirname "$0")" && pwd)
listening() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
listening && exit 0
setsid nohup mono "$here/bin/Debug/net48/TdsFront.exe" > "$here/TdsFront.log" 2>&1 < /dev/null &
for i in $(seq 50); do listening && exit 0; sleep 0.2; done
echo "The TDS front did not start: see $here/TdsFront.log" >&2
exit 1
