#!/usr/bin/env bash
# ./run.sh test   installs what is missing (Debian's Mono packages, nginx), builds and runs the tests.
# ./run.sh start  builds the example and serves it on 127.0.0.1:$PORT (8080 unless set) until stopped.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-complete libmono-system-web-mvc3.0-cil libmono-system-web-razor2.0-cil libmono-system-web-webpages2.0-cil
  libmono-system-web-webpages-razor2.0-cil libmono-microsoft-web-infrastructure1.0-cil mono-fastcgi-server4 nginx-light"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  sudo=; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update && $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
case "${1:-}" in
  test) dotnet test tests ;;
  start)
    dotnet build example
    port=${PORT:-8080} fcgi=$((${PORT:-8080} + 1000)) tmp=$(mktemp -d)
    cat > "$tmp/nginx.conf" <<CONF
daemon off; pid $tmp/nginx.pid; error_log stderr;
events {}
http {
  access_log off; client_body_temp_path $tmp; fastcgi_temp_path $tmp;
  server {
    listen 127.0.0.1:$port; root $PWD/example;
    location / {
      include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
    fastcgi-mono-server4 /applications=/:"$PWD/example/" /socket=tcp:127.0.0.1:$fcgi &
    trap 'kill $!' EXIT
    echo "Serving http://127.0.0.1:$port/"
    nginx -c "$tmp/nginx.conf" ;;
  *) echo "usage: $0 test|start" >&2; exit 2 ;;
esac
