#!/usr/bin/env bash
# Stops the PostgreSQL cluster that pg-start.sh started in DIR.
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
if [ "$(id -u)" = 0 ]; then (cd / && runuser -u postgres -- "$bin/pg_ctl" -D "$1" -m fast stop >/dev/null); else "$bin/pg_ctl" -D "$1" -m fast stop >/dev/null; fi
