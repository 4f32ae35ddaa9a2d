#!/usr/bin/env bash
# ./run.sh start|stop|test: the service on http://127.0.0.1:8088/Service1.svc behind nginx and
# fastcgi-mono-server4, with the SQL Server and callback API stand-ins; run/ holds their data and logs.
set -e
cd "$(dirname "$0")"
root=$PWD
export CALLBACK_RUN_DIR=$root/run

stop() {
    nginx -p "$root/" -c "$root/nginx.conf" -s stop 2>/dev/null || true
    for pid in run/*.pid; do [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null; rm -f "$pid"; done
}

start() {
    stop
    mkdir -p run
    dotnet build src/callback_localtext -nologo -v q
    python3 stubs/tds_server.py src/callback_localtext/App_Data/schema.sql run/tds.sqlite 14330 >run/tds.log 2>&1 &
    echo $! >run/tds.pid
    python3 stubs/callback_api.py run/api_taken.jsonl 18080 >run/api.log 2>&1 &
    echo $! >run/api.pid
    # The host's working folder is run/: the code's E:\svcuser\callback_excel\ folder lands there.
    (cd run && exec fastcgi-mono-server4 /applications=/:"$root/src/callback_localtext/" /socket=tcp:127.0.0.1:9088 >fastcgi.log 2>&1) &
    echo $! >run/fastcgi.pid
    nginx -p "$root/" -c "$root/nginx.conf"
    for i in $(seq 60); do
        [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8088/Service1.svc)" = 200 ] && break
        sleep 1
    done
    echo "Service: POST http://127.0.0.1:8088/Service1.svc/ESB_callback_localtext_delrep"
}

case "$1" in
    start) start ;;
    stop) stop ;;
    test) dotnet build tests -nologo -v q; start; trap stop EXIT; dotnet test tests -nologo --no-build ;;
    *) echo "usage: $0 start|stop|test"; exit 2 ;;
esac
