#!/usr/bin/env bash
# bash run.sh test   installs what is missing, builds, runs the tests under Xvfb with Azurite, stops what it started
# bash run.sh start  builds and starts the program under Xvfb with Azurite and the telemetry ingestion stand-in
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth
fi
command -v azurite-blob >/dev/null || npm install -g azurite@3.37.0

data=$(mktemp -d)
pids=()
trap 'kill -KILL "${pids[@]}" 2>/dev/null || true; rm -rf "$data"' EXIT
azurite-blob --blobHost 127.0.0.1 --location "$data/azurite" --silent &
pids+=($!)
for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/10000) 2>/dev/null && break; sleep 0.2; done

case "${1:-}" in
test)
    dotnet build tests/Tests.csproj
    cd tests/bin/Debug/net48
    # the tests keep their settings and logs in a folder of their own
    XDG_CONFIG_HOME="$data/config" XDG_DATA_HOME="$data/data" xvfb-run -a timeout 900 mono Tests.exe
    ;;
start)
    dotnet build 001_ValreRia/src/ValreRia/ValreRia/ValreRia.csproj
    node "$top/stubs/ingestion.js" &
    pids+=($!)
    cd 001_ValreRia/src/ValreRia/ValreRia/bin/Debug/net48
    xvfb-run -a mono "QUALENIA Scanner Connect.exe"
    ;;
*)
    echo "usage: bash run.sh test|start" >&2
    exit 2
    ;;
esac
