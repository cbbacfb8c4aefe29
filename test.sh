#!/usr/bin/env bash
# Builds and runs all the tests: starts the local IMAP server and an Xvfb display of its own (one
# that does not reset and is stopped before the script ends), runs the xunit tests through Mono,
# stops both.
set -euo pipefail
cd "$(dirname "$0")"
bash imap/start.sh
DISPLAY_FILE="$(mktemp)"
Xvfb -displayfd 3 -screen 0 1280x1024x24 -nolisten tcp -noreset 3>"$DISPLAY_FILE" 2>/dev/null &
XVFB_PID=$!
trap 'kill $XVFB_PID; wait $XVFB_PID || true; rm -f "$DISPLAY_FILE"; bash imap/stop.sh' EXIT
for i in $(seq 1 300); do
  [ -s "$DISPLAY_FILE" ] && break
  sleep 0.1
done
export DISPLAY=":$(cat "$DISPLAY_FILE")" PATH="$PWD/stubs/browser:$PATH" MONO_IOMAP=all
dotnet test tests/PSTConverterWizard.Tests.csproj -nologo "$@"
