#!/bin/sh
# Installs the SQL Server catalog stand-in (master, sys.* views) into the local MariaDB.
# Extra arguments go to the mysql client (default: root over the local socket).
exec mysql "$@" < "$(dirname "$0")/catalog.sql"
