#!/usr/bin/env bash
# Print queue for the tests: CUPS with a queue "Comptabilite" that prints to /dev/null.
set -euo pipefail
if ! grep -q "^FileDevice Yes" /etc/cups/cups-files.conf; then
  echo "FileDevice Yes" >> /etc/cups/cups-files.conf
  pkill -x cupsd || true
  for i in $(seq 20); do pgrep -x cupsd >/dev/null || break; sleep 0.5; done
fi
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for i in $(seq 20); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
lpstat -p Comptabilite >/dev/null 2>&1 || /usr/sbin/lpadmin -p Comptabilite -E -v file:///dev/null
