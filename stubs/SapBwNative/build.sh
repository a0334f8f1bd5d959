#!/bin/sh
# Builds the stand-in for the native SAP BW library into bin/ under the file name the -bapi provider
# (070 NativeLibrary) loads by its path through kernel32's LoadLibrary, which Mono's DllImport of
# "Elteno.Dxp.Data.Adapters.SapBwNative64.dll" beside the assembly finds as well.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/Elteno.Dxp.Data.Adapters.SapBwNative64.dll" "$here/sapbw.c"
