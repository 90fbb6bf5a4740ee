#!/usr/bin/env bash
# Starts an LDAP directory (slapd) on ldap://127.0.0.1:3389 (if it is not up), with its own config and data
# under $SLAPD_DIR, loaded from tests/directory.ldif. Installs slapd and ldap-utils when missing, without
# configuring or starting the package's own instance.
set -eu
url=ldap://127.0.0.1:3389/
dir=${SLAPD_DIR:-/var/lib/ldap-asetest}
if [ ! -x /usr/sbin/slapd ] || ! command -v ldapsearch >/dev/null; then
  echo "slapd slapd/no_configuration boolean true" | debconf-set-selections
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq slapd ldap-utils >/dev/null
fi
ldapsearch -x -H $url -b dc=asetest -s base >/dev/null 2>&1 && exit 0
rm -rf "$dir" && mkdir -p "$dir/data"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/nis.schema
pidfile $dir/slapd.pid
moduleload back_mdb
database mdb
suffix dc=asetest
directory $dir/data
CONF
slapadd -q -f "$dir/slapd.conf" -l "$(dirname "$0")/directory.ldif"
/usr/sbin/slapd -f "$dir/slapd.conf" -h $url
for _ in $(seq 30); do ldapsearch -x -H $url -b dc=asetest -s base >/dev/null 2>&1 && break; sleep 1; done
ldapsearch -x -H $url -b dc=asetest -s base >/dev/null
