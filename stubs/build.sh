#!/usr/bin/env bash
# Builds the stand-ins for Windows' user32.dll and winmm.dll into stubs/out/, the folder that the
# start command and the tests put on LD_LIBRARY_PATH (Mono loads libuser32.so for user32.dll).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/out"
gcc -shared -fPIC -O2 -Wall -o "$here/out/libuser32.so" "$here/user32.c" -lX11 -lXtst -lpthread
gcc -shared -fPIC -O2 -Wall -o "$here/out/libwinmm.so" "$here/winmm.c" -lpthread
