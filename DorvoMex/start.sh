#!/usr/bin/env bash
# Serves the built DorvoMex app on http://127.0.0.1:$PORT (default 8013) with Debian's nginx-light
# and mono-fastcgi-server4, after starting its SQL Server stand-in. `start.sh stop` stops them.
# Runs setup.sh first when this machine has no settings yet, and builds the app when it is not built.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
port="${PORT:-8013}"
fport="${FCGI_PORT:-9013}"
app="$here/src/DorvoMex"
run="${DORVOMEX_RUN:-$here/data/run}"
mkdir -p "$run/tmp" "$app/App_Data"   # App_Data: the files the controller keeps beside the app (facebook.json)

stop() {
  for f in "$run/nginx.pid" "$run/fastcgi.pid" "$run/sql.pid"; do
    if [ -f "$f" ]; then kill "$(cat "$f")" 2>/dev/null || true; rm -f "$f"; fi
  done
}
if [ "$1" = "stop" ]; then stop; exit 0; fi
stop

[ -f "$app/machine.config" ] || PORT="$port" bash "$here/setup.sh"
[ -f "$app/bin/DorvoMex.dll" ] || dotnet build "$here/DorvoMex.csproj" -v q

# DorvoMex's own SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:$SQL_PORT, the one its
# settings point at; a new data file gets the tables of schema.sql.
sqlport="${SQL_PORT:-14313}"
sqldata="$(dirname "$run")/sql"
mkdir -p "$sqldata"
if ! (echo >"/dev/tcp/127.0.0.1/$sqlport") 2>/dev/null; then
  schema=""
  [ -f "$sqldata/dorvomex.tvtools.db" ] || schema="$here/schema.sql $here/../QuaviZo/schemaTVTools.sql"   # catalog TVTools (both: USE TVTools)
  bash "$here/../stubs/SqlServer/start.sh" "$sqlport" "$sqldata/dorvomex.db" $schema > "$run/sql.pid"
fi

# The controller's database helper reads <applicationDir>/prive/TVTSchedulerOptions.xml: SQL Server
# (typeBase 2) at the stand-in above.
appdir="$(sed -n 's/.*key="applicationDir" value="\([^"]*\)".*/\1/p' "$app/machine.config")"
if [ -n "$appdir" ]; then
  mkdir -p "$appdir/prive"
  printf '<?xml version="1.0"?><TVTOptions><typeBase>2</typeBase><sqlName>127.0.0.1,%s</sqlName><sqlOptions>User Id=sa;Password=x;Encrypt=False</sqlOptions></TVTOptions>\n' \
    "$sqlport" > "$appdir/prive/TVTSchedulerOptions.xml"
  # The tables of the core's own definition code (updateDatabaseDefinition, as the booking engine's start calls it).
  csharp -lib:"$app/bin" -r:QuaviZo.dll -e "new QuaviZo.Helper.helper(\"$appdir\", \"$appdir\", \"logStart\").TVT.tvtEVW.updateDatabaseDefinition();" > "$run/define.log" 2>&1
fi

# The controller names the databases' folder misc\Databases and misc\databases, one folder on Windows: here too.
medias="$(sed -n 's/.*key="mediasDir" value="\([^"]*\)".*/\1/p' "$app/machine.config")"
mkdir -p "$medias/misc/Databases/_default"
[ -e "$medias/misc/databases" ] || ln -s Databases "$medias/misc/databases"
# The template a new master database copies (createMasterDb, the playlists): the one DorvoMex ships, unless the data folder has one.
[ -f "$medias/misc/Databases/_default/masterdb.xml" ] || cp "$here/masterdb.xml" "$medias/misc/Databases/_default/"

export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:"$fport" \
  > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

# The URLs the controller answers under mediasURL (setup.sh: /medias), <mediasURL>/videos/... and <mediasURL>bis/...,
# are served from the media folder's videos and from the mediasbis folder beside it; the rest goes to the app.
mediaspath="$(sed -n 's/.*key="mediasURL" value="[a-z]*:\/\/[^/"]*\([^"]*\)".*/\1/p' "$app/machine.config")"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  include /etc/nginx/mime.types;
  client_max_body_size 100m;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  uwsgi_temp_path $run/tmp/uwsgi;
  scgi_temp_path $run/tmp/scgi;
  server {
    listen 127.0.0.1:$port;
    root $app;
    location $mediaspath/videos/ { alias $medias/videos/; }
    location ${mediaspath}bis/ { alias ${medias}bis/; }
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

# Wait until the app answers (the first request compiles Global.asax).
for i in $(seq 1 60); do
  code="$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/api/PreparationApi/ping" || true)"
  if [ "$code" != "000" ] && [ "$code" != "502" ]; then echo "DorvoMex serves http://127.0.0.1:$port/"; exit 0; fi
  sleep 1
done
echo "DorvoMex did not answer; see $run/fastcgi.log" >&2
exit 1
