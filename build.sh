#!/usr/bin/env bash
# Builds every part of the program and runs all tests; the last line is "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_ENV_OPTIONS=--debug
# jQuery 1.8.3 from npm: its package carries the browser build as tmp/jquery.js (its node-only dependencies are not built)
if [ ! -f 001_part/src/js/jquery.js ]; then
  npm install --prefix 001_part/src --ignore-scripts --no-package-lock --no-audit --no-fund --silent || exit 1
  cp 001_part/src/node_modules/jquery/tmp/jquery.js 001_part/src/js/jquery.js || exit 1
  rm -rf 001_part/src/node_modules
fi
# The LODOP print control's stand-in is served to the pages from the web root
cp stubs/lodop/lodop.js 001_part/src/js/lodop.js || exit 1
dotnet build all.sln -nologo -v q || exit 1
rm -rf TestResults
# The tests start their own database and web server on the default ports: a private network namespace (root only)
# keeps them apart from a copy of the program that is already running. The auto backup test needs a display, the
# net.exe stand-in and a Windows sign-in (gss-ntlmssp's user file).
export PATH=$PWD/stubs/net:$PATH NTLM_USER_FILE=${NTLM_USER_FILE:-$PWD/TestResults/ntlm-users}
mkdir -p TestResults && echo "WORKGROUP:$(id -un):rjk" > "$NTLM_USER_FILE"
run_tests="dotnet test tests/Tests.csproj --no-build -nologo --logger 'trx;LogFileName=tests.trx' --results-directory TestResults"
[ -n "${DISPLAY:-}" ] || run_tests="xvfb-run -a $run_tests"
if [ "$(id -u)" = 0 ] && unshare -n true 2>/dev/null; then unshare -n sh -c "ip link set lo up; $run_tests"; else sh -c "$run_tests"; fi
rc=$?
python3 - <<'PY'
import re, glob
text = "".join(open(f, encoding="utf-8").read() for f in glob.glob("TestResults/**/*.trx", recursive=True))
m = re.search(r'<Counters [^>]*passed="(\d+)" failed="(\d+)"', text)
print(f"{m.group(1)} passed, {m.group(2)} failed" if m else "0 passed, 1 failed")
PY
exit $rc
