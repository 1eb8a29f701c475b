#!/usr/bin/env bash
# The test command: install, build, private MariaDB, site, mail and FTP servers, the xunit tests under mono, "N passed, N failed".
set -euo pipefail
source "$(dirname "$0")/common.sh"
install_packages
build
DBPORT=${CALSAREX_DB_PORT:-3307} WEBPORT=${CALSAREX_WEB_PORT:-8181}
export CALSAREX_SMTP_PORT=${CALSAREX_SMTP_PORT:-$((WEBPORT + 2000))} CALSAREX_FTP_PORT=${CALSAREX_FTP_PORT:-$((WEBPORT + 3000))}
export CALSAREX_MAIL_DIR="$RUN/mail-test" CALSAREX_FTP_DIR="$RUN/ftp-test"
cleanup() { site_stop "$WEBPORT"; db_stop test; bg_stop "$CALSAREX_MAIL_DIR"; bg_stop "$CALSAREX_FTP_DIR"; }
trap cleanup EXIT
db_start test "$DBPORT"
mail_start "$CALSAREX_MAIL_DIR" "$CALSAREX_SMTP_PORT"
ftp_start "$CALSAREX_FTP_DIR" "$CALSAREX_FTP_PORT"
TESTBIN="$ROOT/tests/Calsarex.Tests/bin/Debug/net48"
sed -i "s/Port=[0-9]*;/Port=$DBPORT;/" "$TESTBIN/Calsarex.Tests.dll.config"
export CALSAREX_SITE="$RUN/site-test" CALSAREX_URL="http://127.0.0.1:$WEBPORT"
site_layout "$CALSAREX_SITE" "$DBPORT"
sed -i "s|<Port>[0-9]*</Port>|<Port>$CALSAREX_SMTP_PORT</Port>|" "$CALSAREX_SITE/admin/Config/EmailConfig.config"
sed -i "s|<FtpAddress>.*</FtpAddress>|<FtpAddress>127.0.0.1:$CALSAREX_FTP_PORT</FtpAddress>|; s|<FtpUserName>.*</FtpUserName>|<FtpUserName>calsarex</FtpUserName>|; s|<FtpPassword>.*</FtpPassword>|<FtpPassword>calsarex</FtpPassword>|" "$CALSAREX_SITE/admin/Config/UploadConfig.config"
cp "$TESTBIN/Calsarex.Tests.dll" "$CALSAREX_SITE/bin/"
site_start "$CALSAREX_SITE" "$WEBPORT" $((WEBPORT + 1000))
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
mono "$runner" "$TESTBIN/Calsarex.Tests.dll" -noshadow -xml "$RUN/results.xml" | tee "$RUN/test.log"
set -e
read -r total failed errors < <(python3 - "$RUN/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
t=f=e=0
try:
    for a in ET.parse(sys.argv[1]).getroot().iter('assembly'):
        t+=int(a.get('total',0)); f+=int(a.get('failed',0)); e+=int(a.get('errors',0))
except Exception: pass
print(t, f, e)
PY
)
failed=$((failed + errors))
passed=$((total - failed))
echo "$passed passed, $failed failed"
[ "$total" -gt 0 ] && [ "$failed" -eq 0 ]
