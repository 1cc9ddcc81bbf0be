#!/usr/bin/env bash
# Starts the converter service here, with what it needs: MariaDB, the TDS front, the Neevia
# folders and registry value, the Skyline web site on 127.0.0.1:8080, the PDF Scheduler and an
# SMTP sink on port 25. Everything runs from ./run, which holds C:\Skyline (settings and logs).
set -e
cd "$(dirname "$0")"
root=$(pwd)
./install.sh
dotnet build Skyline.sln -nologo -v q
Zalrivex.Skyline.Converter.Common/sql/setup.sh
stubs/TdsFront/start.sh
mkdir -p "run/C:\\Skyline" run/upload run/documents run/errors run/driver
[ -f "run/C:\\Skyline/PDFConverter.XML" ] || cp Zalrivex.Skyline.Converter.NodeService/PDFConverter.XML "run/C:\\Skyline/"
mono stubs/Neevia/bin/Debug/net48/Neevia.exe run/Neevia
cd run
background() { name=$1; shift; pkill -f -- "${@: -1}" 2>/dev/null || true; setsid nohup "$@" > "$name.log" 2>&1 < /dev/null & }
background site mono "$root/stubs/SkylineSite/bin/Debug/net48/SkylineSite.exe" serve http://127.0.0.1:8080/ "$root/run/site-calls.txt"
background scheduler mono "$root/stubs/PdfScheduler/bin/Debug/net48/PdfScheduler.exe"
background smtp python3 -m smtpd -n -c DebuggingServer 127.0.0.1:25
rm -f service.lock
background service xvfb-run -a mono-service --debug -d:"$root/run" -l:"$root/run/service.lock" "$root/Zalrivex.Skyline.Converter.NodeService/bin/Debug/net48/Zalrivex.Skyline.Converter.NodeService.exe"
echo "Started. Service log: run/C:\\Skyline\\Logfiles/ConverterService.txt; site calls: run/site-calls.txt"
