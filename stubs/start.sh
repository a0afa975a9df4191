#!/usr/bin/env bash
# Starts the stand-in server (stubs/GeosServer) and, against it, GEOS on the stand-in phone
# (stubs/Phone), which reads the user's commands from stdin and prints the screen after each.
# The server stops when the phone ends. GEOS_SERVER_PORT picks the port (default 5080),
# GEOS_PHONE_HOME the phone's folder (default: geos-phone in the temp folder).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build GEOS.sln -v q -nologo >&2
port=${GEOS_SERVER_PORT:-5080}
dotnet stubs/GeosServer/bin/Debug/net10.0/GeosServer.dll "http://127.0.0.1:$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
GEOS_API_URL="http://127.0.0.1:$port/GEOS/API/" dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
