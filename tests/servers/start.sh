#!/usr/bin/env bash
# Starts the local test servers on 127.0.0.1: dovecot (IMAP 143/993, POP3 110/995) with the user
# "test" (password "secret") in a maildir, using a self-signed certificate made here, and aiosmtpd
# (SMTP 25, smtpd.py) saving messages in /tmp/valronix-servers/smtp.
set -euo pipefail
dir=/tmp/valronix-servers
mkdir -p $dir
id vmail >/dev/null 2>&1 || useradd -r -M -d /nonexistent -s /usr/sbin/nologin vmail
if [ ! -f $dir/server.pem ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=localhost/O=ValroNix Test" \
		-keyout $dir/server.key -out $dir/server.pem 2>/dev/null
fi

# dovecot
pkill -x dovecot 2>/dev/null || true
rm -rf $dir/mail $dir/dovecot-run
mkdir -p $dir/mail $dir/dovecot-run
chown vmail:vmail $dir/mail
echo "test:{PLAIN}secret" > $dir/users
sed "s|@DIR@|$dir|g" "$(dirname "$0")/dovecot.conf" > $dir/dovecot.conf
dovecot -c $dir/dovecot.conf </dev/null >/dev/null 2>&1
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/143) 2>/dev/null && break; sleep 0.2; done

# aiosmtpd
[ -f $dir/smtpd.pid ] && kill $(cat $dir/smtpd.pid) 2>/dev/null || true
rm -rf $dir/smtp
mkdir -p $dir/smtp
setsid /usr/bin/python3 "$(dirname "$0")/smtpd.py" $dir/smtp </dev/null >$dir/smtpd.log 2>&1 &
echo $! > $dir/smtpd.pid
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null && break; sleep 0.2; done
