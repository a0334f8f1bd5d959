#!/bin/sh
# Builds the stand-in for the DALDATRO engine into bin/engine/bin/DALDATRO.exe, where 066's add-in
# (the engine folder beside Elteno.Dxp.DALDATRO.dll) and 113's manager look for the interpreter.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out/engine/bin"
gcc -O2 -Wall -o "$out/engine/bin/DALDATRO.exe" "$here/daldatro.c"
