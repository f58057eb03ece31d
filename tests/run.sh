#!/usr/bin/env bash
# Builds every project, starts the hosts the tests need on this machine, and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
. ./services.sh
dotnet build Backend.slnx
export TEST_MAIL_DIR=$(mktemp -d) TEST_FTP_DIR=$(mktemp -d)
start_sql_server 14331
start_label_printer
start_redis
start_mail_and_ftp "$TEST_MAIL_DIR" "$TEST_FTP_DIR"
trap 'kill $SQL_SERVER_PID $MAIL_PID $FTP_PID; redis-cli -p 6380 shutdown nosave >/dev/null 2>&1 || true' EXIT
dotnet test Backend.slnx --no-build
