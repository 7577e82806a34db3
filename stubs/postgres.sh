#!/usr/bin/env bash
# Starts the machine's PostgreSQL 15 cluster, the database that the SMO and SQL Server login
# stand-ins work against, and makes the login role "sourcery" (password "sourcery", CREATEDB)
# that the README, the tests and the examples use. Run it as root.
set -e
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
SELECT 'CREATE ROLE sourcery LOGIN CREATEDB PASSWORD ''sourcery''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'sourcery')
\gexec
SQL
