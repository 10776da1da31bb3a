#!/usr/bin/env bash
# Installs and starts MariaDB where needed, loads src/schema.sql, builds the app and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
DB_PASSWORD=YOUR_DB_PASSWORD   # the root password that LoginWnd and TmperShowWnd connect with

if ! command -v mariadbd >/dev/null && ! command -v mysqld >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mysqladmin ping --silent 2>/dev/null; then
    service mariadb start
fi
# root keeps its socket login and gets the password for TCP connections (the client's and the tests').
mysql -u root -e "ALTER USER 'root'@'localhost' IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('$DB_PASSWORD')"
mysql -u root < src/schema.sql

dotnet build src/Client.csproj
dotnet test tests/Client.Tests
