#!/usr/bin/env bash
# Installs PostgreSQL from Debian's packages where missing, starts it and creates the role the
# program and the tests use (tms/tms, allowed to create databases).
set -euo pipefail
if ! command -v pg_ctlcluster >/dev/null 2>&1 || [ -z "$(ls /usr/lib/postgresql 2>/dev/null)" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
pg_ctlcluster "$ver" main start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='tms'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE tms LOGIN PASSWORD 'tms' CREATEDB\""
