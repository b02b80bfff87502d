#!/usr/bin/env bash
# Starts the program (example/) at its first scene, the licence screen, with the licence server's stand-in on loopback
# (the game's HTTP reaches it through the process's http_proxy setting); `./start.sh --no-server` starts it without.
# The user's acts are read from standard input, one a line; the program ends when its input ends.
set -u
cd "$(dirname "$0")"
dotnet build example/Example.csproj -v q -nologo >&2 || exit 1
if [ "${1:-}" != "--no-server" ]; then
	dotnet build stubs/LicenceServer/LicenceServer.csproj -v q -nologo >&2 || exit 1
	port=${LICENCE_PORT:-8899}
	dotnet stubs/LicenceServer/bin/Debug/net10.0/LicenceServer.dll "$port" &
	server=$!
	trap 'kill $server' EXIT
	export http_proxy=http://127.0.0.1:$port
	sleep 1
fi
dotnet example/bin/Debug/net10.0/Example.dll
