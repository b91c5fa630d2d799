#!/usr/bin/env bash
# Builds if needed, starts the server stand-in on 127.0.0.1 (port AMAZE_PORT, default 18080) and the
# program (under xvfb-run when there is no display). When the program ends, the server stand-in is
# stopped too. With AMAZE_BUILD=<folder> the builds go there (see Directory.Build.props).
set -euo pipefail
cd "$(dirname "$0")"
port=${AMAZE_PORT:-18080}
dotnet build stubs/server/LlpServer.csproj -nologo -v q >/dev/null
dotnet build src/amaze.csproj -nologo -v q >/dev/null
if [ -n "${AMAZE_BUILD:-}" ]; then
    bin="$AMAZE_BUILD/amaze/bin"; server="$AMAZE_BUILD/LlpServer/bin/LlpServer.exe"
else
    bin=src/bin/Debug/net48; server=stubs/server/bin/Debug/net48/LlpServer.exe
fi
sed "s/:18080\//:$port\//" src/amazejad.ini > "$bin/amazejad.ini"
mono "$server" "$port" &
pid=$!
trap 'kill $pid 2>/dev/null' EXIT
cd "$bin"
if [ -n "${DISPLAY:-}" ]; then
    mono amaze.exe
else
    xvfb-run -a mono amaze.exe
fi
