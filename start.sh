#!/usr/bin/env bash
# Starts the program: the game server's stand-in (stubs/GameServer, 127.0.0.1:8000), then the Player
# (stubs/Player) with this script's arguments; the server stops when this script ends (its stdin closes).
# Server profile: ./server-profile.json (GAMESERVER_PROFILE to change; delete it to start fresh).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/GameServer/GameServer.csproj -nologo -v q >/dev/null
# The server reads its stdin from this script's fd 3 and exits when it closes.
exec 3> >(exec dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll)
SERVER_PID=$!
for _ in $(seq 1 100); do
  (exec 4<>/dev/tcp/127.0.0.1/${GAMESERVER_PORT:-8000}) 2>/dev/null && break
  sleep 0.1
done
status=0
if [ -f stubs/Player/Player.csproj ]; then
  dotnet run --project stubs/Player/Player.csproj -- "$@" || status=$?
else
  echo "stubs/Player not there yet; the server runs until Ctrl+C"
  wait "$SERVER_PID" || true
fi
exec 3>&-
wait "$SERVER_PID" 2>/dev/null || true
exit $status
