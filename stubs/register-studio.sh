#!/usr/bin/env bash
# Registers the Studio stand-in (stubs/bin/Studio, built from stubs/StudioExe and stubs/StudioApi) as
# an installed Studio 2024: writes HKLM\SOFTWARE\WOW6432Node\Trados\Studio18, value InstallLocation,
# into Mono's file-backed registry (/etc/mono/registry, or $MONO_REGISTRY_PATH; needs root).
# Usage: stubs/register-studio.sh [install folder]
set -euo pipefail
folder="$(cd "${1:-$(dirname "$0")/bin/Studio}" && pwd)"
[ -e "$folder/GARLETORTradosStudio.exe" ] || { echo "no GARLETORTradosStudio.exe in $folder; build stubs/StudioExe first" >&2; exit 1; }
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/wow6432node/trados/studio18"
mkdir -p "$key"
folder="${folder//&/&amp;}"; folder="${folder//</&lt;}"
printf '<values>\n<value name="InstallLocation"\ntype="string">%s</value>\n</values>\n' "$folder" > "$key/values.xml"
echo "Studio stand-in registered: $folder"
