#!/bin/bash
# Runs GeoHelper.exe under mono against the stand-in event app and checks what the app printed.
cd "$(dirname "$0")/.."
dotnet build src/GeoHelper && dotnet build stubs/EventServer || exit 1
exe=src/GeoHelper/bin/Debug/net48/GeoHelper.exe
out=$(mktemp)
passed=0
failed=0
check()
{
    if [ $? = 0 ]; then passed=$((passed + 1)); echo "ok: $1"; else failed=$((failed + 1)); echo "FAILED: $1"; fi
    : > "$out"
}

stubs/EventServer/bin/Debug/net10.0/EventServer >> "$out" &
pid=$!
until grep -q listening "$out"; do kill -0 $pid || exit 1; sleep 0.1; done
: > "$out"

GEO_LOCATION=51.5,-0.125 mono $exe
[ "$(< "$out")" = '["set_platform_location", { "location": {"latitude":51.5,"longitude":-0.125}}]' ]
check position

env -u GEO_LOCATION mono $exe
[ "$(< "$out")" = '["set_platform_location", { "location": {"error":"Permission Denied"}}]' ]
check denied

GEO_LOCATION=NaN,NaN timeout 60 mono $exe
[ $? = 0 ] && [ ! -s "$out" ]
check "unknown position"

kill $pid
GEO_LOCATION=51.5,-0.125 timeout 60 mono $exe > "$out"
[ $? = 0 ] && grep -q WebSocketException "$out"
check "no event app"

echo "$passed passed, $failed failed"
[ $failed = 0 ]
