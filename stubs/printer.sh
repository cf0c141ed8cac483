#!/bin/sh
# Stand-in printer: starts CUPS (cupsd) with a cups-pdf printer named PDF as the default
# destination. A printed job lands as a PDF in ~/PDF.
set -e
pgrep -x cupsd >/dev/null || cupsd
until lpstat -r >/dev/null 2>&1; do sleep 1; done
lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
lpstat -d
