#!/usr/bin/env bash
# Builds and runs all the tests: starts the local IMAP server, runs the xunit tests through Mono
# under Xvfb, stops the server.
set -euo pipefail
cd "$(dirname "$0")"
bash imap/start.sh
trap 'bash imap/stop.sh' EXIT
export PATH="$PWD/stubs/browser:$PATH" MONO_IOMAP=all
xvfb-run -a dotnet test tests/PSTConverterWizard.Tests.csproj -nologo "$@"
