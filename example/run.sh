#!/bin/bash
# 构建并提供示例站点：fastcgi-mono-server4 在 nginx 之后，都在 127.0.0.1；前台运行，Ctrl-C 或被终止时一并结束。
# PORT（默认 8080）：站点端口，PORT+1 为 FastCGI 端口；SITE（默认本目录）：站点目录。
set -e
EXAMPLE="$(cd "$(dirname "$0")" && pwd)"
SITE="$(cd "${SITE:-$EXAMPLE}" && pwd)"
PORT="${PORT:-8080}"
PROJECT="$EXAMPLE/../stubs/VALRELIO.Services.TrustLogin"
dotnet build "$PROJECT" -nologo -v q
mkdir -p "$SITE/bin"
cp "$PROJECT"/bin/Debug/net48/*.dll "$SITE/bin/"

RUN="$(mktemp -d)"
chmod 755 "$RUN"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    scgi_temp_path $RUN/scgi;
    uwsgi_temp_path $RUN/uwsgi;
    server {
        listen 127.0.0.1:$PORT;
        root $SITE;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((PORT + 1));
        }
    }
}
CONF

trap 'kill $FCGI $NGINX 2>/dev/null; rm -rf "$RUN"' EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 --applications="/:$SITE" --socket="tcp:127.0.0.1:$((PORT + 1))" &
FCGI=$!
nginx -c "$RUN/nginx.conf" -p "$RUN" &
NGINX=$!
echo "http://127.0.0.1:$PORT/"
wait
