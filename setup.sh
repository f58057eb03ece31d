#!/usr/bin/env bash
# Installs the Debian packages that the build, the back end and the tests need.
set -euo pipefail
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete cups printer-driver-cups-pdf poppler-utils redis-server python3-aiosmtpd python3-pyftpdlib
