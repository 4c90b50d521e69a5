#!/usr/bin/env bash
# Starts the program on this machine with what it needs from stubs/: the MariaDB stand-in for
# the SERVER's MySQL 8, the mysqldump stand-in, the printer stand-in (stubs/cups.sh), and the
# application password that Windows would keep in the user's environment. Mono does not keep
# user environment variables, so this script keeps that password in $DALLETRA_USER_ENV (a
# stand-in for the Windows user environment): when the program has set up the SERVER in an
# earlier run, the password it generated is gone with that run, and the script gives the
# application account a new one as the MySQL administrator.
# Usage: stubs/run.sh [--unconfigured]   (--unconfigured: start as a computer with no database)
set -euo pipefail
here=$(cd "$(dirname "$0")/.." && pwd)
ADMIN_PASSWORD=${DALLETRA_MYSQL_ADMIN_PASSWORD:-standin-admin}
USER_ENV=${DALLETRA_USER_ENV:-$HOME/.config/dalletra/user-environment}
bash "$here/stubs/mariadb.sh" start
bash "$here/stubs/cups.sh"
dotnet build "$here/src/Program.csproj" -nologo -v q >/dev/null
export GICHOSQUARE_LAN_MYSQLDUMP_PATH="$here/stubs/mysqldump"

if [ "${1:-}" != "--unconfigured" ]; then
    sql() { mariadb -h127.0.0.1 -P3306 -uroot -p"$ADMIN_PASSWORD" -N -e "$1"; }
    saved=""
    [ -f "$USER_ENV" ] && saved=$(cat "$USER_ENV")
    if [ "$(sql "SELECT COUNT(*) FROM mysql.user WHERE User = 'gichosquare_lan'")" = 0 ]; then
        rm -f "$USER_ENV"   # no SERVER set up yet: the program's first run does it
        saved=""
    elif [ -z "$saved" ] || ! MYSQL_PWD="$saved" mariadb -h127.0.0.1 -ugichosquare_lan --ssl -e "SELECT 1" >/dev/null 2>&1; then
        saved="$(openssl rand -hex 32 | tr a-f A-F)!aA3"
        sql "ALTER USER 'gichosquare_lan'@'%' IDENTIFIED BY '$saved'"
        mkdir -p "$(dirname "$USER_ENV")"
        (umask 077; printf '%s' "$saved" > "$USER_ENV")
    fi
    [ -n "$saved" ] && export GICHOSQUARE_LAN_MYSQL_PASSWORD="$saved"
fi
cd "$here/src/bin/Debug/net48"
exec mono DalleTra.exe
