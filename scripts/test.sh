#!/usr/bin/env bash
# Builds everything and runs all tests on a clean checkout.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/packages.sh
bash scripts/postgres.sh
dotnet build TMS.sln -nologo -v q
dotnet test TMS.sln --no-build 2>&1 | tee /tmp/tms-test.log
grep -E "(Passed|Failed)!  - Failed:" /tmp/tms-test.log | sed -E 's/.*Failed: *([0-9]+), Passed: *([0-9]+).*/\1 \2/' \
  | awk '{f+=$1; p+=$2} END {print p " passed, " f " failed"}'
