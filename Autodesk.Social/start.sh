#!/usr/bin/env bash
# Starts the Files web service at http://127.0.0.1:5044/Files.svc (endpoints upload, download,
# files): fastcgi-mono-server4 runs the host/web/ application behind nginx, with the CouchDB-style
# document server it needs (pouchdb-server on 127.0.0.1:5984). They keep running; logs and the
# started pids are under .servers/files/ at the repository root.
set -eu
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
run=.servers/files
mkdir -p $run/body $run/fastcgi $run/proxy $run/uwsgi $run/scgi
: > $run/pids
if ! (echo > /dev/tcp/127.0.0.1/5984) 2>/dev/null; then
  [ -x node_modules/.bin/pouchdb-server ] || npm install --no-audit --no-fund > .servers/npm.log 2>&1
  (cd .servers && exec ../node_modules/.bin/pouchdb-server --in-memory -o 127.0.0.1 -p 5984 > pouchdb.log 2>&1) &
  echo $! >> $run/pids
fi
web=Autodesk.Social/host/web
[ -f Autodesk.Social/bin/Release/Autodesk.Social.dll ] || dotnet build Autodesk.Social/Autodesk.Social.csproj -c Release -nologo -v q
mkdir -p $web/bin && cp Autodesk.Social/bin/Release/*.dll $web/bin/
if ! (echo > /dev/tcp/127.0.0.1/5044) 2>/dev/null; then
  fastcgi-mono-server4 /applications=/:$PWD/$web /socket=tcp:127.0.0.1:5045 > $run/fastcgi.log 2>&1 &
  echo $! >> $run/pids
  sed "s#@WEB@#$PWD/$web#" Autodesk.Social/host/nginx.conf > $run/nginx.conf
  nginx -p $PWD/$run/ -c $PWD/$run/nginx.conf > $run/nginx.log 2>&1 &
  echo $! >> $run/pids
fi
for port in 5984 5044; do
  for i in $(seq 1 60); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 1; done
done
