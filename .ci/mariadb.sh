#!/usr/bin/env bash
# MariaDB for the player store and the sign-in service: its own mariadbd on 127.0.0.1, its own
# data folder, the database and its user. Installs Debian's mariadb-server when it is missing
# (as root). Nothing happens twice: a server already answering on the port is kept.
# It prints the connection string for WOH_PLAYER_DB_CONNECTION_STRING:
#     export WOH_PLAYER_DB_CONNECTION_STRING="$(bash .ci/mariadb.sh)"
# Settings: WOH_DB_PORT (3307), WOH_DB_DIR (/tmp/woh-mariadb-<port>), WOH_DB_NAME (woh),
# WOH_DB_USER (woh), WOH_DB_PASSWORD (woh-local).
set -euo pipefail
WOH_DB_PORT="${WOH_DB_PORT:-3307}"
WOH_DB_DIR="${WOH_DB_DIR:-/tmp/woh-mariadb-$WOH_DB_PORT}"
WOH_DB_NAME="${WOH_DB_NAME:-woh}"
WOH_DB_USER="${WOH_DB_USER:-woh}"
WOH_DB_PASSWORD="${WOH_DB_PASSWORD:-woh-local}"
export PATH="$PATH:/usr/sbin:/usr/bin"
socket="$WOH_DB_DIR/mysqld.sock"

if ! command -v mariadbd >/dev/null || ! command -v mariadb-install-db >/dev/null; then
    apt-get update >&2
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server >&2
fi

as_admin() { mariadb --no-defaults --socket="$socket" -u "$(id -un)" "$@"; }

if ! as_admin -e "SELECT 1" >/dev/null 2>&1; then
    mkdir -p "$WOH_DB_DIR"
    if [ ! -d "$WOH_DB_DIR/data/mysql" ]; then
        mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$WOH_DB_DIR/data" \
            --auth-root-authentication-method=socket >"$WOH_DB_DIR/install.log" 2>&1
    fi
    # Detached from this shell's output, so whoever reads it is not held open by the server.
    setsid mariadbd --no-defaults --user="$(id -un)" --datadir="$WOH_DB_DIR/data" \
        --bind-address=127.0.0.1 --port="$WOH_DB_PORT" --socket="$socket" \
        --pid-file="$WOH_DB_DIR/mysqld.pid" --log-error="$WOH_DB_DIR/error.log" \
        </dev/null >"$WOH_DB_DIR/mysqld.out" 2>&1 &
    for _ in $(seq 1 60); do
        as_admin -e "SELECT 1" >/dev/null 2>&1 && break
        sleep 0.5
    done
    as_admin -e "SELECT 1" >/dev/null || { cat "$WOH_DB_DIR/error.log" >&2; exit 1; }
fi

as_admin <<SQL
CREATE DATABASE IF NOT EXISTS \`$WOH_DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
CREATE USER IF NOT EXISTS '$WOH_DB_USER'@'127.0.0.1' IDENTIFIED BY '$WOH_DB_PASSWORD';
GRANT ALL PRIVILEGES ON \`$WOH_DB_NAME\`.* TO '$WOH_DB_USER'@'127.0.0.1';
SQL

echo "Server=127.0.0.1;Port=$WOH_DB_PORT;Database=$WOH_DB_NAME;User ID=$WOH_DB_USER;Password=$WOH_DB_PASSWORD"
