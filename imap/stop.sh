#!/bin/bash
# Stops the local test IMAP server started by start.sh for the same IMAP_RUN_DIR (default /tmp/pstwizard-imap).
# Does nothing when it is not running.
set -euo pipefail

run_dir="${IMAP_RUN_DIR:-/tmp/pstwizard-imap}"
pid_file="$run_dir/run/master.pid"

[ -f "$pid_file" ] || exit 0
pid="$(cat "$pid_file")"
# Only a dovecot master still running under that pid is stopped.
if [ "$(cat "/proc/$pid/comm" 2>/dev/null)" = "dovecot" ] && [ -f "$run_dir/dovecot.conf" ]; then
    dovecot -c "$run_dir/dovecot.conf" stop
    for _ in $(seq 1 100); do
        kill -0 "$pid" 2>/dev/null || break
        sleep 0.1
    done
fi
rm -f "$pid_file"
