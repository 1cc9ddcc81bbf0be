#!/usr/bin/env bash
# Opens the admin app from ./run, the folder that holds C:\Skyline (the same settings as the
# service's), on $DISPLAY, or on the virtual display :77 (Xvfb) when there is none.
set -e
cd "$(dirname "$0")"
./install.sh
dotnet build Skyline.sln -nologo -v q
003_Zalrivex/sql/setup.sh
mkdir -p "run/C:\\Skyline"
[ -f "run/C:\\Skyline/PDFConverter.XML" ] || cp 001_ZalrivexSkylineConverterNodeServ/PDFConverter.XML "run/C:\\Skyline/"
if [ -z "$DISPLAY" ]; then
  pgrep -f "Xvfb :77" >/dev/null || (setsid nohup Xvfb :77 -ac -screen 0 1024x768x24 > /dev/null 2>&1 < /dev/null &)
  export DISPLAY=:77
  sleep 1
fi
cd run
exec mono ../002_ZalrivexSkylineConverterApp/bin/Debug/net48/Zalrivex.Skyline.Converter.App.exe
