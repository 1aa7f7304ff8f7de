#!/usr/bin/env bash
# Starts the customs-service stand-in (see Program.cs) in the background on https://localhost:PORT
# with its files in FOLDER, and makes Mono trust its certificate. Stop it with: kill $(cat FOLDER.pid)
# Usage: avvia.sh [FOLDER] [PORT]   (defaults: bin/servizio, 8443)
set -euo pipefail
qui=$(cd "$(dirname "$0")" && pwd)
cartella=$(realpath -m "${1:-$qui/bin/servizio}")
porta=${2:-8443}
mkdir -p "$cartella"
dotnet build "$qui/ServizioDogane.csproj" -nologo -v q >/dev/null
dotnet "$qui/bin/Debug/net10.0/ServizioDogane.dll" "$cartella" "$porta" >"$cartella.log" 2>&1 &
echo $! >"$cartella.pid"
for _ in $(seq 100); do
  if [ -f "$cartella/localhost.crt" ] && (exec 3<>"/dev/tcp/127.0.0.1/$porta") 2>/dev/null; then break; fi
  sleep 0.2
done
# Mono's BTLS store appends a new certificate to the file named by the subject hash and reads only
# the first: drop the stand-in's earlier certificate before the sync.
rm -f "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -subject_hash -noout -in "$cartella/localhost.crt").0"
cert-sync --user "$cartella/localhost.crt" >/dev/null
echo "customs service stand-in: https://localhost:$porta/ (pid $(cat "$cartella.pid"))"
