#!/usr/bin/env bash
# Stand-in for the source server (IMail): writes a sample of its registry keys and domain folders
# into the folder given (default: sample/), for the wizard to convert. Run after a build.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
folder=$(mkdir -p "${1:-sample}" && cd "${1:-sample}" && pwd)
rm -rf "$folder/registry" "$folder/imail" "$folder/dest"
mkdir -p "$folder/registry"
MONO_REGISTRY_PATH="$folder/registry" mono "$here/MakeSample/bin/Release/net48/MakeSample.exe" "$folder"
