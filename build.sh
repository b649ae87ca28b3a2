#!/usr/bin/env bash
# Installs what the parts need (Mono from Debian's packages), builds every part and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
# xdg-utils: Mono opens a document (the help page) through xdg-open.
if ! command -v mono-service >/dev/null || ! command -v signcode >/dev/null || ! command -v xdg-open >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-devel xdg-utils >/dev/null
fi
dotnet build VersaAIPlus.slnx -nologo -v q
# The native device layer's, the WLAN API's and user32's stand-ins, where Mono finds
# DllImport("NativeWrapper.dll"), DllImport("wlanapi.dll") and DllImport("user32.dll").
gcc -shared -fPIC -O2 -Wall -o bin/libNativeWrapper.so stubs/native/NativeWrapper.c stubs/native/description.c
gcc -shared -fPIC -O2 -Wall -o bin/libwlanapi.so stubs/native/wlanapi.c stubs/native/description.c
gcc -shared -fPIC -O2 -Wall -o bin/libuser32.so stubs/native/user32.c stubs/native/description.c
packages=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
export MONO_IOMAP=all
out=$(mktemp)
status=0
# In the test process itself: unloading a test AppDomain can hang Mono at the end of the run. The
# runner sits in bin/, so that the process's base folder is the programs' own, as when they run.
cp "$packages"/xunit.runner.console/2.9.3/tools/net48/{xunit.console.exe,xunit.console.exe.config,xunit.runner.*.dll} bin/
timeout 900 mono bin/xunit.console.exe bin/Tests.dll -noshadow -noappdomain </dev/null | tee "$out" || status=$?
# The runner's summary as one plain line: N passed, N failed.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" \
    | awk '{ print "tests: " $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
rm -f "$out"
exit $status
