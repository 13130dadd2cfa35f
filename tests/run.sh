#!/usr/bin/env bash
# Builds the solution and runs the xunit tests under Mono; the last line is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build IXLANO.sln -c Debug -nologo -v q -clp:ErrorsOnly || exit 1
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=tests/IXLANO.Tests/bin/Debug/net48
# Lets Mono's SerialPort open a pseudo-terminal (the fake seat pad): stubs/PtyModemLines, preloaded into mono only.
cc -shared -fPIC -O2 -o "$out/libptymodemlines.so" stubs/PtyModemLines/ptymodemlines.c -ldl || exit 1
export MONO_IOMAP=all
# Mono keeps the settings that Settings.Save writes (user.config) and the default log folder under XDG_DATA_HOME: one per run.
export XDG_DATA_HOME=$(mktemp -d); trap 'rm -rf "$XDG_DATA_HOME"' EXIT
xvfb-run -a env LD_PRELOAD="$PWD/$out/libptymodemlines.so" mono "$runner" "$out/IXLANO.Tests.dll" -xml "$out/results.xml" -parallel none -noshadow; rc=$?
total=$(grep -o 'total="[0-9]*"' "$out/results.xml" | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' "$out/results.xml" | head -1 | grep -o '[0-9]*')
skipped=$(grep -o 'skipped="[0-9]*"' "$out/results.xml" | head -1 | grep -o '[0-9]*')
echo "$((total - failed - skipped)) passed, $failed failed"
exit $rc
