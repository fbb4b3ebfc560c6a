#!/usr/bin/env bash
# Starts a throwaway PostgreSQL server for the ODBC test of tests/Data.Tests (trust login on
# localhost, port 54329, database datatests). Needs the postgresql and odbc-postgresql packages.
set -e
bin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
tmp=${TMPDIR:-/tmp}
dir=$tmp/datatests-pgdata
as=""
[ "$(id -u)" = 0 ] && as="runuser -u postgres --"
if [ ! -f "$dir/PG_VERSION" ]; then
  mkdir -p "$dir"
  if [ -n "$as" ]; then chown postgres "$dir"; fi
  $as "$bin/initdb" -D "$dir" -A trust -U postgres >/dev/null
fi
$as "$bin/pg_ctl" -D "$dir" -l "$dir/log" -o "-p 54329 -k $tmp -c listen_addresses=localhost" -w status >/dev/null 2>&1 ||
  $as "$bin/pg_ctl" -D "$dir" -l "$dir/log" -o "-p 54329 -k $tmp -c listen_addresses=localhost" -w start >/dev/null
$as "$bin/psql" -h $tmp -p 54329 -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname='datatests'" | grep -q 1 ||
  $as "$bin/createdb" -h $tmp -p 54329 -U postgres datatests
