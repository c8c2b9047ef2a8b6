#!/usr/bin/env bash
# Installs the Debian packages the program, its stand-ins and its tests use, where missing.
set -euo pipefail
need=()
for p in python3-aiosmtpd fonts-manrope wireguard-tools wireguard-go socat "$@"; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
