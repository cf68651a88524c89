#!/usr/bin/env bash
# Sets this machine up for the plug-ins (idempotent, as root): Mono, unixODBC with MariaDB's ODBC driver,
# a MariaDB server loaded with crm.sql, and the registration of the ACE stand-in.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mono-devel unixodbc odbc-mariadb mariadb-server >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel unixodbc odbc-mariadb mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb < crm.sql
# The ACE provider of stubs/ADODB, registered as the Access Database Engine's installer would: the key
# DAO.DBEngine.120 under HKEY_CLASSES_ROOT, which is this folder in Mono's registry.
mkdir -p /etc/mono/registry/ClassesRoot/dao.dbengine.120
