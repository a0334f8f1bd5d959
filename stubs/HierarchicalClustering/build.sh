#!/bin/sh
# Builds the stand-in for the native hierarchical clustering library into bin/ under the name Mono
# resolves for "Elteno.Dxp.Data.HierarchicalClustering64.dll" (libElteno.Dxp.Data.HierarchicalClustering64.so).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/libElteno.Dxp.Data.HierarchicalClustering64.so" "$here/hclust.c" -lm
