#!/usr/bin/env bash
# Builds every part of the program and runs all tests; the last line is "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_ENV_OPTIONS=--debug
dotnet build all.sln -nologo -v q || exit 1
rm -rf TestResults
# The tests start their own database and web server on the default ports: a private network namespace (root only)
# keeps them apart from a copy of the program that is already running.
run_tests="ip link set lo up; dotnet test tests/Tests.csproj --no-build -nologo --logger 'trx;LogFileName=tests.trx' --results-directory TestResults"
if [ "$(id -u)" = 0 ] && unshare -n true 2>/dev/null; then unshare -n sh -c "$run_tests"; else sh -c "${run_tests#*; }"; fi
rc=$?
python3 - <<'PY'
import re, glob
text = "".join(open(f, encoding="utf-8").read() for f in glob.glob("TestResults/**/*.trx", recursive=True))
m = re.search(r'<Counters [^>]*passed="(\d+)" failed="(\d+)"', text)
print(f"{m.group(1)} passed, {m.group(2)} failed" if m else "0 passed, 1 failed")
PY
exit $rc
