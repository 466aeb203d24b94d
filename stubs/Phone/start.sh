#!/usr/bin/env bash
# Starts the backend stand-in (stubs/Server) on 127.0.0.1:5080, then the app on the phone stand-in, which
# reads device events from standard input (see stubs/Phone/Program.cs); the backend stops with the phone.
set -euo pipefail
cd "$(dirname "$0")/../.."
dotnet build stubs/Phone/Phone.csproj -nologo -v q -clp:NoSummary
dotnet build stubs/Server/Server.csproj -nologo -v q -clp:NoSummary
dotnet run --no-build --project stubs/Server -- --urls http://127.0.0.1:5080 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.2; done
dotnet run --no-build --project stubs/Phone
