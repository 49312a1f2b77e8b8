#!/bin/bash
# Starts Debian's prosody as the XMPP server for tests/renrovia.Tests/XmppTests.cs: virtual host
# "localhost", c2s with STARTTLS (self-signed certificate) and SASL PLAIN on 127.0.0.1:5222, two
# accounts (xmpptest1 / xmpptest1pw, xmpptest2 / xmpptest2pw).
# `.ci/xmpp-server.sh COMMAND...` runs the command while the server is up, then stops the server and
# exits with the command's status; without a command the server keeps running in the background
# until `kill $(cat $XMPP_DIR/prosody.pid)`. While another run's server holds the port, it waits for it.
set -e
XMPP_DIR=${XMPP_DIR:-/tmp/renrovia-xmpp}
if ! command -v prosody >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y prosody openssl
fi
mkdir -p "$XMPP_DIR/data"
if [ ! -f "$XMPP_DIR/localhost.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -keyout "$XMPP_DIR/localhost.key" -out "$XMPP_DIR/localhost.crt" 2>/dev/null
fi
cat > "$XMPP_DIR/prosody.cfg.lua" <<CFG
data_path = "$XMPP_DIR/data"
pidfile = "$XMPP_DIR/prosody.pid"
run_as_root = true
certificates = "$XMPP_DIR"
log = { info = "$XMPP_DIR/prosody.log" }
interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
modules_enabled = { "roster", "saslauth", "tls", "disco", "posix" }
modules_disabled = { "s2s" }
authentication = "internal_hashed"
c2s_require_encryption = true
VirtualHost "localhost"
CFG
chmod -R a+rwX "$XMPP_DIR"
prosodyctl --config "$XMPP_DIR/prosody.cfg.lua" register xmpptest1 localhost xmpptest1pw
prosodyctl --config "$XMPP_DIR/prosody.cfg.lua" register xmpptest2 localhost xmpptest2pw
# Another run's server may hold the port: wait (bounded) until it is free.
for i in $(seq 600); do
    (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null || break
    sleep 1
done
: > "$XMPP_DIR/prosody.log"
nohup prosody -F --config "$XMPP_DIR/prosody.cfg.lua" >"$XMPP_DIR/prosody.out" 2>&1 &
prosody_pid=$!
up=
for i in $(seq 60); do
    if grep -q "Failed to open server port" "$XMPP_DIR/prosody.log"; then break; fi
    if (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; then up=1; break; fi
    sleep 1
done
if [ -z "$up" ]; then
    kill $prosody_pid
    echo "prosody did not start on 127.0.0.1:5222; see $XMPP_DIR/prosody.log" >&2
    exit 1
fi
if [ $# -gt 0 ]; then
    trap 'kill $prosody_pid' EXIT
    set +e
    "$@"
    exit $?
fi
