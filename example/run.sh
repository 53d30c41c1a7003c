#!/usr/bin/env bash
# Starts the example host: bash example/run.sh VAULT.db FOLDER (needs a display; here: xvfb-run -a bash example/run.sh ...)
set -euo pipefail
db=$(realpath "$1"); folder=$(realpath "$2")
cd "$(dirname "$0")"
# Windows keeps Explorer's "Hidden" value (2: hidden items not shown); Mono's registry starts empty.
reg="$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/explorer/advanced"
if [ ! -f "$reg/values.xml" ]; then
  mkdir -p "$reg"
  printf '<values>\n<value name="Hidden"\ntype="int">2</value>\n</values>\n' > "$reg/values.xml"
fi
dotnet build Example.csproj -v q -nologo >/dev/null
exec mono bin/Debug/net48/Example.exe "$db" "$folder"
