#!/bin/sh
# Starts the local CDN (a static file server on stubs/cdn, at the address the shipped GameConfig
# names) and the start example; pass --embedded for the embedded-client mode.
cd "$(dirname "$0")/.." || exit 1
dotnet build example/Start.csproj -v q -nologo || exit 1
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/cdn >/dev/null 2>&1 &
server=$!
tries=0
until python3 -c 'import urllib.request; urllib.request.urlopen("http://127.0.0.1:8765/", timeout=1)' 2>/dev/null; do
    tries=$((tries + 1))
    [ $tries -ge 50 ] && break
    sleep 0.1
done
dotnet run --no-build --project example/Start.csproj -- "$@"
status=$?
kill $server
exit $status
