#!/usr/bin/env bash
# Builds, starts the backend stand-in on 127.0.0.1:5080 and runs the stand-in Outlook with the add-in
# (on $DISPLAY, or under xvfb-run when there is none). Arguments go to the host, e.g. --user you@corp.example.
# Settings and logs go to $PRIVORIA_CONFIG_HOME (default ./.run/config), used as XDG_CONFIG_HOME.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh

export MONO_IOMAP=all   # the add-in builds its settings paths with backslashes
export LD_LIBRARY_PATH="$PWD/stubs/ole32/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export XDG_CONFIG_HOME="${PRIVORIA_CONFIG_HOME:-$PWD/.run/config}"
mkdir -p "$XDG_CONFIG_HOME/PrivoRia"
settings="$XDG_CONFIG_HOME/PrivoRia/CMSettings.xml"
if [ ! -f "$settings" ]; then
  printf '<?xml version="1.0" encoding="utf-8"?>\n<Settings><IsStaging>True</IsStaging></Settings>\n' > "$settings"
fi

mono stubs/Backend/bin/Release/net48/Backend.exe 5080 &
backend=$!
trap 'kill "$backend" 2>/dev/null || true' EXIT
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break
  kill -0 "$backend" 2>/dev/null || { echo "backend did not start" >&2; exit 1; }
  sleep 0.2
done

host=(mono stubs/OutlookHost/bin/Release/net48/OutlookHost.exe "$@")
if [ -n "${DISPLAY:-}" ]; then
  "${host[@]}"
else
  xvfb-run -a -s "-screen 0 1280x900x24" "${host[@]}"
fi
