#!/usr/bin/env bash
# Installs Mono and Xvfb when missing, then builds the solution (Release).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel xvfb xauth >/dev/null
fi
dotnet build PrivoRia.sln -c Release -nologo -v q
