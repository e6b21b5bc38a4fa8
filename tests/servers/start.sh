#!/usr/bin/env bash
# Starts the local test servers on 127.0.0.1: dovecot (IMAP 143/993, POP3 110/995) with the user
# "test" (password "secret") in a maildir, using a self-signed certificate made here, and aiosmtpd
# (SMTP 25, smtpd.py) saving messages in /tmp/valronix-servers/smtp, and inn2 (NNTP 119; groups
# local.general and local.test take posts from localhost; local.new is listed by NEWGROUPS), and
# the proxies below.
set -euo pipefail
dir=/tmp/valronix-servers
mkdir -p $dir
wait_port() {
	for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done
	echo "no server on port $1" >&2
	return 1
}
id vmail >/dev/null 2>&1 || useradd -r -M -d /nonexistent -s /usr/sbin/nologin vmail
if [ ! -f $dir/server.pem ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=localhost/O=ValroNix Test" \
		-keyout $dir/server.key -out $dir/server.pem 2>/dev/null
fi
# S/MIME: a CA and the users alice and bob, each as PEM (certificate, key) and PFX (password "test")
if [ ! -f $dir/certs/bob.pfx ]; then
	mkdir -p $dir/certs
	cd $dir/certs
	openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=ValroNix Test CA/O=ValroNix Test" -keyout ca.key -out ca.pem 2>/dev/null
	for user in alice bob; do
		openssl req -newkey rsa:2048 -nodes -subj "/CN=$user/O=ValroNix Test/emailAddress=$user@example.com" -keyout $user.key -out $user.csr 2>/dev/null
		openssl x509 -req -in $user.csr -CA ca.pem -CAkey ca.key -set_serial 0x$(openssl rand -hex 8) -days 30 -out $user.pem 2>/dev/null
		openssl pkcs12 -export -in $user.pem -inkey $user.key -certfile ca.pem -passout pass:test \
			-keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -out $user.pfx
	done
	cd - >/dev/null
fi
# bob's certificate alone (DER), for Mono's certificate store
openssl x509 -in $dir/certs/bob.pem -outform DER -out $dir/certs/bob.cer
cp $dir/server.pem $dir/server.key /etc/news/

# dovecot
pkill -x dovecot 2>/dev/null || true
for i in $(seq 100); do pgrep -x dovecot >/dev/null || break; sleep 0.2; done
rm -rf $dir/mail $dir/dovecot-run
mkdir -p $dir/mail $dir/dovecot-run
chown vmail:vmail $dir/mail
printf "test:{PLAIN}secret\nalice:{PLAIN}wonderland\n" > $dir/users
sed "s|@DIR@|$dir|g" "$(dirname "$0")/dovecot.conf" > $dir/dovecot.conf
dovecot -c $dir/dovecot.conf </dev/null >/dev/null 2>&1
wait_port 143

# aiosmtpd (in place of the MTA that inn2 brings)
pkill -x exim4 2>/dev/null || true
[ -f $dir/smtpd.pid ] && kill $(cat $dir/smtpd.pid) 2>/dev/null || true
rm -rf $dir/smtp
mkdir -p $dir/smtp
setsid /usr/bin/python3 "$(dirname "$0")/smtpd.py" $dir/smtp $dir/server.pem $dir/server.key </dev/null >$dir/smtpd.log 2>&1 &
echo $! > $dir/smtpd.pid
wait_port 25

# inn2: connections from 127.0.0.1 go to its news reader (nnrpd), not to the feed peer; STARTTLS with
# the test certificate
sed -i 's/^\( *hostname: *\)"localhost, 127.0.0.1, ::1"/\1"127.0.0.2"/' /etc/news/incoming.conf
chown news /etc/news/server.pem /etc/news/server.key
sed -i '/^tlscertfile:/d; /^tlskeyfile:/d' /etc/news/inn.conf
printf "tlscertfile: /etc/news/server.pem\ntlskeyfile: /etc/news/server.key\n" >> /etc/news/inn.conf
su news -s /bin/sh -c "/usr/lib/news/bin/rc.news stop" </dev/null >/dev/null 2>&1 || true
for i in $(seq 100); do pgrep -x innd >/dev/null || break; sleep 0.2; done
su news -s /bin/sh -c /usr/lib/news/bin/rc.news </dev/null >$dir/innd.log 2>&1 || true
wait_port 119
grep -q "^local.new " /var/lib/news/active || su news -s /bin/sh -c "/usr/lib/news/bin/ctlinnd -s newgroup local.new y test" </dev/null >/dev/null 2>&1

# tinyproxy (HTTP tunnel on 8888, Basic user proxyuser/proxypass) and dante (SOCKS4 and SOCKS5 on
# 1080; SOCKS5 users are system users: proxyuser/proxypass)
id proxyuser >/dev/null 2>&1 || useradd -r -M -d /nonexistent -s /usr/sbin/nologin proxyuser
echo "proxyuser:proxypass" | chpasswd
for server in tinyproxy danted; do
	pkill -x $server 2>/dev/null || true
	sed "s|@DIR@|$dir|g" "$(dirname "$0")/$server.conf" > $dir/$server.conf
done
for i in $(seq 50); do pgrep -x tinyproxy >/dev/null || pgrep -x danted >/dev/null || break; sleep 0.2; done
tinyproxy -c $dir/tinyproxy.conf </dev/null >/dev/null 2>&1
danted -D -f $dir/danted.conf -p $dir/danted.pid </dev/null >/dev/null 2>&1
wait_port 8888
wait_port 1080
