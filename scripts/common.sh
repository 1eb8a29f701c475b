#!/usr/bin/env bash
# Shared steps of the test and start commands: install, build, a private MariaDB, the site folder.
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN="$ROOT/.run"
# the code joins paths with "\" as on Windows: Mono maps them to "/"
export MONO_IOMAP=all
mkdir -p "$RUN"

install_packages() {
  local need=""
  command -v mono >/dev/null || need="$need mono-complete"
  command -v fastcgi-mono-server4 >/dev/null || need="$need mono-fastcgi-server4"
  command -v nginx >/dev/null || need="$need nginx-light"
  command -v mariadbd >/dev/null || need="$need mariadb-server"
  [ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/libgdiplus.so.0 ] || ls /usr/lib/*/libgdiplus.so* >/dev/null 2>&1 || need="$need libgdiplus"
  command -v python3 >/dev/null || need="$need python3"
  command -v node >/dev/null || need="$need nodejs"
  /usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null || need="$need python3-pyftpdlib"
  if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
  fi
}

build() {
  cd "$ROOT"
  dotnet build tests/Calsarex.Tests/Calsarex.Tests.csproj -nologo -v q -clp:NoSummary
}

# db_start NAME PORT: a private MariaDB on 127.0.0.1:PORT with its data in .run/NAME, schema loaded.
db_start() {
  local dir="$RUN/db-$1" port=$2
  rm -rf "$dir"; mkdir -p "$dir"
  mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=normal >/dev/null
  mariadbd --no-defaults --user=root --datadir="$dir/data" --socket="$dir/sock" --port="$port" \
    --bind-address=127.0.0.1 --lower_case_table_names=1 --pid-file="$dir/pid" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >"$dir/log" 2>&1 &
  echo $! > "$dir/mariadbd.pid"
  for _ in $(seq 60); do [ -S "$dir/sock" ] && mariadb -S "$dir/sock" -uroot -e 'select 1' >/dev/null 2>&1 && break; sleep 0.5; done
  mariadb -S "$dir/sock" -uroot -e "CREATE DATABASE calsarex CHARACTER SET utf8mb4;
    CREATE USER 'calsarex'@'127.0.0.1' IDENTIFIED BY 'calsarex';
    GRANT ALL ON *.* TO 'calsarex'@'127.0.0.1'; FLUSH PRIVILEGES;"
  mariadb -S "$dir/sock" -uroot calsarex < "$ROOT/db/schema.sql"
}

db_stop() {
  local dir="$RUN/db-$1"
  [ -f "$dir/mariadbd.pid" ] && kill "$(cat "$dir/mariadbd.pid")" 2>/dev/null || true
  for _ in $(seq 40); do [ -S "$dir/sock" ] || break; sleep 0.25; done
}

# site_layout DIR DBPORT: Web.config, pages and shipped files from web/, the assemblies in bin/.
site_layout() {
  local site=$1 dbport=$2
  rm -rf "$site"; mkdir -p "$site/bin"
  cp -r "$ROOT/web/." "$site/"
  sed -i "s/Port=3307;/Port=$dbport;/" "$site/Web.config"
  cp "$ROOT"/bin/Debug/net48/*.dll "$site/bin/"
}

# site_start SITE PORT FCGIPORT: fastcgi-mono-server4 behind nginx on 127.0.0.1:PORT.
site_start() {
  local site=$1 port=$2 fport=$3 ng="$RUN/nginx-$2"
  mkdir -p "$ng"
  cat > "$ng/nginx.conf" <<CONF
daemon off; pid $ng/nginx.pid; error_log $ng/error.log;
events {}
http {
  access_log off; client_body_temp_path $ng; fastcgi_temp_path $ng; proxy_temp_path $ng;
  uwsgi_temp_path $ng; scgi_temp_path $ng; client_max_body_size 50m;
  server {
    listen 127.0.0.1:$port; root $site;
    location / { fastcgi_pass 127.0.0.1:$fport; include /etc/nginx/fastcgi_params; fastcgi_param HTTP_HOST \$http_host;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; }
    # a missing .html goes to the custom 404 page as IIS hands it on (the static mode builds it there)
    location ~* \.html\$ { try_files \$uri "/404.aspx?404;http://\$http_host\$uri"; }
  }
}
CONF
  fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fport" >"$ng/fastcgi.log" 2>&1 &
  echo $! > "$ng/fastcgi.pid"
  nginx -c "$ng/nginx.conf" &
  echo $! > "$ng/nginx.pid.bg"
  for _ in $(seq 60); do curl -s -o /dev/null "http://127.0.0.1:$port/" && break; sleep 0.5; done
}

# mail_start DIR PORT: the SMTP receiver stand-in (stubs/smtp_receiver.py) on 127.0.0.1:PORT, each message a file in DIR.
mail_start() {
  rm -rf "$1"; mkdir -p "$1"
  python3 "$ROOT/stubs/smtp_receiver.py" "$2" "$1" >"$1.log" 2>&1 &
  echo $! > "$1.pid"
  port_wait "$2"
}

# ftp_start DIR PORT: Debian's pyftpdlib on 127.0.0.1:PORT, user calsarex/calsarex, writable, rooted at DIR.
ftp_start() {
  rm -rf "$1"; mkdir -p "$1"
  /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$2" -w -d "$1" -u calsarex -P calsarex >"$1.log" 2>&1 &
  echo $! > "$1.pid"
  port_wait "$2"
}

port_wait() { for _ in $(seq 40); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && break; sleep 0.25; done; }

# bg_stop DIR: stops what mail_start or ftp_start started for DIR.
bg_stop() { [ -f "$1.pid" ] && kill "$(cat "$1.pid")" 2>/dev/null || true; }

site_stop() {
  local ng="$RUN/nginx-$1"
  for f in "$ng/nginx.pid.bg" "$ng/fastcgi.pid"; do [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true; done
}
