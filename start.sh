#!/usr/bin/env bash
# Starts the wallet server replacement from stubs/ and the app in the host shell, pointed at it.
# The server's lines (captcha texts, member IDs, PINs, code cards) show in the same terminal.
set -eu
cd "$(dirname "$0")"
port=${BELROVEX_PORT:-8080}
dotnet build example/Example.csproj -nologo -v q >/dev/null
dotnet build stubs/server/WalletServer.csproj -nologo -v q >/dev/null
dotnet stubs/server/bin/Debug/net10.0/WalletServer.dll "$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.2; done
export BELROVEX_SERVER_URL=http://127.0.0.1:$port/acct/m/
export BELROVEX_ERRORS_URL=http://127.0.0.1:$port/Error/Add-Json
dotnet example/bin/Debug/net10.0/BelroVex.Example.dll
