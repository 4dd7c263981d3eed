#!/usr/bin/env bash
# Builds everything (Release) and runs all tests under Mono and Xvfb. Exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
RUNNER=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export XDG_CONFIG_HOME=$(mktemp -d)
export MONO_IOMAP=all
trap 'rm -rf "$XDG_CONFIG_HOME"' EXIT
xvfb-run -a mono "$RUNNER" tests/PrivoRia.Tests/bin/Release/net48/PrivoRia.Tests.dll -noshadow -parallel none
