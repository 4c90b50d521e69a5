#!/usr/bin/env bash
# Stand-in for the SERVER's MySQL 8: Debian's MariaDB, started on 127.0.0.1:3306 with a
# self-signed TLS certificate (first-run provisioning needs have_ssl = YES) and a MySQL
# administrator account ('root', password $DALLETRA_MYSQL_ADMIN_PASSWORD) for that setup.
# The data directory is the one the program's SERVER checks expect:
# <CommonApplicationData>/DalleTraLAN_DEV_MYSQL/Data, which is /usr/share/... under Mono.
# Usage: stubs/mariadb.sh [start|stop|reset]   (reset: wipe the data and start fresh)
set -euo pipefail
ROOT=/usr/share/DalleTraLAN_DEV_MYSQL
DATA=$ROOT/Data
RUN=/tmp/dalletra-mariadb
SOCK=$RUN/mysqld.sock
ADMIN_PASSWORD=${DALLETRA_MYSQL_ADMIN_PASSWORD:-standin-admin}

stop() {
    if [ -f "$RUN/mysqld.pid" ] && kill -0 "$(cat "$RUN/mysqld.pid")" 2>/dev/null; then
        local pid; pid=$(cat "$RUN/mysqld.pid")
        kill "$pid"
        for _ in $(seq 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    fi
}

start() {
    mkdir -p "$RUN"
    chown mysql:mysql "$RUN"
    if mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1; then return 0; fi
    if [ ! -f "$RUN/server-cert.pem" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" \
            -keyout "$RUN/server-key.pem" -out "$RUN/server-cert.pem" >/dev/null 2>&1
        chown mysql:mysql "$RUN"/server-*.pem
    fi
    local fresh=0
    if [ ! -d "$DATA/mysql" ]; then
        mkdir -p "$DATA"
        chown -R mysql:mysql "$DATA"
        mariadb-install-db --user=mysql --datadir="$DATA" --auth-root-authentication-method=normal >/dev/null 2>&1
        fresh=1
    fi
    # Mono's TLS client can stall a handshake for over 10 s (MySQL's connect_timeout) when several
    # connections open at once; the longer timeout lets it finish instead of being dropped.
    mariadbd --user=mysql --datadir="$DATA" --socket="$SOCK" --pid-file="$RUN/mysqld.pid" \
        --bind-address=127.0.0.1 --port=3306 --connect-timeout=60 \
        --ssl-cert="$RUN/server-cert.pem" --ssl-key="$RUN/server-key.pem" --ssl-ca="$RUN/server-cert.pem" \
        --log-error="$RUN/error.log" >/dev/null 2>&1 &
    for _ in $(seq 120); do
        mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1 && break
        sleep 0.5
    done
    if [ "$fresh" = 1 ]; then
        mariadb --socket="$SOCK" -uroot <<SQL
DELETE FROM mysql.global_priv WHERE User = '';
FLUSH PRIVILEGES;
ALTER USER 'root'@'localhost' IDENTIFIED BY '$ADMIN_PASSWORD';
CREATE USER IF NOT EXISTS 'root'@'127.0.0.1';
ALTER USER 'root'@'127.0.0.1' IDENTIFIED BY '$ADMIN_PASSWORD';
GRANT ALL PRIVILEGES ON *.* TO 'root'@'127.0.0.1' WITH GRANT OPTION;
SQL
    fi
    mariadb-admin --socket="$SOCK" -uroot -p"$ADMIN_PASSWORD" ping >/dev/null
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    reset) stop; rm -rf "${ROOT:?}"/*; start ;;
    *) echo "usage: $0 [start|stop|reset]" >&2; exit 2 ;;
esac
