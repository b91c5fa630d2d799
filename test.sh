#!/usr/bin/env bash
# Builds the program, the server stand-in and the tests, then runs the tests under mono and Xvfb.
# With AMAZE_BUILD=<folder> the builds go there (see Directory.Build.props).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/server/LlpServer.csproj -nologo -v q
dotnet build tests/Amaze.Tests/Amaze.Tests.csproj -nologo -v q
if [ -n "${AMAZE_BUILD:-}" ]; then
    tests="$AMAZE_BUILD/Amaze.Tests/bin/Amaze.Tests.dll"
else
    tests=tests/Amaze.Tests/bin/Debug/net48/Amaze.Tests.dll
fi
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
set +e
xvfb-run -a mono "$runner" "$tests" -parallel none -noshadow "$@" | tee "$log"
rc=${PIPESTATUS[0]}
set -e
# The plain closing line: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3/p' "$log" | tail -1 |
    while read -r total errors failed; do echo "$((total - failed)) passed, $((failed + errors)) failed"; done
rm -f "$log"
exit "$rc"
