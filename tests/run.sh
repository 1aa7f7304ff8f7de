#!/usr/bin/env bash
# Builds everything and runs the tests under Mono (xvfb-run gives WinForms a display), with the
# customs-service stand-in started on https://localhost:8443 for them and stopped after.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/AcciseAuto.Tests.csproj -nologo -v q
servizio=tests/bin/servizio
rm -rf "$servizio/file"
bash stubs/ServizioDogane/avvia.sh "$servizio" 8443
trap 'kill $(cat "$servizio.pid") 2>/dev/null || true' EXIT
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rc=0
xvfb-run -a mono "$runner" tests/bin/Debug/net48/AcciseAuto.Tests.dll -noshadow -xml tests/bin/risultati.xml || rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('tests/bin/risultati.xml').getroot().find('assembly')
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors'))} failed, {a.get('skipped')} skipped")
PY
exit $rc
