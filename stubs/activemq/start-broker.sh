#!/usr/bin/env bash
# Starts Debian's ActiveMQ broker (package activemq) in the background with activemq.xml beside this
# script: STOMP on 127.0.0.1:61613. Prints the broker's pid once the port answers.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
base=$(mktemp -d /tmp/activemq.XXXXXX)
java -Xmx256M -Djava.awt.headless=true -Djava.io.tmpdir="$base" \
  -Dactivemq.home=/usr/share/activemq -Dactivemq.base="$base" -Dactivemq.conf="$base" -Dactivemq.data="$base" \
  -jar /usr/share/activemq/bin/activemq.jar start "xbean:file:$here/activemq.xml" > "$base/broker.log" 2>&1 &
pid=$!
for i in $(seq 1 60); do
  if (echo > /dev/tcp/127.0.0.1/61613) 2>/dev/null; then echo "$pid"; exit 0; fi
  sleep 1
done
cat "$base/broker.log" >&2
kill "$pid"
exit 1
