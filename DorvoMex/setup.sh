#!/usr/bin/env bash
# Once per machine: makes DorvoMex's data folders, the RSA signing certificate that the token
# issuer and TokenValidationHandler read (PKCS#12, random password, never in git), and
# src/DorvoMex/machine.config, the appSettings that point the app at them.
# DORVOMEX_DATA (default: DorvoMex/data) is the data folder; PORT the port start.sh serves on.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
data="${DORVOMEX_DATA:-$here/data}"
port="${PORT:-8013}"
app="$here/src/DorvoMex"
appdir="$data/BraraLin/webaccessAPI"
mkdir -p "$appdir/Files" "$data/medias" "$data/upload" "$data/tvslide"
if [ ! -f "$appdir/dorvomex.pfx" ] || [ ! -f "$appdir/pfx.pass" ]; then
  pass="$(openssl rand -hex 16)"
  tmp="$(mktemp -d)"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=dorvomex.local" \
    -keyout "$tmp/key.pem" -out "$tmp/cert.pem" 2>/dev/null
  # Mono reads PKCS#12 files sealed with the older 3DES/SHA1 scheme.
  openssl pkcs12 -export -in "$tmp/cert.pem" -inkey "$tmp/key.pem" -out "$appdir/dorvomex.pfx" \
    -passout "pass:$pass" -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  rm -rf "$tmp"
  printf '%s' "$pass" > "$appdir/pfx.pass"
  chmod 600 "$appdir/dorvomex.pfx" "$appdir/pfx.pass"
fi
pass="$(cat "$appdir/pfx.pass")"
cat > "$app/machine.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<appSettings>
  <add key="corsOrigin" value="http://127.0.0.1:$port" />
  <add key="mediasDir" value="$data/medias" />
  <add key="uploadMedias" value="$data/upload" />
  <add key="mediasURL" value="http://127.0.0.1:$port/medias" />
  <add key="tvslideDir" value="$data/tvslide" />
  <add key="tvtslideURL" value="http://127.0.0.1:$port/tvslide" />
  <add key="BraraLinDir" value="$data/BraraLin" />
  <add key="applicationDir" value="$appdir" />
  <add key="issuer" value="http://127.0.0.1:$port" />
  <add key="audience" value="http://127.0.0.1:$port" />
  <add key="secretKey" value="$pass" />
  <add key="pfxName" value="dorvomex.pfx" />
</appSettings>
XML
echo "DorvoMex data in $data, settings in $app/machine.config"
