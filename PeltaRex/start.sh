#!/usr/bin/env bash
# Starts PeltaRex, the players' WebSocket hub, at ws://127.0.0.1:PORT/ws (PORT default 8014), after
# `dotnet build PeltaRex/PeltaRex.csproj`. It shares DorvoMex's data folder (DORVOMEX_DATA,
# default DorvoMex/data): machine.config, beside Web.config, points MediasDir and TVToolsDir at its
# medias folder (the booking engine writes misc/booking under TVToolsDir, the players read it under MediasDir).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
port="${PORT:-8014}"
data="${DORVOMEX_DATA:-$here/../DorvoMex/data}"
mkdir -p "$data/medias/misc/booking" "$data/medias/wsNew"
data="$(cd "$data" && pwd)"
cat > "$here/machine.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<appSettings>
  <add key="MediasDir" value="$data/medias" />
  <add key="TVToolsDir" value="$data/medias" />
</appSettings>
XML
export MONO_IOMAP=all
exec mono "$here/bin/Microsoft.Web.WebSockets.exe" "$here" "127.0.0.1:$port"
