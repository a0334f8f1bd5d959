#!/bin/sh
# Builds the stand-in for advapi32's IsTextUnicode into bin/ under the name Mono resolves for
# "advapi32" (libadvapi32.so).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/libadvapi32.so" "$here/IsTextUnicode.c"
