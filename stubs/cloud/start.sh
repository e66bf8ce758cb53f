#!/bin/sh
# Starts the cloud server stand-in (cloud_server.py) in the background and prints its port once it listens.
# Usage: stubs/cloud/start.sh [PORT_FILE] [more cloud_server.py options, e.g. --seed users.json]
# The port is written to PORT_FILE (default stubs/cloud/.run/port), the log goes to stubs/cloud/.run/cloud.log
# and the server's process id to stubs/cloud/.run/pid. Point the programs at localhost:<port>.
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/.run"
port_file=${1:-$here/.run/port}
[ $# -gt 0 ] && shift
rm -f "$port_file"
python3 "$here/cloud_server.py" --port-file "$port_file" "$@" >>"$here/.run/cloud.log" 2>&1 &
echo $! >"$here/.run/pid"
i=0
while [ ! -s "$port_file" ]; do
  i=$((i + 1))
  if [ $i -gt 100 ] || ! kill -0 "$(cat "$here/.run/pid")" 2>/dev/null; then
    echo "cloud stand-in did not start, see $here/.run/cloud.log" >&2
    exit 1
  fi
  sleep 0.1
done
cat "$port_file"; echo
