#!/usr/bin/env bash
# Stand-in'leri (stubs/) derler ve verilen kurulum klasörüne motor/ dizinini, kurucunun
# yapacağı gibi yerleştirir: motor/clamscan.exe Debian'ın /usr/bin/clamscan'ini çalıştırır,
# motor/freshclam.exe stubs/ içindeki imza sunucusu stand-in'idir.
# Kullanım: stubs/hazirla.sh KURULUM_KLASORU   (calistir.sh ve test.sh çağırır)
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
hedef="$1"
# C# stand-in'ler (freshclam.cs, schtasks.cs): yalnızca kaynak değişince yeniden derlenir.
for kaynak in "$stubs"/*.cs; do
  [ -e "$kaynak" ] || continue
  exe="${kaynak%.cs}.exe"
  if [ ! -f "$exe" ] || [ "$kaynak" -nt "$exe" ]; then
    mcs -nologo -r:System.Core -out:"$exe" "$kaynak"
  fi
done
# Geri Dönüşüm Kutusu stand-in'i: shell32.dll yerine Mono libshell32.so'yu bulur.
if [ -f "$stubs/shell32.c" ] && { [ ! -f "$stubs/libshell32.so" ] || [ "$stubs/shell32.c" -nt "$stubs/libshell32.so" ]; }; then
  gcc -shared -fPIC -O2 -o "$stubs/libshell32.so" "$stubs/shell32.c"
fi
mkdir -p "$hedef/motor"
printf '#!/bin/sh\nexec /usr/bin/clamscan "$@"\n' > "$hedef/motor/clamscan.exe"
printf '#!/bin/sh\nexec mono "%s/freshclam.exe" "$@"\n' "$stubs" > "$hedef/motor/freshclam.exe"
chmod +x "$hedef/motor/clamscan.exe" "$hedef/motor/freshclam.exe"
