#!/usr/bin/env bash
# Builds and starts the wizard under Mono (under Xvfb when there is no display).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/PSTConverterWizard.csproj -nologo -v q
export PATH="$PWD/stubs/browser:$PATH" MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
  exec mono src/bin/Debug/net48/PSTConverterWizard.exe
fi
exec xvfb-run -a mono src/bin/Debug/net48/PSTConverterWizard.exe
