#!/bin/sh
# Builds the stand-in for the native data engine into bin/ under the name Mono resolves for
# EltenoDataEngine64.dll (libEltenoDataEngine64.so).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/libEltenoDataEngine64.so" "$here/engine.c" "$here/projection.c" "$here/defaults.c" -lm
