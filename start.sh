#!/usr/bin/env bash
# Builds the site and the SQL Server stand-in, then serves the site on http://127.0.0.1:8080/
# until Ctrl-C. Usage: ./start.sh [database file, default db/delivery.db]
set -e
cd "$(dirname "$0")"
db=$(realpath -m "${1:-db/delivery.db}")
dotnet build src/site.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
mkdir -p obj/nginx
pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
trap exit INT TERM
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$db" db/schema.sql & pids+=($!)
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 & pids+=($!)
nginx -p "$PWD/" -c host/nginx.conf -e stderr -g 'daemon off;' & pids+=($!)
wait
