#!/usr/bin/env bash
# Her iki projeyi derler ve testleri Mono altında çalıştırır; hiçbir şey kurmaz.
# Bir test düşerse sıfırdan farklı bir kodla çıkar.
set -euo pipefail
kok="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$kok/DorviVik.Antivirus.csproj" -nologo -v q
dotnet build "$kok/tests/DorviVik.Antivirus.Tests.csproj" -nologo -v q
paketler="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')"
konsol="$paketler/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cikti="$kok/tests/bin/Debug/net48"
"$kok/stubs/hazirla.sh" "$cikti"
export PATH="$kok/stubs:$PATH"
export LD_LIBRARY_PATH="$kok/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# Testler gerçek ev ve veri klasörlerine dokunmasın.
gecici="$(mktemp -d)"
trap 'rm -rf "$gecici"' EXIT
export HOME="$gecici/ev" DORVIVIK_AV_VERI="$gecici/veri" TMPDIR="$gecici/tmp"
mkdir -p "$HOME" "$TMPDIR"
durum=0
xvfb-run -a -s "-screen 0 1600x1000x24" mono "$konsol" "$cikti/DorviVik.Antivirus.Tests.dll" -noshadow "$@" \
  | tee "$gecici/cikti.txt" || durum=$?
# xunit'in özet satırından "N passed, N failed" satırı.
ozet="$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' "$gecici/cikti.txt" | tail -n 1 || true)"
if [ -n "$ozet" ]; then
  t=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$ozet"); h=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$ozet")
  f=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$ozet"); s=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$ozet")
  echo "Tests: $((t - f - s)) passed, $((f + h)) failed, $s skipped"
fi
exit "$durum"
