#!/usr/bin/env bash
# Serves the built TVTUploader app on http://127.0.0.1:$PORT (default 8012) with Debian's nginx-light
# and mono-fastcgi-server4, as DorvoMex/start.sh does for DorvoMex (own ports, own run folder).
# `start.sh stop` stops it. Writes src/TVTUploader/machine.config (this machine's TVToolsDir and
# TVToolsURL) and builds the app when it is not built.
# TVTUPLOADER_DATA (default: TVTUploader/data) holds the TVTools folder the app works on.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
port="${PORT:-8012}"
fport="${FCGI_PORT:-9012}"
app="$here/src/TVTUploader"
data="${TVTUPLOADER_DATA:-$here/data}"
run="$data/run"
mkdir -p "$run/tmp" "$data/tvtools/medias" "$data/tvtools/prive"

stop() {
  for f in "$run/nginx.pid" "$run/fastcgi.pid"; do
    if [ -f "$f" ]; then kill "$(cat "$f")" 2>/dev/null || true; rm -f "$f"; fi
  done
}
if [ "$1" = "stop" ]; then stop; exit 0; fi
stop

cat > "$app/machine.config" <<XML
<?xml version="1.0" encoding="utf-8"?>
<appSettings>
  <add key="TVToolsDir" value="$data/tvtools" />
  <add key="TVToolsURL" value="http://127.0.0.1:$port/tvtools" />
</appSettings>
XML
[ -f "$app/bin/TVTUploader.dll" ] || dotnet build "$here/TVTUploader.csproj" -v q

export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:"$fport" \
  > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_max_body_size 100m;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  uwsgi_temp_path $run/tmp/uwsgi;
  scgi_temp_path $run/tmp/scgi;
  server {
    listen 127.0.0.1:$port;
    root $app;
    location /tvtools/medias/ {
      alias $data/tvtools/medias/;
    }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fport;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" -p "$run"

# Wait until the app answers (the first request compiles Global.asax and the views).
for i in $(seq 1 90); do
  code="$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/Home/session" || true)"
  if [ "$code" = "200" ]; then echo "TVTUploader serves http://127.0.0.1:$port/"; exit 0; fi
  sleep 1
done
echo "TVTUploader did not answer; see $run/fastcgi.log" >&2
exit 1
