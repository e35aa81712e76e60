#!/usr/bin/env bash
# Starts the updater as a user would, with the stand-ins: the download server (nginx.conf serving www/),
# the kernel32 INI calls (kernel32/) and a working folder holding C:\Aves (first argument, default /tmp/aves-updater).
set -eu
PATH=$PATH:/usr/sbin
stubs=$(cd "$(dirname "$0")" && pwd)
work=${1:-/tmp/aves-updater}
make -s -C "$stubs/kernel32"
dotnet build "$stubs/../src/DownloaderAndUpdaterApplication" -nologo -v q
if [ ! -d "$work/C:\\Aves/Prog" ]
then
    mkdir -p "$work/C:\\Aves/Prog" "$work/server"
    printf '[Abal~Environ]\r\nATIPSERVER=%s\r\n' "$work/server" > "$work/C:\\Aves/AvesNet.ini"
fi
server=$(mktemp -d)
ln -s "$stubs/www" "$server/www"
nginx -p "$server/" -e error.log -c "$stubs/nginx.conf" &
nginx_pid=$!
trap 'kill $nginx_pid; rm -rf "$server"' EXIT
display=
[ -n "${DISPLAY:-}" ] || display="xvfb-run -n 99 -s -ac"
cd "$work"
http_proxy=http://127.0.0.1:8642 LD_PRELOAD="$stubs/kernel32/libkernel32.so" $display mono "$stubs/../src/DownloaderAndUpdaterApplication/bin/Debug/net48/DownloaderAndUpdaterApplication.exe"
