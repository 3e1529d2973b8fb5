#!/usr/bin/env bash
# Builds every part and runs all tests under Mono. The tests use a registry of their own
# (MONO_REGISTRY_PATH), never the machine's.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ConversionWizard.sln -c Release -nologo -v q -clp:ErrorsOnly
run="$PWD/.test-run"
rm -rf "$run"; mkdir -p "$run/registry"
export MONO_REGISTRY_PATH="$run/registry"
# the ODBC stand-ins (stubs/odbc): PostgreSQL of the run's own, on 127.0.0.1
pg=$(mktemp -d /tmp/conversion-pg.XXXXXX)
trap 'stubs/odbc/pg-stop.sh "$pg"; rm -rf "$pg"' EXIT
eval "$(stubs/odbc/pg-start.sh "$pg")"
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
set +e
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/ConversionWizard.Tests/bin/Release/net48/ConversionWizard.Tests.dll -noappdomain -xml "$run/results.xml" | tee "$run/output.txt"
status=${PIPESTATUS[0]}
set -e
total=$(grep -o 'total="[0-9]*"' "$run/results.xml" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$run/results.xml" | head -1 | tr -dc 0-9)
echo "Tests: $((total - failed)) passed, $failed failed"
exit $status
