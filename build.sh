#!/usr/bin/env bash
# Installs Mono, Xvfb and gcc when missing, then builds the solution (Release) and the ole32 stand-in.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null || ! command -v gcc >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel xvfb xauth gcc >/dev/null
fi
dotnet build PrivoRia.sln -c Release -nologo -v q
# Mono creates a COM object through ole32's CoCreateInstance; test.sh and start.sh put this on LD_LIBRARY_PATH.
mkdir -p stubs/ole32/bin
gcc -shared -fPIC -O2 -Wall -o stubs/ole32/bin/libole32.dll.so stubs/ole32/ole32.c
