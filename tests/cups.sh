#!/usr/bin/env bash
# Print queue for the tests: CUPS with a queue "Comptabilite" that prints to /dev/null.
set -euo pipefail
grep -q "^FileDevice Yes" /etc/cups/cups-files.conf || echo "FileDevice Yes" >> /etc/cups/cups-files.conf
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for i in $(seq 20); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
lpstat -p Comptabilite >/dev/null 2>&1 || lpadmin -p Comptabilite -E -v file:///dev/null
