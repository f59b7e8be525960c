#!/usr/bin/env bash
# ./build.sh       builds every project
# ./build.sh test  builds, then runs all tests under Mono inside Xvfb
set -euo pipefail
cd "$(dirname "$0")"
dotnet build FiscalNetMd.sln -nologo -v q
if [ "${1:-}" = test ]; then
  packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
  runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
  xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/FiscalNetMd.Tests/bin/Debug/net48/FiscalNetMd.Tests.dll -noshadow -parallel none -xml TestResults.xml
  python3 -c "import xml.etree.ElementTree as E; a=E.parse('TestResults.xml').getroot().find('assembly'); print(f\"{int(a.get('passed'))} passed, {int(a.get('failed'))+int(a.get('errors'))} failed, {a.get('skipped')} skipped\")"
fi
