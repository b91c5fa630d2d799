#!/usr/bin/env bash
# Builds if needed, starts the server stand-in on 127.0.0.1:18080 and the program (under xvfb-run
# when there is no display). When the program ends, the server stand-in is stopped too.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/server/LlpServer.csproj -nologo -v q >/dev/null
dotnet build src/amaze.csproj -nologo -v q >/dev/null
mono stubs/server/bin/Debug/net48/LlpServer.exe 18080 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
cd src/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then
    mono amaze.exe
else
    xvfb-run -a mono amaze.exe
fi
