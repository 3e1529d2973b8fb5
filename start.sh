#!/usr/bin/env bash
# Builds the wizard, starts the PostgreSQL side of the ODBC stand-ins, writes the sample source
# server (stubs/imail) into sample/ and starts the wizard on it under Mono, with
# MONO_REGISTRY_PATH pointing at the sample's registry. Without a display it runs under xvfb-run.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ConversionWizard.sln -c Release -nologo -v q -clp:ErrorsOnly
# the ODBC side of the sample: PostgreSQL of its own on 127.0.0.1 (stubs/odbc)
pg=$(mktemp -d /tmp/conversion-pg.XXXXXX)
here=$PWD
trap '"$here/stubs/odbc/pg-stop.sh" "$pg"; rm -rf "$pg"' EXIT
eval "$(stubs/odbc/pg-start.sh "$pg")"
stubs/imail/make-sample.sh sample
export MONO_REGISTRY_PATH="$PWD/sample/registry"
wizard="$PWD/src/ConversionWizard/bin/Release/net48/ConversionWizard.exe"
cd sample
if [ -n "${DISPLAY:-}" ]; then mono "$wizard"; else xvfb-run -a mono "$wizard"; fi
