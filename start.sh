#!/usr/bin/env bash
# Starts the server stand-in on 127.0.0.1 and the device with the app, pointed at it (FM_SERVER_URL).
# The app keeps its files in FM_APP_DIR (default: ./.app). Type commands at the device's prompt.
set -euo pipefail
cd "$(dirname "$0")"
port="${FM_SERVER_PORT:-5080}"
dotnet build stubs/Device/Device.csproj -v q -nologo >/dev/null
dotnet build stubs/Server/Server.Stub.csproj -v q -nologo >/dev/null
dotnet run --no-build --project stubs/Server/Server.Stub.csproj -- --urls "http://127.0.0.1:$port" >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 1 100); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  sleep 0.2
done
export FM_SERVER_URL="http://127.0.0.1:$port/"
export FM_APP_DIR="${FM_APP_DIR:-$PWD/.app}"
mkdir -p "$FM_APP_DIR"
dotnet run --no-build --project stubs/Device/Device.csproj
