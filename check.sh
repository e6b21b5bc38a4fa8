#!/usr/bin/env bash
# Installs what the build and the tests need, builds, starts the local test servers and runs the
# tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
packages="mono-devel xvfb xauth libgdiplus openssl dovecot-imapd dovecot-pop3d python3-aiosmtpd"
if ! dpkg -s $packages >/dev/null 2>&1; then
	apt-get update -qq
	apt-get install -y -qq $packages >/dev/null
fi
dotnet build ValroNix.csproj -nologo -v q
tests/servers/start.sh
xvfb-run -a dotnet test tests/ValroNix.Tests.csproj -nologo
