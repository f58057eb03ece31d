#!/usr/bin/env bash
# Starts the label-printing back end with what it needs: the SQL Server stand-in with the schemas
# on 127.0.0.1:14330 (as 001_zenriFen/App.config names it), cupsd and the LabelPDF queue.
set -euo pipefail
cd "$(dirname "$0")"
. ./services.sh
dotnet build Backend.slnx
start_sql_server 14330
start_label_printer
trap 'kill $SQL_SERVER_PID' EXIT
mono 001_zenriFen/bin/Debug/net48/zenriFen.exe
