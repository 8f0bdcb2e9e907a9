#!/bin/sh
# Builds the three parts and runs every test under Mono (with a virtual display for WinForms).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
# One build or test run at a time in this checkout (they share obj/, install/ and fixed ports).
exec 9>/tmp/cas-build.lock
flock 9
dotnet build CallAccounting.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
xvfb-run -a mono "$runner" tests/bin/CallAccounting.Tests.dll -noshadow -parallel none "$@" | tee /tmp/cas-tests.log
awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Errors:") e = $(i+1) } } END { print "tests: " t - f - e " passed, " f + e " failed"; exit (f + e > 0 || t == 0) }' /tmp/cas-tests.log
