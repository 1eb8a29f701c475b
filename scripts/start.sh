#!/usr/bin/env bash
# The start command: install, build, private MariaDB with the schema, the site served on 127.0.0.1:${PORT:-8080}.
set -euo pipefail
source "$(dirname "$0")/common.sh"
install_packages
build
PORT=${PORT:-8080}
cleanup() { site_stop "$PORT"; db_stop site; }
trap cleanup EXIT INT TERM
db_start site 3308
site_layout "$RUN/site" 3308
site_start "$RUN/site" "$PORT" $((PORT + 1000))
echo "Calsarex is served at http://127.0.0.1:$PORT/ (Ctrl-C stops it)"
wait
