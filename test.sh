#!/usr/bin/env bash
# Installs what is missing (Debian packages), builds SyveNor with its stand-ins in stubs/ and the
# tests, and runs every test under Mono, the dialog's under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for package in mono-devel libmono-system-windows-forms4.0-cil libmono-i18n4.0-all libgdiplus xvfb xauth gcc; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build tests -c Release
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
cd tests/bin/Release/net48
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" SyveNor.Tests.exe -noshadow
