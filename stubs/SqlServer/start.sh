#!/usr/bin/env bash
# Starts the SQL Server stand-in (a TDS listener over SQLite, see Program.cs) in the background.
# Usage: stubs/SqlServer/start.sh PORT DATAFILE [schema.sql ...]
# Builds it, starts it on 127.0.0.1:PORT with DATAFILE (log beside it, DATAFILE.log), loads the schema
# files (each fills catalog master, or the catalog its `USE name;` line names: a file beside DATAFILE),
# waits until it listens and prints the process id; stop it with kill PID.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
port="$1"; data="$2"; shift 2
dll="$here/bin/Debug/net10.0/SqlServerStandIn.dll"
# build only when needed (the solution's build usually made it already; tests may start several at once)
if [ ! -f "$dll" ] || [ -n "$(find "$here" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$dll")" ]; then
  dotnet build "$here/SqlServer.csproj" -nologo -v q >&2
fi
# run from a copy, so that a later build of the solution never rewrites the files in use
rm -rf "$data.bin" && cp -r "$here/bin/Debug/net10.0" "$data.bin"
dotnet "$data.bin/SqlServerStandIn.dll" --port "$port" --data "$data" "$@" >"$data.log" 2>&1 &
pid=$!
for _ in $(seq 1 150); do
  kill -0 "$pid" 2>/dev/null || break
  if grep -q "listening on" "$data.log" 2>/dev/null; then echo "$pid"; exit 0; fi
  sleep 0.2
done
cat "$data.log" >&2
kill "$pid" 2>/dev/null || true
echo "SQL Server stand-in did not start" >&2
exit 1
