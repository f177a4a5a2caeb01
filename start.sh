#!/bin/bash
# 启动站点：需要时先构建，再以 fastcgi-mono-server4 + nginx 在 http://127.0.0.1:8080/ 提供服务。
# 缺少的数据库（平台管理库、已登记企业的业务库）由站点启动时按 SQLScript 的脚本创建（App_Start/DatabaseConfig.cs）。
#   ./start.sh          启动（站点可用后返回）
#   ./start.sh stop     停止
# 端口可用环境变量 PORT（默认 8080）和 FCGI_PORT（默认 9000）另选。
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
PORT="${PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-9000}"
SITE="$ROOT/009_calrivanuiframework/src/calrivan.ui.framework"
RUN="$ROOT/.run"

stop() {
    for name in nginx fastcgi; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

if [ "$1" = "stop" ]; then
    stop
    exit 0
fi
stop

if [ ! -f "$SITE/bin/calrivan.ui.framework.dll" ] || [ -n "$(find "$ROOT" -name '*.cs' -newer "$SITE/bin/calrivan.ui.framework.dll" -not -path '*/tests/*' | head -1)" ]; then
    dotnet build "$SITE/calrivan.ui.framework.csproj" -nologo -v q
fi

mkdir -p "$RUN/tmp" "$SITE/App_Data/mail"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/tmp;
    client_max_body_size 100m;
    include /etc/nginx/mime.types;
    server {
        listen 127.0.0.1:$PORT;
        root $SITE;
        # 许可服务器的替代：对 TestConnection / ApplyLicense 总是答复 false（不发放许可）
        location /license/ {
            default_type text/plain;
            return 200 "false";
        }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF

cd "$SITE"
nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nohup nginx -c "$RUN/nginx.conf" > "$RUN/nginx.log" 2>&1 &

for i in $(seq 1 120); do
    if curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:$PORT/login.html | grep -q 200; then
        echo "站点已启动：http://127.0.0.1:$PORT/login.html"
        exit 0
    fi
    sleep 1
done
echo "站点未能启动，见 $RUN/fastcgi.log" >&2
exit 1
