#!/usr/bin/env bash
# Stand-in database server for the ODBC stand-ins: a PostgreSQL cluster of its own in DIR,
# listening on 127.0.0.1 only, port $PGPORT (default 54329), with database "imail", role
# "Admin" (the WorkgroupShare login) and the WorkgroupShare tables. Prints the environment to
# export. Stop it with: pg_ctl -D DIR stop (as the postgres user when run as root).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mkdir -p "$1" && cd "$1" && pwd)
port=${PGPORT:-54329}
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
as_pg() { if [ "$(id -u)" = 0 ]; then (cd / && runuser -u postgres -- "$@"); else "$@"; fi; }
[ "$(id -u)" = 0 ] && chown postgres "$dir" && chmod 700 "$dir"
[ -f "$dir/PG_VERSION" ] || as_pg "$bin/initdb" -D "$dir" -U postgres --auth=trust >/dev/null
as_pg "$bin/pg_ctl" -D "$dir" -l "$dir/server.log" -o "-h 127.0.0.1 -p $port -k $dir" -w start >/dev/null
psql() { command psql -h 127.0.0.1 -p "$port" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
psql -tc "SELECT 1 FROM pg_roles WHERE rolname = 'Admin'" | grep -q 1 || psql -c 'CREATE ROLE "Admin" LOGIN SUPERUSER'
psql -tc "SELECT 1 FROM pg_database WHERE datname = 'imail'" | grep -q 1 || psql -c 'CREATE DATABASE imail'
psql -d imail -f "$here/workgroupshare.sql"
echo "export ODBCSYSINI=$here PGHOST=127.0.0.1 PGPORT=$port PGDATABASE=imail"
