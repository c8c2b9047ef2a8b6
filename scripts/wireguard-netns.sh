#!/usr/bin/env bash
# Starts the program inside a network namespace of its own (default: tmswg), so that the
# WireGuard interfaces it brings up (wg-quick / wireguard-go) live only there, with the
# namespace's own /etc/wireguard (/etc/netns/<ns>/wireguard). PostgreSQL is reached through a
# Unix socket that socat forwards to 127.0.0.1:5432; the SMTP server (127.0.0.1:2525) and the
# program (http://127.0.0.1:5000, TMS_URLS) listen on the namespace's own loopback:
#   ip netns exec tmswg curl http://127.0.0.1:5000/...
# The namespace and its files are removed again when the script ends.
set -euo pipefail
cd "$(dirname "$0")/.."
ns="${TMS_NETNS:-tmswg}"
db="${TMS_DB_NAME:-tms}"
bash scripts/packages.sh
bash scripts/postgres.sh
ip netns add "$ns"
sock="/tmp/$ns-pg"
mkdir -p "/etc/netns/$ns/wireguard" "$sock"
cleanup() {
  kill $(jobs -p) 2>/dev/null || true
  sleep 1
  ip netns pids "$ns" | xargs -r kill 2>/dev/null || true
  ip netns del "$ns" || true
  rm -rf "/etc/netns/$ns" "$sock"
}
trap cleanup EXIT
ip netns exec "$ns" ip link set lo up
socat "UNIX-LISTEN:$sock/.s.PGSQL.5432,fork,mode=600" TCP:127.0.0.1:5432 &
ip netns exec "$ns" /usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Debugging stdout &
cd 002_TerminalManagementsystem/src/Konnektor
ip netns exec "$ns" env TMS_DB_CONNECTION="Host=$sock;Port=5432;Database=$db;Username=tms;Password=tms" \
  dotnet run --urls "${TMS_URLS:-http://127.0.0.1:5000}"
