#!/usr/bin/env bash
# Opens the admin app from ./run, the folder that holds C:\Skyline (the same settings as the
# service's), on $DISPLAY, or on the virtual display :77 (Xvfb) when there is none.
set -e
cd "$(dirname "$0")"
./install.sh
dotnet build Skyline.sln -nologo -v q
Zalrivex.Skyline.Converter.Common/sql/setup.sh
mkdir -p "run/C:\\Skyline"
[ -f "run/C:\\Skyline/PDFConverter.XML" ] || cp Zalrivex.Skyline.Converter.NodeService/PDFConverter.XML "run/C:\\Skyline/"
if [ -z "$DISPLAY" ]; then
  pgrep -f "Xvfb :77" >/dev/null || (setsid nohup Xvfb :77 -ac -screen 0 1024x768x24 > /dev/null 2>&1 < /dev/null &)
  export DISPLAY=:77
  sleep 1
fi
cd run
exec mono ../Zalrivex.Skyline.Converter.App/bin/Debug/net48/Zalrivex.Skyline.Converter.App.exe
