#!/usr/bin/env bash
# Installs what Files.Net needs from Debian's packages: Mono with ASP.NET (fastcgi-mono-server4, mcs for the
# pages), nginx, Mono.Data.Sqlite and sqlite3 (the OleDb stand-in and its database), bsdtar (the FilesRar.exe
# stand-in), libgdiplus and fonts (the sign-in code image), gcc (the kernel32 stand-in), unixODBC with the SQLite ODBC
# driver (the tests of OdbcExec). The .NET SDK is on the machine.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y --no-install-recommends mono-runtime mono-mcs mono-fastcgi-server4 nginx-light \
  libmono-system-web4.0-cil libmono-system-data4.0-cil libmono-system-drawing4.0-cil libmono-system-net-http4.0-cil \
  libmono-system-io-compression4.0-cil libmono-system-io-compression-filesystem4.0-cil ca-certificates-mono \
  libmono-sqlite4.0-cil sqlite3 libarchive-tools libgdiplus fonts-dejavu-core gcc libc6-dev \
  unixodbc libsqliteodbc
