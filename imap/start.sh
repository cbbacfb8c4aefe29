#!/bin/bash
# Starts the local test IMAP server (dovecot) on 127.0.0.1.
#   IMAP_RUN_DIR       run directory: config, log, sockets, mail store (default /tmp/pstwizard-imap)
#   IMAP_PORT          port (default 10143)
#   IMAP_MAX_MAIL_SIZE largest message accepted, dovecot size syntax (default 200M)
# Account: tester / secret. "--fresh" empties the mail store first.
# Needs Debian's dovecot-imapd; run as root. An earlier instance of the same run dir is stopped first.
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
run_dir="${IMAP_RUN_DIR:-/tmp/pstwizard-imap}"
port="${IMAP_PORT:-10143}"
max_size="${IMAP_MAX_MAIL_SIZE:-200M}"

command -v dovecot >/dev/null || { echo "dovecot not found: apt-get install dovecot-imapd" >&2; exit 1; }

"$here/stop.sh"

mkdir -p "$run_dir"
run_dir="$(cd "$run_dir" && pwd)"
[ "$run_dir" != "/" ] || { echo "IMAP_RUN_DIR must not be /" >&2; exit 1; }
if [ "${1:-}" = "--fresh" ]; then
    rm -rf "$run_dir/mail"
fi
# Sockets of an earlier run are not reused.
rm -rf "$run_dir/run"
mkdir -p "$run_dir/run" "$run_dir/state" "$run_dir/mail"
chmod 755 "$run_dir"

# Mail is stored as the unprivileged user nobody.
mail_uid="$(id -u nobody)"
mail_gid="$(id -g nobody)"
chown "$mail_uid:$mail_gid" "$run_dir/mail"

install -m 644 "$here/users" "$run_dir/users"
sed -e "s|@RUN_DIR@|$run_dir|g" -e "s|@PORT@|$port|g" -e "s|@MAX_MAIL_SIZE@|$max_size|g" \
    -e "s|@MAIL_UID@|$mail_uid|g" -e "s|@MAIL_GID@|$mail_gid|g" \
    "$here/dovecot.conf.in" > "$run_dir/dovecot.conf"

dovecot -c "$run_dir/dovecot.conf"

for _ in $(seq 1 100); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        echo "IMAP server on 127.0.0.1:$port (run dir $run_dir)"
        exit 0
    fi
    sleep 0.1
done
echo "IMAP server did not answer on 127.0.0.1:$port; see $run_dir/dovecot.log" >&2
exit 1
