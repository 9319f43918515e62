#!/usr/bin/env bash
# The start: the stand-in servers (Graph and web site, FTP) on loopback, then the example, which reads
# one command a line; the servers stop when it ends. FACEBOOK_ACCESS_TOKEN chooses the player,
# DATA the folder that keeps the servers' state and each player's device files between runs,
# NO_GRAPH=1 leaves the servers stopped (offline). Arguments NAME=VALUE set FacebookSettingsEditor.
set -eu
here=$(cd "$(dirname "$0")/.." && pwd)
data=$(mkdir -p "${DATA:-$here/.run}" && cd "${DATA:-$here/.run}" && pwd)
mkdir -p "$data/site/ojyatagimgs"
/usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null || { apt-get update -qq && apt-get install -y -qq python3-pyftpdlib; } >/dev/null
dotnet build "$here/example/Example.csproj" -nologo -v q >/dev/null
dotnet build "$here/stubs/FacebookGraph/FacebookGraph.csproj" -nologo -v q >/dev/null
pids=""
trap 'kill $pids 2>/dev/null || true' EXIT
if [ -z "${NO_GRAPH:-}" ]; then
  dotnet "$here/stubs/FacebookGraph/bin/Debug/net10.0/FacebookGraph.dll" --graph-port 5080 --state "$data/graph-state.json" \
    --site-port 5081 --site-dir "$data/site" --site-user web --site-pass webpass </dev/null >"$data/servers.log" 2>&1 &
  pids="$pids $!"
  /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d "$data/site" -u ftpuser -P ftppass >"$data/ftp.log" 2>&1 &
  pids="$pids $!"
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.2; done
fi
export UNITY_URL_MAP="https://graph.facebook.com=http://127.0.0.1:5080"
export UNITY_PERSISTENT_DATA_PATH="$data/device-${FACEBOOK_ACCESS_TOKEN:-nobody}"
dotnet "$here/example/bin/Debug/net10.0/Example.dll" "$@" 2>"$data/player.log"
