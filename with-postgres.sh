#!/usr/bin/env bash
# Starts a throwaway PostgreSQL on localhost, exports the settings the library reads, runs the
# command it is given and stops the server whatever the command's outcome.
# Usage: ./with-postgres.sh dotnet test
set -eu
bin=$(dirname "$(readlink -f "$(command -v initdb || ls /usr/lib/postgresql/*/bin/initdb | tail -n 1)")")
as=()
[ "$(id -u)" = 0 ] && as=(runuser -u postgres --)
dir=$(mktemp -d)
[ "$(id -u)" = 0 ] && chown postgres "$dir"
export POSTGRES_HOST=localhost
export POSTGRES_PORT=${POSTGRES_PORT:-$((20000 + RANDOM % 20000))}
export PG_MICROSERVICE_DB_NAME=${PG_MICROSERVICE_DB_NAME:-zennovik}
export PG_MICROSERVICE_DB_USER=postgres
export PG_MICROSERVICE_DB_PASS=postgres
"${as[@]}" "$bin/initdb" -D "$dir/data" -U postgres -A trust >/dev/null
"${as[@]}" "$bin/pg_ctl" -D "$dir/data" -l "$dir/log" -w \
  -o "-p $POSTGRES_PORT -k $dir -c listen_addresses=localhost" start >/dev/null
trap '"${as[@]}" "$bin/pg_ctl" -D "$dir/data" -m fast stop >/dev/null; rm -rf "$dir"' EXIT
"$bin/createdb" -h localhost -p "$POSTGRES_PORT" -U postgres "$PG_MICROSERVICE_DB_NAME"
"$@"
