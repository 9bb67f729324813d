#!/usr/bin/env bash
# Test command: installs PostgreSQL if it is missing, starts it on localhost, creates the test
# role, database and table, then builds and runs the tests. Run it as root.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
[ -d "/etc/postgresql/$version/main" ] || pg_createcluster "$version" main
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
port=$(pg_lsclusters -h | awk -v v="$version" '$1 == v && $2 == "main" { print $3 }')

runuser -u postgres -- psql -p "$port" -q -v ON_ERROR_STOP=1 <<'SQL'
DROP DATABASE IF EXISTS xdb_test;
DROP ROLE IF EXISTS xdb_test;
CREATE ROLE xdb_test LOGIN PASSWORD 'xdb_test';
CREATE DATABASE xdb_test OWNER xdb_test;
SQL
runuser -u postgres -- psql -p "$port" -q -v ON_ERROR_STOP=1 -d xdb_test \
    -c "CREATE TABLE items (id integer, name text, note text); ALTER TABLE items OWNER TO xdb_test;"

export XDB_TEST_CONNECT="Host=localhost;Port=$port;Database=xdb_test;Username=xdb_test;Password=xdb_test"
dotnet test tests
