#!/usr/bin/env bash
# Builds the suite, its stubs and its tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/BrideBex.Tests/BrideBex.Tests.csproj -c Release
# The tests write profiles and logs under %APPDATA% (XDG_CONFIG_HOME under Mono): keep them out of the user's.
export XDG_CONFIG_HOME="$(mktemp -d)"
export MONO_IOMAP=all
set +e
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/BrideBex.Tests/bin/Release/net48/BrideBex.Tests.dll -parallel none | tee "$XDG_CONFIG_HOME/xunit.out"
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E 'Total: [0-9]+' "$XDG_CONFIG_HOME/xunit.out" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed)) passed, $((failed + errors)) failed"
exit "$status"
