#!/bin/sh
# Builds SQLMon and the SQL Server stand-in, starts the stand-in with its sample jobs on
# 127.0.0.1:1433 and then SQLMon, under Xvfb where there is no display. The stand-in ends with SQLMon.
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo SQLMon
dotnet build -v q -nologo stubs/SqlServer
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe --jobs stubs/SqlServer/jobs.txt &
server=$!
trap 'kill $server' EXIT
if [ -n "$DISPLAY" ]; then
    mono SQLMon/bin/Debug/net48/SQLMon.exe
else
    xvfb-run -a mono SQLMon/bin/Debug/net48/SQLMon.exe
fi
