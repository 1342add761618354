#!/usr/bin/env bash
# ./run.sh       builds, serves the page at http://127.0.0.1:8080/setReportMaterialGrouping.aspx until Ctrl-C
# ./run.sh test  builds, serves it on port 8081 with a fresh database of its own and runs the tests
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-start}
port=8080 db=pos
[ "$mode" = test ] && port=8081 db=pos_test
fcgi=$((port + 1000))
run=$PWD/.run/$mode
root=$PWD/src
rm -rf "$run" && mkdir -p "$run"

dotnet build POSMySQL -c Release -nologo -v q

pids=()
stop() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; [ -z "${started_db:-}" ] || service mariadb stop >/dev/null; }
trap stop EXIT
trap 'exit 130' INT TERM
if ! mariadb -e 'SELECT 1' >/dev/null 2>&1; then service mariadb start >/dev/null; started_db=1; fi
if [ "$mode" = test ]; then
    mariadb -e "DROP DATABASE IF EXISTS $db"
    # the test site is a copy of src/ whose Web.config names the test database
    cp -r src "$run/site" && root=$run/site
    sed -i "s/Database=pos;/Database=$db;/" "$root/Web.config"
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS $db; CREATE USER IF NOT EXISTS 'pos'@'localhost' IDENTIFIED BY 'pos'; GRANT ALL ON $db.* TO 'pos'@'localhost'"
mariadb "$db" < src/App_Data/schema.sql

fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fcgi /logfile="$run/fastcgi.log" > "$run/fastcgi.out" 2>&1 &
pids+=($!)
sed -e "s|@RUN@|$run|; s|@PORT@|$port|; s|@FCGI@|$fcgi|; s|@ROOT@|$root|" nginx.conf > "$run/nginx.conf"
nginx -p "$run" -c "$run/nginx.conf" -e "$run/nginx.log" &
pids+=($!)

url=http://127.0.0.1:$port/setReportMaterialGrouping.aspx
for _ in $(seq 60); do curl -sf -o /dev/null "$url" && break; sleep 1; done
if [ "$mode" = test ]; then
    python3 tests/test_page.py "$url" "$db"
else
    echo "The page: $url (Ctrl-C stops)"
    wait
fi
