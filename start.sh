#!/usr/bin/env bash
# Builds the updater with its stand-ins and starts it on $DISPLAY, under xvfb-run where there is
# no display. Without STUB_DEVICES it makes a device folder with a dongle and a headset that both
# need an update.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build src/WeldeLor/WeldeLor.csproj

if [ -z "${STUB_DEVICES:-}" ]; then
    export STUB_DEVICES=$(mktemp -d)
    echo v1.0.0 > "$STUB_DEVICES/1A2B_0D01"
    echo v1.0.0 > "$STUB_DEVICES/1A2B_0D02"
fi
echo "Simulated devices: $STUB_DEVICES"

cd src/WeldeLor/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then
    exec mono WeldeLor.exe
else
    exec xvfb-run -a mono WeldeLor.exe
fi
