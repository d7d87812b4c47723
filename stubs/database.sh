#!/usr/bin/env bash
# Stand-in for the host's SQL servers: installs MariaDB from Debian's packages when it is missing,
# starts it and loads database.sql.
set -euo pipefail
if ! command -v mariadbd >/dev/null && ! [ -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
fi
mariadb < "$(dirname "$0")/database.sql"
