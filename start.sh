#!/usr/bin/env bash
# Starts the stand-in server on loopback, then the phone host pointed at it; stops the server when the phone quits.
set -euo pipefail
cd "$(dirname "$0")"
port="${PORT:-5080}"
dotnet build stubs/Phone/Phone.csproj -v q -nologo >/dev/null
dotnet build stubs/Server/Server.csproj -v q -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$port" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
export SYMERIA_API_URL="http://127.0.0.1:$port/qsrmobileapi/" SYMERIA_CHAT_URL="http://127.0.0.1:$port/rest/ws/"
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll "$@"
