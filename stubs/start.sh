#!/usr/bin/env bash
# Starts the back-end replacement on 127.0.0.1, then the app on its host, with the server setting pointed at it.
# The app's data (preferences, database, printer output) stays in run/appdata between starts.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p run
dotnet build stubs/Backend -v q -nologo >/dev/null
dotnet build stubs/Host -v q -nologo >/dev/null
dotnet run --no-build --project stubs/Backend -- --urls http://127.0.0.1:5080 --data "$PWD/run/backend.json" >run/backend.log 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.2; done
# The tablet's locale: the app is for Mexico (prices in pesos).
LANG=es_MX.UTF-8 MAUIAPP6_DATA="$PWD/run/appdata" dotnet run --no-build --project stubs/Host -- --server http://127.0.0.1:5080/api
