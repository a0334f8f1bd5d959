#!/usr/bin/env bash
# Builds every project of Elteno.Dxp.sln into bin/ (tests into tests/bin/) and runs the solution's
# test projects under Mono and Xvfb with the console runner of xunit.runner.console 2.9.3.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# The stand-in for the native data engine (stubs/EltenoDataEngine) is a C library, built first.
sh stubs/EltenoDataEngine/build.sh
# So is the stand-in for advapi32's IsTextUnicode (stubs/advapi32), which the text reader calls.
sh stubs/advapi32/build.sh
# So are the stand-ins for the Windows API functions the forms call (stubs/win32): user32, kernel32, ole32,
# oleaut32, dwmapi.
sh stubs/win32/build.sh
# So are the stand-ins for the native Essbase API and SAP BW libraries that the client processes (108, 086) load.
sh stubs/EssbaseNative/build.sh
sh stubs/SapBwNative/build.sh
# So is the stand-in for the DALDATRO engine (stubs/DALDATROEngine), a program in bin/engine/bin/.
sh stubs/DALDATROEngine/build.sh
# So is the stand-in for the native hierarchical clustering library (stubs/HierarchicalClustering).
sh stubs/HierarchicalClustering/build.sh
dotnet build Elteno.Dxp.sln -nologo -v:q -clp:ErrorsOnly -m
# The client's web server serves the web client's files from WebView beside the program; those files
# are not part of this repository, and an empty folder lets the web server start.
mkdir -p bin/WebView
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rm -f tests/bin/*.results.xml
status=0
for project in $(dotnet sln Elteno.Dxp.sln list | tr '\\' '/' | grep '^tests/.*\.csproj$'); do
	name=$(basename "$project" .csproj)
	timeout 900 xvfb-run -a mono "$runner" "tests/bin/$name.dll" -parallel none -noshadow -xml "tests/bin/$name.results.xml" || status=1
done
python3 - <<'PY'
import glob, xml.etree.ElementTree as ET
runs = [a for f in glob.glob("tests/bin/*.results.xml") for a in ET.parse(f).getroot().findall("assembly")]
total = sum(int(a.get("total")) for a in runs)
failed = sum(int(a.get("failed")) + int(a.get("errors", 0)) for a in runs)
skipped = sum(int(a.get("skipped")) for a in runs)
print(f"{total - failed - skipped} passed, {failed} failed, {skipped} skipped")
PY
exit $status
