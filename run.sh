#!/usr/bin/env bash
# Builds the back end, then serves it: fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on
# http://127.0.0.1:8080/ (host/nginx.conf). Stays up until stopped (Ctrl-C).
set -eu
cd "$(dirname "$0")"
root=$(pwd)
if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light >/dev/null
fi
export MONO_IOMAP=all
dotnet build 005_GarreLixRDBViewControllers/GarreLix.RDB.View.csproj -nologo -v:q
state="$root/host/run"; mkdir -p "$state"
nginx -p "$state" -c "$root/host/nginx.conf" -g "pid $state/nginx.pid;"
trap 'nginx -p "$state" -c "$root/host/nginx.conf" -g "pid $state/nginx.pid;" -s stop' EXIT
app="$root/005_GarreLixRDBViewControllers"
# Started in the background, the server ignores Ctrl-C. On Ctrl-C or TERM a change of Web.config
# makes ASP.NET end the application first (Application_End saves App_Data/MembershipPlus/Data/*.xtable);
# a killed mono server would not run Application_End, and data added since the start would be lost.
fastcgi-mono-server4 /applications=/:"$app/" /socket=tcp:127.0.0.1:9000 &
server=$!
stop() {
  touch "$state/stop" "$app/Web.config"
  for _ in $(seq 60); do [ -n "$(find "$app/App_Data/MembershipPlus/Data" -name UsersRoleHistory.xtable -newer "$state/stop")" ] && break; sleep 0.5; done
  kill $server; wait $server || true
}
trap 'stop; exit 130' INT TERM
wait $server
