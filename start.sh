#!/usr/bin/env bash
# Starts the course player under Mono against the local stand-ins (stubs/Portal, stubs/CloudDisk):
#  1. builds the portal, the cloud disk and the program when an output is missing or older than its sources;
#  2. once, makes a self-signed CA certificate for every https host the program uses (stubs/Portal/bin/tls,
#     which git ignores) and trusts it for Mono with cert-sync --user;
#  3. registers the cloud disk stand-in (蜂堡云盘.exe --install);
#  4. runs the portal on a free loopback port as the program's http/https proxy (log: stubs/Portal/bin/portal.log);
#  5. runs src/bin/Debug/net48/CoursePlayer.exe (arguments are passed on) and stops the portal when it ends.
# Needs an X display: DISPLAY as set, or else an Xvfb started here.
# "./start.sh --setup" does steps 1-3 only (neither builds nor runs the program) and exits.
# Mono's user store keeps a trusted certificate in a file named by its subject, so a later certificate of
# the same subject would replace it: the subject is made unique, and every start syncs the certificate again.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
cd "$ROOT"

PORTAL_OUT=stubs/Portal/bin/Debug/net48
DISK_OUT=stubs/CloudDisk/bin/Debug/net48
APP_OUT=src/bin/Debug/net48
TLS=stubs/Portal/bin/tls
LOG=stubs/Portal/bin/portal.log
say() { echo "start.sh: $*" >&2; }

# build PROJECT OUTPUT [MORE_SOURCE_DIRS...]: only when OUTPUT is missing or a source file is newer
build() {
    local proj=$1 out=$2; shift 2
    if [ ! -f "$out" ] || [ -n "$(find "$(dirname "$proj")" "$@" \( -name bin -o -name obj \) -prune -o -type f -newer "$out" -print -quit)" ]; then
        say "building $proj"
        dotnet build "$proj" -nologo -v q
    fi
}
build stubs/Portal/Portal.csproj "$PORTAL_OUT/Portal.exe"
build stubs/CloudDisk/CloudDisk.csproj "$DISK_OUT/蜂堡云盘.exe"

# The certificate names every https host in the program's sources (plus the portal's own https hosts);
# it is made again only when that list changes.
HOSTS="$({ { grep -rhoE 'https://[A-Za-z0-9.-]+' src --include='*.cs' || true; } | sed 's|https://||'
           printf '%s\n' download-center.example schoolapi.portal.example qr.courseportal.example localhost; } | sort -u)"
if [ ! -f "$TLS/cert.pfx" ] || [ "$HOSTS" != "$(cat "$TLS/hosts.txt" 2>/dev/null)" ]; then
    say "making the local TLS certificate in $TLS"
    mkdir -p "$TLS"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Course portal stand-in (local CA $(date +%Y%m%d%H%M%S) $RANDOM)" \
        -keyout "$TLS/key.pem" -out "$TLS/cert.pem" \
        -addext "subjectAltName=$(echo "$HOSTS" | sed 's/^/DNS:/' | paste -sd, -),IP:127.0.0.1" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" 2>/dev/null
    # Mono reads PKCS#12 with the classic SHA1/3DES protection, not OpenSSL 3's default AES
    openssl pkcs12 -export -in "$TLS/cert.pem" -inkey "$TLS/key.pem" -out "$TLS/cert.pfx" -passout pass: \
        -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
    echo "$HOSTS" > "$TLS/hosts.txt"
fi
cert-sync --quiet --user "$TLS/cert.pem" >/dev/null   # a no-op when Mono's user store has it already

mono "$DISK_OUT/蜂堡云盘.exe" --install >/dev/null
if [ "${1:-}" = "--setup" ]; then
    say "set up: $PORTAL_OUT/Portal.exe, $TLS/cert.pfx (trusted), $DISK_OUT/蜂堡云盘.exe (registered)"
    exit 0
fi
build src/CoursePlayer.csproj "$APP_OUT/CoursePlayer.exe" stubs/AxWMPLib stubs/PdfiumViewer stubs/CefSharp

PORTAL_PID="" XVFB_PID="" APP_PID=""
cleanup() {
    if [ -n "$APP_PID" ]; then kill "$APP_PID" 2>/dev/null || true; fi
    if [ -n "$PORTAL_PID" ]; then kill "$PORTAL_PID" 2>/dev/null; wait "$PORTAL_PID" 2>/dev/null || true; fi
    if [ -n "$XVFB_PID" ]; then kill "$XVFB_PID" 2>/dev/null || true; fi
}
trap cleanup EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

mono "$PORTAL_OUT/Portal.exe" --port 0 --pfx "$TLS/cert.pfx" > "$LOG" 2>&1 &
PORTAL_PID=$!
PORT=""
for _ in $(seq 150); do
    PORT="$(grep -o 'listening on 127.0.0.1:[0-9]*' "$LOG" | cut -d: -f2 || true)"
    [ -n "$PORT" ] && break
    kill -0 "$PORTAL_PID" 2>/dev/null || { say "the portal did not start:"; cat "$LOG" >&2; exit 1; }
    sleep 0.2
done
[ -n "$PORT" ] || { say "the portal did not report its port"; exit 1; }
say "portal on 127.0.0.1:$PORT (log: $LOG)"

if [ -z "${DISPLAY:-}" ]; then
    n=99; while [ -e "/tmp/.X$n-lock" ]; do n=$((n + 1)); done
    say "DISPLAY is not set: starting Xvfb :$n"
    Xvfb ":$n" -screen 0 1280x1024x24 >/dev/null 2>&1 &
    XVFB_PID=$!
    export DISPLAY=":$n"
    sleep 1
fi

PROXY="http://127.0.0.1:$PORT"
cd "$APP_OUT"
# run in the background and wait, so that INT/TERM reach the traps at once (and end the program too)
env -u no_proxy -u NO_PROXY http_proxy="$PROXY" https_proxy="$PROXY" HTTP_PROXY="$PROXY" HTTPS_PROXY="$PROXY" \
    MONO_IOMAP=all mono CoursePlayer.exe "$@" &
APP_PID=$!
rc=0
wait "$APP_PID" || rc=$?
APP_PID=""
exit $rc
