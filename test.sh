#!/usr/bin/env bash
# Builds everything (Release) and runs all tests under Mono and Xvfb. Exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
RUNNER=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export XDG_CONFIG_HOME=$(mktemp -d)
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$PWD/stubs/ole32/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# Mono's file dialogs start on the desktop folder and stop at a message box when it is missing.
export XDG_DESKTOP_DIR="$XDG_CONFIG_HOME/Desktop"
mkdir -p "$XDG_DESKTOP_DIR"
trap 'rm -rf "$XDG_CONFIG_HOME"' EXIT
RUN=(timeout 1800 xvfb-run -a mono "$RUNNER" tests/PrivoRia.Tests/bin/Release/net48/PrivoRia.Tests.dll -noshadow -parallel none)
# The tests start the backend replacement on the staging address 127.0.0.1:5080. In a network
# namespace of their own (when this user may make one) a running ./start.sh can't be in the way.
LOG="$XDG_CONFIG_HOME/xunit.log"
status=0
if unshare -n true 2>/dev/null; then
  unshare -n bash -c 'ip link set lo up 2>/dev/null || ifconfig lo up; exec "$@"' run "${RUN[@]}" | tee "$LOG" || status=$?
else
  "${RUN[@]}" | tee "$LOG" || status=$?
fi
# The plain closing line: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$LOG" |
  awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
exit $status
