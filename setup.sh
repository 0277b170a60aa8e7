#!/bin/bash
# Installs what the tests and the example need; starts CUPS with a PDF printer (output in ~/PDF).
set -e
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel libgdiplus xvfb xauth cups printer-driver-cups-pdf poppler-utils > /dev/null
pgrep cupsd > /dev/null || cupsd
lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -o Label=1
lpadmin -d PDF
