#!/usr/bin/env bash
# Starts MariaDB on loopback (if it is not up) and makes the databases (asetest, and asetest2 for ChangeDatabase) and user that
# the tests and the README example use; then the same on a second MariaDB on 127.0.0.1:3307 (own datadir and socket), the secondary server for failover.
set -eu
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
  (mariadbd-safe --user=mysql --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
# Makes the database asetest, the user and the catalog stand-in on the server that the mariadb options given name.
setup() {
  mariadb "$@" -e "CREATE DATABASE IF NOT EXISTS asetest;
CREATE USER IF NOT EXISTS 'ase'@'localhost' IDENTIFIED BY 'ase';
CREATE USER IF NOT EXISTS 'ase'@'127.0.0.1' IDENTIFIED BY 'ase';
GRANT ALL ON asetest.* TO 'ase'@'localhost';
GRANT ALL ON asetest.* TO 'ase'@'127.0.0.1';"
  mariadb "$@" asetest < "$(dirname "$0")/../stubs/catalog.sql"
}
setup
mariadb -e "CREATE DATABASE IF NOT EXISTS asetest2;
GRANT ALL ON asetest2.* TO 'ase'@'localhost';
GRANT ALL ON asetest2.* TO 'ase'@'127.0.0.1';"
# The server's catalog procedures are there in every database, so a lookup after "use asetest2" finds them too.
mariadb asetest2 < "$(dirname "$0")/../stubs/catalog.sql"
sec=/run/mysqld/mysqld-secondary.sock
if ! mariadb-admin --socket=$sec ping >/dev/null 2>&1; then
  [ -d /var/lib/mysql-secondary/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql-secondary >/dev/null
  (mariadbd --user=mysql --datadir=/var/lib/mysql-secondary --socket=$sec --pid-file=/run/mysqld/mysqld-secondary.pid \
    --port=3307 --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin --socket=$sec ping >/dev/null 2>&1 && break; sleep 1; done
fi
setup --socket=$sec
