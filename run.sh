#!/usr/bin/env bash
# ./run.sh       installs what is missing, builds the stand-ins, starts everything and serves the site
# ./run.sh test  the same on a new database, then runs the tests and stops what it started
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8080}
fcgi_port=${FASTCGI_PORT:-9000}
export SQLSERVER_PORT=${SQLSERVER_PORT:-1433}
database=${DATABASE:-backoffice}
[ "$1" = test ] && database=backoffice_test
export PG_CONNECTION="Host=127.0.0.1;Username=postgres;Password=postgres;Database=$database"
run="$here/.run"
mkdir -p "$run"

if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null || ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel mono-fastcgi-server4 nginx-light postgresql >/dev/null
fi
dotnet build -v q -nologo "$here/stubs/DevExpress"
dotnet build -v q -nologo "$here/stubs/SqlServer"

pg=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$pg" main start 2>/dev/null || true
su postgres -c "psql -q -c \"alter user postgres password 'postgres'\""
[ "$1" = test ] && su postgres -c "dropdb --if-exists $database"

pids=()
stop() { kill "${pids[@]}" 2>/dev/null; wait 2>/dev/null; }
trap stop EXIT
wait_port() {
    for i in $(seq 120); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return; sleep 1; done
    echo "nothing listens on port $1" >&2; exit 1
}

dotnet "$here/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" "$here/db" > "$run/sqlserver.log" 2>&1 &
pids+=($!)
wait_port "$SQLSERVER_PORT"
fastcgi-mono-server4 --applications=/:"$here/src" --socket=tcp:127.0.0.1:$fcgi_port > "$run/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$port;
        root $here/src;
        location / {
            fastcgi_pass 127.0.0.1:$fcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" &
pids+=($!)
wait_port "$port"
wait_port "$fcgi_port"

if [ "$1" = test ]; then
    SITE_URL="http://127.0.0.1:$port/" dotnet test "$here/tests"
    exit $?
fi
echo "Open http://127.0.0.1:$port/SignIn.aspx (Ctrl-C stops)"
wait
