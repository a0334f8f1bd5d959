#!/bin/sh
# Builds the stand-in for the native SAP BW library into bin/ under the name Mono resolves for
# "Elteno.Dxp.Data.Adapters.SapBwNative64.dll" (libElteno.Dxp.Data.Adapters.SapBwNative64.so).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/libElteno.Dxp.Data.Adapters.SapBwNative64.so" "$here/sapbw.c"
