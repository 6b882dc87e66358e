#!/bin/bash
# Serves the web applications over HTTPS on 127.0.0.1: nginx in front of fastcgi-mono-server4.
# / is the web console (023), /pim/ the identity manager (017). More applications go in WEB_APPS ("/vpath:folder,...").
# The root site (024) has its own server: https://localhost:WEB_ROOT_SITE_PORT/ (8444), its own fastcgi-mono-server4; its
# launch links (/wc) open the console.
# Env: WEB_HTTPS_PORT (8443), WEB_FASTCGI_PORT (9010), WEB_ROOT_SITE_PORT (8444), WEB_ROOT_FASTCGI_PORT (9011),
# WEB_RUN_DIR (web/run), PROXY_DIRECTORY_FILE
# (the directory stand-in's accounts; default web/directory.sample.txt). "web/start.sh stop" stops both.
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=${WEB_RUN_DIR:-$ROOT/web/run}
PORT=${WEB_HTTPS_PORT:-8443}
FASTCGI=${WEB_FASTCGI_PORT:-9010}
APPS=${WEB_APPS:-/:$ROOT/BrineLio,/pim:$ROOT/ProxyIdentityManager}
ROOTSITE_PORT=${WEB_ROOT_SITE_PORT:-8444}
ROOTSITE_FASTCGI=${WEB_ROOT_FASTCGI_PORT:-9011}
DB=${PROXY_DB_NAME:-RemoteControlGatewayDb}
export PROXY_DIRECTORY_FILE=${PROXY_DIRECTORY_FILE:-$ROOT/web/directory.sample.txt}
export MONO_IOMAP=all

stop() {
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    [ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
    [ -f "$RUN/fastcgi-root.pid" ] && kill "$(cat "$RUN/fastcgi-root.pid")" 2>/dev/null || true
    # A running application takes a while to exit; the next start binds the same ports.
    for f in nginx fastcgi fastcgi-root; do
        while [ -f "$RUN/$f.pid" ] && kill -0 "$(cat "$RUN/$f.pid" 2>/dev/null)" 2>/dev/null; do sleep 0.2; done
    done
    rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid" "$RUN/fastcgi-root.pid"
}
if [ "$1" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$RUN/tmp" "$ROOT/BrineLioRoot/wcapps"

# The TLS certificate, made once, and trusted by Mono so the applications can call themselves.
if [ ! -f "$RUN/server.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj /CN=localhost \
        -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -keyout "$RUN/server.key" -out "$RUN/server.crt" 2>/dev/null
fi
# It goes in place of an older localhost certificate, beside the others, in both of the user's Mono stores: the legacy
# one (certmgr) and the TLS one (new-certs, files named by OpenSSL's subject hash, as cert-sync names them).
certmgr -list -c Trust | awk '/Subject Name: *CN=localhost$/ {s=1} /Unique Hash:/ {if (s) print $3; s=0}' | xargs -rn1 certmgr -del -c Trust >/dev/null
certmgr -add -c Trust "$RUN/server.crt" >/dev/null
mkdir -p "$HOME/.config/.mono/new-certs/Trust"
cp "$RUN/server.crt" "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -hash -noout -in "$RUN/server.crt").0"

# The product database, made by the database installer, and the identity manager's settings.
if ! mysql -e "USE \`$DB\`" 2>/dev/null; then
    mono "$ROOT/ProxyDbInstallerCmd/bin/Debug/net48/ProxyDbInstallerCmd.exe" install . "$DB"
fi
# Mono checks certificate names but not IP addresses, so the canonical URL names localhost (127.0.0.1).
ROOTURL="https://localhost:$PORT"
GWID=$(sed -n 's/.*<gateway workstationID="G_{\([0-9a-fA-F-]*\)}".*/\1/p' "$ROOT/ProxyGWCSvc/ProxyGW.xml")
mysql "$DB" <<SQL
CALL PrxUpdatePIMSetting('IdentityManagerRoot', '$ROOTURL/pim/');
CALL PrxUpdatePIMSetting('WebConsoleRootInternal', '$ROOTURL/');
CALL PrxUpdatePIMSetting('WebConsoleRootExternal', '$ROOTURL/');
INSERT IGNORE INTO PrxNetworkConfig (ConfigKey, ConfigValue) VALUES ('LocalNetworkAddresses', '127.0.0.0/8,::1');
-- The sample hosted subscription, Contoso, whose tenant and accounts are in the directory sample (Hosted mode's pages).
INSERT IGNORE INTO PrxHostedSubscription (SubscriptionName) VALUES ('Contoso');
INSERT INTO PrxComponent (ComponentId, ComponentType, ServerName, PIMAPIKey)
  SELECT UUID(), 2, @@hostname, SHA2(UUID(), 256) FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM PrxComponent WHERE ComponentType = 2);
-- The web console (component 1) signs in to the identity manager with the PIM API key.
INSERT INTO PrxComponent (ComponentId, ComponentType, ServerName, PIMAPIKey)
  SELECT UUID(), 1, @@hostname, PIMAPIKey FROM PrxComponent WHERE ComponentType = 2 AND NOT EXISTS (SELECT 1 FROM PrxComponent WHERE ComponentType = 1) LIMIT 1;
INSERT INTO PrxPIMApplication (ApplicationName, PIMRedirectURI, PIMPostLogoutRedirectURI)
  SELECT 'WebConsole', '$ROOTURL/wc/', '$ROOTURL/' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM PrxPIMApplication WHERE PIMRedirectURI = '$ROOTURL/wc/');
-- The installed gateway server, as its installation records it: the gateway stand-in (its id from its data file), TCP on 2303.
INSERT INTO PrxComponent (ComponentId, ComponentType, ServerName, PIMAPIKey)
  SELECT UUID(), 0, @@hostname, PIMAPIKey FROM PrxComponent WHERE ComponentType = 2 AND NOT EXISTS (SELECT 1 FROM PrxComponent WHERE ComponentType = 0) LIMIT 1;
INSERT IGNORE INTO PrxGateway (WorkstationId, DisplayName, ServerName, IpAddress, Protocol, RunAs, GatewayVersion)
  VALUES ('$GWID', 'Gateway', 'localhost', '127.0.0.1', 'TCP', 'LocalSystem', '1.0');
INSERT IGNORE INTO PrxGatewayProtSetting (ProtocolName, GatewayId, IsEnabled, Port) VALUES ('TCP', '$GWID', 1, 2303);
SQL

fastcgi-mono-server4 --applications="$APPS" --socket=tcp:127.0.0.1:$FASTCGI --printlog=false >"$RUN/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
fastcgi-mono-server4 --applications="/:$ROOT/BrineLioRoot" --socket=tcp:127.0.0.1:$ROOTSITE_FASTCGI --printlog=false >"$RUN/fastcgi-root.log" 2>&1 &
echo $! >"$RUN/fastcgi-root.pid"
sed -e "s|@RUN@|$RUN|g" -e "s|@PORT@|$PORT|g" -e "s|@FASTCGI@|$FASTCGI|g" -e "s|@ROOTSITE_PORT@|$ROOTSITE_PORT|g" -e "s|@ROOTSITE_FASTCGI@|$ROOTSITE_FASTCGI|g" -e "s|@ROOTURL@|$ROOTURL|g" "$ROOT/web/nginx.conf.template" >"$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf" -p "$RUN"
echo "Serving $APPS at $ROOTURL, the root site at https://localhost:$ROOTSITE_PORT/ (PIM API key: mysql $DB -e 'SELECT PIMAPIKey FROM PrxComponent WHERE ComponentType=2')"
