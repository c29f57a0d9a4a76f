#!/usr/bin/env bash
# Brings up the stand-in services on this machine, each only if it is not running yet:
# - PostgreSQL 15 (Debian's), the stand-in for the host program's Access database, on
#   127.0.0.1:54329 with the database "heilpraxis" made from schema.sql and seed.sql;
# - radicale (Debian's), the stand-in for CalDAV servers and Google's calendar, on 127.0.0.1:5232.
# Their data lives in $KALENDERSYNC_STATE (default /tmp/kalendersync).
# Usage: stubs/host/services.sh [postgres] [radicale]   (no argument: both)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=${KALENDERSYNC_STATE:-/tmp/kalendersync}
pgbin=/usr/lib/postgresql/15/bin
pgport=54329
davport=5232

as_postgres() {
  if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$*"; else sh -c "$*"; fi
}

start_postgres() {
  mkdir -p "$state/pgdata" "$state/pgsock"
  [ "$(id -u)" = 0 ] && chown postgres:postgres "$state/pgdata" "$state/pgsock" && chmod 755 "$state"
  if [ ! -f "$state/pgdata/PG_VERSION" ]; then
    as_postgres "$pgbin/initdb -D '$state/pgdata' -U postgres -A trust -E UTF8 --locale=C.UTF-8 >'$state/pgsock/initdb.log' 2>&1"
  fi
  if ! as_postgres "$pgbin/pg_ctl -D '$state/pgdata' status" >/dev/null 2>&1; then
    as_postgres "$pgbin/pg_ctl -D '$state/pgdata' -w -l '$state/pgsock/postgres.log' -o \"-p $pgport -k '$state/pgsock' -c listen_addresses=127.0.0.1\" start" >/dev/null
  fi
  local psql="psql -X -q -h 127.0.0.1 -p $pgport -U postgres"
  if [ -z "$($psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'heilpraxis'" postgres)" ]; then
    $psql -c "CREATE DATABASE heilpraxis" postgres
    $psql -v ON_ERROR_STOP=1 -f "$here/schema.sql" -f "$here/seed.sql" heilpraxis
  fi
}

start_radicale() {
  if curl -s -o /dev/null "http://127.0.0.1:$davport/"; then return; fi
  mkdir -p "$state/radicale"
  env -u PYTHONPATH -u PYTHONHOME /usr/bin/radicale --config "" --server-hosts "127.0.0.1:$davport" \
    --auth-type none --rights-type owner_only --storage-filesystem-folder "$state/radicale" \
    >"$state/radicale.log" 2>&1 &
  for _ in $(seq 50); do curl -s -o /dev/null "http://127.0.0.1:$davport/" && return; sleep 0.2; done
  echo "radicale did not start, see $state/radicale.log" >&2; return 1
}

[ $# -eq 0 ] && set -- postgres radicale
for service in "$@"; do "start_$service"; done
