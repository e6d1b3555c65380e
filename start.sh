#!/usr/bin/env bash
# Builds the site and serves it on http://127.0.0.1:8080/ until Ctrl-C.
set -e
cd "$(dirname "$0")"
dotnet build src/site.csproj -nologo -v q
mkdir -p obj/nginx
trap 'nginx -p "$PWD/" -c host/nginx.conf -s stop 2>/dev/null; kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c host/nginx.conf -e stderr -g 'daemon off;' &
wait
