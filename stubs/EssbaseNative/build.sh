#!/bin/sh
# Builds the stand-in for the native Essbase API library into bin/ under the name Mono resolves for
# "Elteno.Dxp.Data.Adapters.EssbaseNative64.dll" (libElteno.Dxp.Data.Adapters.EssbaseNative64.so).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/libElteno.Dxp.Data.Adapters.EssbaseNative64.so" "$here/essbase.c"
