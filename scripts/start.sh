#!/usr/bin/env bash
# Starts the program on http://127.0.0.1:5000 with PostgreSQL, a local SMTP server on
# 127.0.0.1:2525 that prints every mail it receives, and the stand-ins (stubs/).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/packages.sh
bash scripts/postgres.sh
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Debugging stdout &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
# Stand-ins (stubs/): connectors on 127.0.0.2-5.
dotnet build stubs/connector -v q -nologo >/dev/null
dotnet stubs/connector/bin/Debug/net10.0/Connector.dll &
# Card terminals (Cherry 127.0.0.21, Orga 127.0.0.22) and the card-check service on 127.0.0.23:8080.
dotnet build stubs/cardterminal -v q -nologo >/dev/null
dotnet stubs/cardterminal/bin/Debug/net10.0/CardTerminalStub.dll --cherry 127.0.0.21 --orga 127.0.0.22 --cardcheck 127.0.0.23:8080 &
export CardCheck__KmsUrl=http://127.0.0.23:8080/KMS/Checkcard CardCheck__CmsUrl=http://127.0.0.23:8080/cms/card/check
# Licence server on 127.0.0.1:5443 (always refuses); the program trusts its local CA.
python3 -u stubs/licence-server/server.py --port 5443 &
for i in $(seq 1 20); do [ -f stubs/licence-server/certs/ca.pem ] && break; sleep 0.5; done
export SSL_CERT_FILE="$PWD/stubs/licence-server/certs/ca.pem"
cd 002_TerminalManagementsystem/src/Konnektor
# The log file that the Logging page reads: beside the program unless already set.
export SERILOG_LOG_FILE_PATH="${SERILOG_LOG_FILE_PATH:-$PWD/bin/Debug/net10.0/tms.log}"
dotnet run --urls "${TMS_URLS:-http://127.0.0.1:5000}"
