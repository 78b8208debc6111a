#!/usr/bin/env bash
# Builds everything and runs all the tests under mono, with the servers the tests need on 127.0.0.1:
# moto's S3 server (port 5005) and pouchdb-server, a CouchDB-style document server (port 5984).
# Prints "N passed, N failed" and exits non-zero when a test fails or errors.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
mkdir -p .servers
# The servers are shared by every checkout on this machine and left running; the pids of those started here go to
# .servers/moto.pid and .servers/pouchdb.pid, by which .ci/run stops them.
exec 9> /tmp/backend-test-servers.lock
flock 9
if [ ! -d .servers/pydeps/flask_cors ]; then
  mkdir -p .servers/pydeps && cp -r /usr/lib/python3/dist-packages/flask_cors .servers/pydeps/
fi
if ! (echo > /dev/tcp/127.0.0.1/5005) 2>/dev/null; then
  PYTHONPATH=.servers/pydeps setsid moto_server -H 127.0.0.1 -p 5005 > .servers/moto.log 2>&1 < /dev/null 9>&- &
  echo $! > .servers/moto.pid
fi
if ! (echo > /dev/tcp/127.0.0.1/5984) 2>/dev/null; then
  [ -x node_modules/.bin/pouchdb-server ] || npm install --no-audit --no-fund > .servers/npm.log 2>&1
  (cd .servers && { setsid ../node_modules/.bin/pouchdb-server --in-memory -o 127.0.0.1 -p 5984 > pouchdb.log 2>&1 < /dev/null 9>&- & echo $! > pouchdb.pid; })
fi
for port in 5005 5984; do
  for i in $(seq 1 60); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 1; done
done
exec 9>&-

dotnet build Backend.sln -c Release -nologo -v q || exit 1
# The Files web service on 127.0.0.1:5044, for its client tests.
if ! (echo > /dev/tcp/127.0.0.1/5044) 2>/dev/null; then
  bash Autodesk.Social/start.sh || exit 1
  started=($(cat .servers/files/pids))
  trap 'kill "${started[@]}" 2>/dev/null; true' EXIT
fi
out=tests/bin/Release
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe "$out/Tests.dll" -parallel none "$@" | tee .servers/xunit.log
summary=$(grep -E "Total: [0-9]+" .servers/xunit.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -n "$summary" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$failed" = 0 ] && [ "$errors" = 0 ]
