#!/usr/bin/env bash
# Starts Files.Net: builds when needed, makes the database from App_Data/FilesNet.sql when it is missing,
# and serves the web root at http://127.0.0.1:$FILESNET_PORT/ (default 8080) through fastcgi-mono-server4
# behind nginx, both on 127.0.0.1 only, in the foreground until stopped (Ctrl-C); nothing is left running.
# FILESNET_WEBROOT may name another copy of web/ (the tests use a scratch copy).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${FILESNET_PORT:-8080}
root=$(cd "${FILESNET_WEBROOT:-$here/web}" && pwd)

dll="$here/web/bin/RalroZo.FilesNet.dll"
if [ ! -f "$dll" ] || [ ! -f "$here/web/FilesRar.exe" ] || [ -n "$(find "$here/src" "$here/stubs" -type f -newer "$dll" | head -1)" ]; then
  dotnet build "$here/stubs/FilesRar/FilesRar.csproj" -nologo -v q
  dotnet build "$here/RalroZo.FilesNet.csproj" -nologo -v q
fi
[ -f "$root/App_Data/FilesNet.db" ] || sqlite3 "$root/App_Data/FilesNet.db" < "$root/App_Data/FilesNet.sql"

tmp=$(mktemp -d)
cleanup() {
  trap - EXIT INT TERM
  [ -n "${nginx_pid:-}" ] && kill "$nginx_pid" 2>/dev/null && wait "$nginx_pid" 2>/dev/null
  [ -n "${mono_pid:-}" ] && kill "$mono_pid" 2>/dev/null && wait "$mono_pid" 2>/dev/null
  rm -rf "$tmp"
}
trap cleanup EXIT
trap 'exit 0' INT TERM

fastcgi-mono-server4 --applications=/:"$root" --socket=unix:"$tmp/fcgi.sock" \
  --logfile="$tmp/fcgi.log" --loglevels=Error,Warning </dev/null &
mono_pid=$!

cat > "$tmp/nginx.conf" <<CONF
$( [ "$(id -u)" = 0 ] && echo "user root;" )
worker_processes 1;
daemon off;
pid $tmp/nginx.pid;
error_log stderr warn;
events { worker_connections 256; }
http {
  access_log off;
  client_body_temp_path $tmp/body;
  fastcgi_temp_path $tmp/fastcgi;
  proxy_temp_path $tmp/proxy;
  uwsgi_temp_path $tmp/uwsgi;
  scgi_temp_path $tmp/scgi;
  client_max_body_size 50m;
  include /etc/nginx/mime.types;
  server {
    listen 127.0.0.1:$port;
    root $root;
    location = / { return 302 /FilesExplorer.aspx; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass unix:$tmp/fcgi.sock;
    }
  }
}
CONF
nginx -p "$tmp" -c "$tmp/nginx.conf" &
nginx_pid=$!
echo "Files.Net: http://127.0.0.1:$port/ (web root $root)"
wait "$nginx_pid"
