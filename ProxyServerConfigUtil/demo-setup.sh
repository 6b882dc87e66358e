#!/bin/bash
# Lays out a product configuration for the server configuration check under $SCC_DEMO (default
# /tmp/scc-demo): database by the 007 installer, Mono registry, IIS and HTTP.SYS stand-in files, and a
# certificate in the machine store. Then run, with the same environment (source this file's exports):
#   MONO_IOMAP=all mono ProxyServerConfigUtil/bin/Debug/net48/ProxyServerConfigUtil.exe [new-fqdn] [/y]
set -e
D=${SCC_DEMO:-/tmp/scc-demo}; DB=scc_demo; ROOT=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$D"
export MONO_REGISTRY_PATH=$D/registry IIS_APPLICATIONHOST_CONFIG=$D/applicationHost.config HTTPSYS_URLACL_FILE=$D/urlacl.txt MONO_IOMAP=all
P='HKEY_LOCAL_MACHINE\Software\Proxy Networks, Inc.\Proxy v10\'
ID='{5A1C0F3E-6B7D-4E21-9C3A-1D2E3F405162}'
csharp -r:"$ROOT/ProxyServerConfigUtil/bin/Debug/net48/ProxyHelperManaged.dll" -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\VisualStudio\12.0\VC\Runtimes\x86\", \"Bld\", 40664); Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\\" + ProxyHelperManaged.CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM, \"WorkstationId\", \"$ID\");"
R=""
reg() { R="$R Microsoft.Win32.Registry.SetValue(@\"$1\", \"$2\", \"$3\");"; }
for p in "Proxy Identity Manager" BrineLio; do
  reg "$P$p" SQLInstance localhost; reg "$P$p" SQLDatabase $DB; reg "$P$p" SecureSiteName "Default Web Site"; reg "$P$p" SecureSitePort 443
done
reg "${P}Proxy Gateway" SSLPort 4443; reg "${P}Proxy Gateway\Settings" DatabaseServer localhost; reg "${P}Proxy Gateway\Settings" DatabaseName $DB
reg 'HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\ProxyGatewayService' ObjectName LocalSystem
csharp -e "$R"

mysql -e "DROP DATABASE IF EXISTS $DB"
mono "$ROOT/ProxyDbInstallerCmd/bin/Debug/net48/ProxyDbInstallerCmd.exe" install localhost $DB
G=$(echo $ID | tr -d '{}' | tr A-Z a-z)
mysql $DB -e "INSERT INTO PrxComponent (ComponentId, ComponentType, ServerName, RunAs, ComponentVersion) VALUES
 ('$G',0,'old-server.example.test','LocalSystem','10.4'),('$G',1,'old-server.example.test','[ApplicationPoolIdentity]','10.4'),('$G',2,'old-server.example.test','[ApplicationPoolIdentity]','10.4');
 INSERT INTO PrxPIMSetting (SettingName, SettingValue) VALUES ('IdentityManagerRoot','https://srv.example.test/pim/'),('WebConsoleRootInternal','https://srv.example.test/'),('WebConsoleRootExternal','https://srv.example.test/')
   ON DUPLICATE KEY UPDATE SettingValue = VALUES(SettingValue);
 INSERT INTO PrxGatewayProtSetting (ProtocolName, GatewayId, IsEnabled, Port) VALUES ('SSL', '$G', 1, 4443);"

N=srv.example.test
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=$N -addext subjectAltName=DNS:$N -keyout $D/$N.key -out $D/$N.pem 2>/dev/null
openssl x509 -in $D/$N.pem -outform der -out $D/$N.cer
openssl pkcs12 -export -in $D/$N.pem -inkey $D/$N.key -out $D/$N.pfx -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c -m My $D/$N.cer >/dev/null && certmgr -importKey -c -m -p x My $D/$N.pfx >/dev/null

cat > $IIS_APPLICATIONHOST_CONFIG <<XML
<configuration><system.applicationHost>
<applicationPools><add name="PIMPool" state="Stopped"/><add name="BrineLioPool"/></applicationPools>
<sites><site name="Default Web Site" id="1">
<application path="/" applicationPool="BrineLioPool"><virtualDirectory path="/" physicalPath="$D"/></application>
<application path="/pim" applicationPool="PIMPool"><virtualDirectory path="/" physicalPath="$D"/></application>
<bindings><binding protocol="https" bindingInformation="*:443:"/><binding protocol="https" bindingInformation="*:8443:"/></bindings></site></sites>
</system.applicationHost></configuration>
XML
echo "export MONO_REGISTRY_PATH=$MONO_REGISTRY_PATH IIS_APPLICATIONHOST_CONFIG=$IIS_APPLICATIONHOST_CONFIG HTTPSYS_URLACL_FILE=$HTTPSYS_URLACL_FILE MONO_IOMAP=all" > $D/env
