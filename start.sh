#!/usr/bin/env bash
# Starts KalenderSync the way the host practice program's folder holds it, with the stand-ins of
# stubs/ (see README.md): the module in run/host beside the host's stand-in executable and
# settings file, its libraries in run/host/ModulDateien/KalenderSync, the database on the local
# PostgreSQL stand-in and a local CalDAV server.
#   ./start.sh                 the main window (under Xvfb when there is no display)
#   ./start.sh synchronize     one of the verbs: synchronize, schedule, cleanup, update
set -eu
repo=$(cd "$(dirname "$0")" && pwd)
host=${KALENDERSYNC_HOST:-$repo/run/host}
out=$repo/MimeNex.KalenderSync/bin/Debug/net48

if [ ! -f "$out/KalenderSync.exe" ] || [ ! -f "$repo/stubs/JetDatabase/bin/Debug/net48/JetDatabase.dll" ]; then
  dotnet build "$repo/KalenderSync.slnx" -v q -nologo >&2
fi
"$repo/stubs/host/services.sh"

mkdir -p "$host/ModulDateien/KalenderSync"
cp "$out"/*.dll "$repo/stubs/JetDatabase/bin/Debug/net48"/*.dll "$host/ModulDateien/KalenderSync/"
cp "$out/KalenderSync.exe" "$repo/stubs/host/KalenderSync.exe.config" "$repo/stubs/host/bin/Debug/net48/heilpraxisLIFE.exe" "$host/"
[ -f "$host/heilpraxisLIFE.ini" ] || cp "$repo/stubs/host/heilpraxisLIFE.ini" "$host/"

cd "$host"
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a mono KalenderSync.exe "$@"
fi
exec mono KalenderSync.exe "$@"
