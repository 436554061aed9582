#!/usr/bin/env bash
# Installs what is missing, builds the back end, runs the tests and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light >/dev/null
fi
export MONO_IOMAP=all
dotnet build 005_GarreLixRDBViewControllers/GarreLix.RDB.View.csproj -nologo -v:q || { echo "0 passed, 1 failed"; exit 1; }
out=$(mktemp)
dotnet test tests/GarreLix.RDB.View.Tests -nologo 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
line=$(grep -E "(Passed|Failed)! +- Failed: +[0-9]+, Passed: +[0-9]+" "$out" | tail -n 1)
failed=$(sed -E 's/.*Failed: +([0-9]+).*/\1/' <<<"$line"); passed=$(sed -E 's/.*Passed: +([0-9]+),.*/\1/' <<<"$line")
[ -n "$line" ] || { passed=0; failed=1; }
echo "${passed} passed, ${failed} failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
