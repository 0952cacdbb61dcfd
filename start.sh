#!/usr/bin/env bash
# Starts the SQL Server stand-in and the desktop program dorvaRen, which serves the web application.
# Settings, data, backups and logs live in run/ (made on the first start); the port is Port in server.ini.
set -u
cd "$(dirname "$0")"
here=$PWD run=$PWD/run exe=002_dorvaRen/src/bin/Debug/net48
mkdir -p "$run/data" "$run/backup" "$run/log"
[ -f "$exe/dorvaRen.exe" ] && [ -f 001_part/src/js/jquery.js ] || { echo "Build it first: bash build.sh"; exit 1; }
# Windows sign-in for "integrated security=SSPI" (the auto backup): gss-ntlmssp reads this user file.
export NTLM_USER_FILE=$run/ntlm-users
echo "WORKGROUP:$(id -un):rjk" > "$NTLM_USER_FILE"
export PATH=$here/stubs/net:$PATH MONO_IOMAP=all
[ -f "$exe/server.ini" ] || cat > "$exe/server.ini" <<INI
[DataBase]
AutoBackup=True
BackupType=day
BackupTime=12:00:00
BackupPath=$run/backup
[Other]
Port=8080
Start With Windows=False
Starts minimized=False
Save Log out=True
LogPath=$run/log
INI
dotnet stubs/sqlserver/bin/Debug/net10.0/sqlserver.dll --data "$run/data" &
db=$!
trap 'kill $db' EXIT
port=$(sed -n 's/^Port=//p' "$exe/server.ini")
echo "Open http://localhost:$port/default.aspx (account admin, password admin)"
if [ -n "${DISPLAY:-}" ]; then mono "$exe/dorvaRen.exe" "$here/001_part/src"
else xvfb-run -a mono "$exe/dorvaRen.exe" "$here/001_part/src"; fi
