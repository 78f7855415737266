#!/usr/bin/env bash
# Programı başlatır: gerekirse derler, motor/ klasörünü kurar, stubs/'u PATH ve
# LD_LIBRARY_PATH'e koyar, ekran yoksa Xvfb açar. Kullanım: ./calistir.sh [ARGÜMANLAR…]
set -euo pipefail
kok="$(cd "$(dirname "$0")" && pwd)"
cikti="$kok/bin/Debug/net48"
exe="$cikti/DorviVik.Antivirus.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$kok/src" "$kok/DorviVik.Antivirus.csproj" -newer "$exe" -print -quit)" ]; then
  dotnet build "$kok/DorviVik.Antivirus.csproj" -nologo -v q >&2
fi
"$kok/stubs/hazirla.sh" "$cikti"
export PATH="$kok/stubs:$PATH"
export LD_LIBRARY_PATH="$kok/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1600x1000x24" mono "$exe" "$@"
fi
exec mono "$exe" "$@"
