#!/usr/bin/env bash
# Builds every project, starts the hosts the tests need on this machine, and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
. ./services.sh
dotnet build Backend.slnx
start_sql_server 14331
start_label_printer
trap 'kill $SQL_SERVER_PID' EXIT
dotnet test Backend.slnx --no-build
