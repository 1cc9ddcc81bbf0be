#!/usr/bin/env bash
# Starts MariaDB (the stand-in for SQL Server), creates the SkylineConverter database and the
# login that PDFConverter.XML names, and loads the schema. Safe to run again.
set -e
here=$(cd "$(dirname "$0")" && pwd)
user=${SKYLINE_DB_USER:-skyline}
password=${SKYLINE_DB_PASSWORD:-skyline}
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS SkylineConverter;
  CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$password';
  CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$password';
  GRANT ALL PRIVILEGES ON *.* TO '$user'@'127.0.0.1';
  GRANT ALL PRIVILEGES ON *.* TO '$user'@'localhost';"
mariadb SkylineConverter < "$here/SkylineConverter.sql"
