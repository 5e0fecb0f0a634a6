#!/bin/sh
# Builds the stand-in plugins and lays them out in <target plugins folder> (the "plugins" folder beside a program's content root) with the plugin-config.json 019's loader reads.
set -e
[ -n "$1" ] || { echo "usage: $0 <target plugins folder>" >&2; exit 1; }
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
target=$(cd "$1" && pwd)
for p in FolderDocumentStorage FolderSanConnector; do
  dotnet build "$here/$p/$p.csproj" -c Release --nologo -v q >/dev/null
  cp "$here/$p/bin/Release/net10.0/$p.dll" "$here/$p/bin/Release/net10.0/$p.deps.json" "$target/"
done
cat > "$target/plugin-config.json" <<JSON
{
  "Plugins": {
    "DocumentStorage": [
      { "IsEnabled": true, "AssemblyName": "FolderDocumentStorage.dll", "PluginName": "folder", "ReadOnly": false,
        "Parameters": { "Folder": "$target/storage" } }
    ],
    "SanConnector": [
      { "IsEnabled": true, "AssemblyName": "FolderSanConnector.dll", "PluginName": "san",
        "Parameters": { "Folder": "$target/san" } }
    ]
  }
}
JSON
