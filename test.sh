#!/usr/bin/env bash
# Installs what is missing, starts what the tests need, builds everything and runs all tests.
# Prints the closing line "N passed, N failed".
set -e
cd "$(dirname "$0")"
./install.sh
Zalrivex.Skyline.Converter.Common/sql/setup.sh
dotnet build Skyline.sln -nologo -v q
stubs/TdsFront/start.sh
rm -rf tests/Skyline.Tests/TestResults
set +e
xvfb-run -a dotnet test tests/Skyline.Tests --no-build --logger "trx;LogFileName=results.trx"
status=$?
set -e
trx=tests/Skyline.Tests/TestResults/results.trx
if [ ! -f "$trx" ]; then
  echo "0 passed, 1 failed"
  exit 1
fi
passed=$(grep -o 'passed="[0-9]*"' "$trx" | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' "$trx" | head -1 | grep -o '[0-9]*')
echo "$passed passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ]
