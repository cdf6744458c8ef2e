#!/usr/bin/env bash
# Builds the server handlers and serves them on 127.0.0.1: Mono's FastCGI server (fastcgi-mono-server4) runs this folder
# as the ASP.NET web root (web.config, ams.ashx, bin/) behind nginx. Both come from Debian's packages.
#   server/run.sh [http-port] [fastcgi-port]      (defaults 8080 and http-port+1; SKIP_BUILD=1 skips the build)
# Then: curl 'http://127.0.0.1:8080/ams.ashx?c=AMS_Login&m=AMS_LoginTap&lxdh=13800000000&mm=secret'
# Ctrl-C (or SIGTERM) stops both and removes the run folder (temp files, pid, logs of nginx).
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
PORT="${1:-8080}"
FCGI_PORT="${2:-$((PORT + 1))}"

if [ "${SKIP_BUILD:-0}" != 1 ]; then
  dotnet build "$ROOT/AppMobile.Server.csproj" -nologo -v q
fi

# the folders AMS_Zsk saves uploads into (chat and diary files, knowledge-base articles and pictures), served below
mkdir -p "$ROOT"/upload/{lt,rz}/{img,audio,video} "$ROOT"/zsk/{art,pic}

RUN="$(mktemp -d "${TMPDIR:-/tmp}/appmobile-server.XXXXXX")"
mkdir -p "$RUN/tmp"
FCGI_PID=""
stop() {
  trap - EXIT INT TERM
  [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  [ -n "$FCGI_PID" ] && kill "$FCGI_PID" 2>/dev/null || true
  wait 2>/dev/null || true
  rm -rf "$RUN"
}
trap stop EXIT
trap 'exit 0' INT TERM

cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
daemon off;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/client_body;
  proxy_temp_path $RUN/proxy;
  fastcgi_temp_path $RUN/fastcgi;
  uwsgi_temp_path $RUN/uwsgi;
  scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $ROOT;
    location = /ams.ashx {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
    location /upload/ { }
    location /zsk/ { }
    location / { return 404; }
  }
}
CONF

TMPDIR="$RUN/tmp" fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:"$FCGI_PORT" &
FCGI_PID=$!
nginx -e "$RUN/nginx-error.log" -p "$RUN" -c "$RUN/nginx.conf" &

for port in "$FCGI_PORT" "$PORT"; do
  for i in $(seq 150); do
    grep -q ":$(printf '%04X' "$port") 00000000:0000 0A" /proc/net/tcp && break
    [ "$i" = 150 ] && { echo "run.sh: nothing listens on 127.0.0.1:$port" >&2; exit 1; }
    sleep 0.1
  done
done
echo "AppMobile server: http://127.0.0.1:$PORT/ams.ashx"
wait
