#!/bin/sh
# Builds the stand-ins for the Windows API functions the forms call (stubs/win32) into bin/, one
# library per Windows DLL under the name Mono resolves for it: libuser32.so and libdwmapi.so are
# found beside the assembly that calls them (libUser32.so, a link, for those that write User32);
# kernel32.dll is mapped by Mono to itself, so the config of each assembly that imports it
# (its app.config) maps it to libkernel32.so. Mono's own COM interop (mscorlib) looks
# ole32 and oleaut32 up by the bare names libole32.so and liboleaut32.so, which only the system's
# library path or an already loaded library of that soname answers: libkernel32.so, which the
# forms load before any COM object is made, names both as libraries it needs, found beside it
# ($ORIGIN), so no LD_LIBRARY_PATH is needed.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/../../bin}"
mkdir -p "$out"
for library in ole32 oleaut32 user32 dwmapi; do
	gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -Wl,-soname,lib$library.so -o "$out/lib$library.so" "$here/$library.c"
done
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -Wl,-soname,libkernel32.so -o "$out/libkernel32.so" "$here/kernel32.c" \
	-Wl,--no-as-needed -L"$out" -lole32 -loleaut32 -Wl,-rpath,'$ORIGIN'
ln -sf libuser32.so "$out/libUser32.so"
