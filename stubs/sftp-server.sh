#!/usr/bin/env bash
# Stand-in SFTP server for the SFTP Send Service: OpenSSH's sshd (Debian's openssh-server) on
# 127.0.0.1, with the user and password that the service logs in with. Does nothing when it already
# runs on that port. Usage: sftp-server.sh [PORT [sshd options...]]   (PORT defaults to 2222)
set -euo pipefail
port=${1:-2222}
shift || true

id PririVio >/dev/null 2>&1 || useradd -m PririVio
echo 'PririVio:YOUR_SFTP_PASSWORD' | chpasswd
ssh-keygen -A >/dev/null
mkdir -p /run/sshd

pidfile=/run/sshd-pririvio-$port.pid
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
	exit 0
fi
/usr/sbin/sshd -p "$port" -o ListenAddress=127.0.0.1 -o PidFile="$pidfile" -o PasswordAuthentication=yes "$@"
