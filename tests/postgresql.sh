#!/usr/bin/env bash
# Starts the local PostgreSQL server and makes the "tai" role and database that the SQL tests use
# through ODBC (Driver={PostgreSQL Unicode};Server=127.0.0.1;Database=tai;Uid=tai;Pwd=tai).
set -euo pipefail
cluster=$(pg_lsclusters -h | awk 'NR==1 {print $1" "$2}')
pg_ctlcluster $cluster start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='tai'\"" | grep -q 1 \
  || su postgres -c "psql -c \"CREATE ROLE tai LOGIN PASSWORD 'tai'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='tai'\"" | grep -q 1 \
  || su postgres -c "createdb -O tai tai"
