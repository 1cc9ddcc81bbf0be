#!/usr/bin/env bash
# Installs the Debian packages the product needs here, when any is missing.
packages="mono-complete mariadb-server xvfb xauth mupdf-tools"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
