#!/usr/bin/env bash
# Stand-in for the shop's printers: Debian's CUPS (Mono prints System.Drawing.Printing through it)
# with the cups-pdf printer "PDF" as the default printer, so a printed receipt or report ends as a
# PDF file in ~/PDF of the user who printed (/root/PDF for root). Starts cupsd when it is not
# running (no systemd needed) and adds the printer when it is missing.
set -euo pipefail
export LC_ALL=C
if [ "$(lpstat -r 2>/dev/null)" != "scheduler is running" ]; then
    cupsd
    for _ in $(seq 60); do
        [ "$(lpstat -r 2>/dev/null)" = "scheduler is running" ] && break
        sleep 0.5
    done
fi
if ! lpstat -v PDF >/dev/null 2>&1; then
    lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd \
        -o printer-is-shared=no 2>/dev/null
fi
lpadmin -d PDF
