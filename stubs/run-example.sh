#!/usr/bin/env bash
# Runs the example against the stand-in terminal (stubs/KrPosTerminal), with a socat pty pair as the cable.
# usage: stubs/run-example.sh AMOUNT
cd "$(dirname "$0")/.."
dotnet build -v q stubs/KrPosTerminal && dotnet build -v q example || exit 1
dir=$(mktemp -d)
socat pty,raw,echo=0,link="$dir/pos" pty,raw,echo=0,link="$dir/terminal" &
socat_pid=$!
while [ ! -e "$dir/pos" ] || [ ! -e "$dir/terminal" ]; do sleep 0.1; done
dotnet run --no-build --project stubs/KrPosTerminal -- "$dir/terminal" > >(tee "$dir/terminal.log") &
terminal_pid=$!
until grep -q ready "$dir/terminal.log" 2>/dev/null; do sleep 0.1; done
dotnet run --no-build --project example -- "$dir/pos" "$1"
code=$?
kill $terminal_pid $socat_pid
rm -rf "$dir"
exit $code
