#!/usr/bin/env bash
# H0711KC: installs what is missing (Mono, Xvfb, a Japanese font, PostgreSQL), starts PostgreSQL on 127.0.0.1,
# creates the database h0711kc from the schema, builds, then runs the tests (test) or the program (start).
set -euo pipefail
cd "$(dirname "$0")"
root=src/0711_cs/H0711KC

need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb"
[ -n "$(fc-list :lang=ja 2>/dev/null)" ] || need="$need fonts-ipafont-gothic"
ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || need="$need postgresql"
if [ -n "$need" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

if ! pg_isready -q -h 127.0.0.1; then
  read -r ver cluster _ < <(pg_lsclusters -h | head -n 1)
  pg_ctlcluster "$ver" "$cluster" start
  for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
fi
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
export PGPASSWORD=postgres PGOPTIONS='-c client_min_messages=warning'
psql -h 127.0.0.1 -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'h0711kc'" | grep -q 1 ||
  psql -h 127.0.0.1 -U postgres -qc "CREATE DATABASE h0711kc"
psql -h 127.0.0.1 -U postgres -d h0711kc -q -f $root/H0711KC.sql

run() { if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a "$@"; fi; }
case "${1:-}" in
  test) run dotnet test $root/H0711KC.Tests ;;
  start) dotnet build -v q $root/H0711KC && run mono $root/H0711KC/bin/Debug/net48/H0711KC.exe ;;
  *) echo "usage: bash run.sh test|start" >&2; exit 2 ;;
esac
