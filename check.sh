#!/usr/bin/env bash
# Installs what the build and the tests need, builds, starts the local test servers and runs the
# tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
packages="mono-devel xvfb xauth libgdiplus openssl dovecot-imapd dovecot-pop3d python3-aiosmtpd inn2 tinyproxy dante-server"
if ! dpkg -s $packages >/dev/null 2>&1; then
	apt-get update -qq
	# inn2's set-up fails until inn.conf names a domain: name one, then finish it
	apt-get install -y -qq $packages >/dev/null || true
	sed -i 's/^#domain:.*/domain: localdomain/' /etc/news/inn.conf
	dpkg --configure -a >/dev/null
	dpkg -s $packages >/dev/null
fi
dotnet build ValroNix.csproj -nologo -v q
tests/servers/start.sh
xvfb-run -a dotnet test tests/ValroNix.Tests.csproj -nologo
