#!/usr/bin/env bash
# Stand-in for an AutoCAD installation, which can't be had here: lays out in <folder> what
# DasProcessManager reads ("Design Automation/Bin/Das.Local.dll", built from stubs/Das.Local, and the
# cleanup activity in "Design Automation/bin/activities") and registers <folder> as AutoCAD 2025 (R25.0)
# under HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD the way AutoCAD does, in Mono's registry on Linux.
# Usage: stubs/install-autocad.sh <folder>
set -euo pipefail
[ $# -eq 1 ] || { echo "Usage: $0 <folder>" >&2; exit 2; }

root="$(cd "$(dirname "$0")/.." && pwd)"
mkdir -p "$1"
folder="$(cd "$1" && pwd)"
bin="$folder/Design Automation/Bin"

dotnet publish "$root/stubs/Das.Local/Das.Local.csproj" -c Release -o "$bin" --nologo -v quiet
# Windows folder names ignore case and the code reads both "Bin" and "bin".
[ -e "$folder/Design Automation/bin" ] || ln -s Bin "$folder/Design Automation/bin"
mkdir -p "$bin/activities"
cp "$root/src/DrawingCleanupTool/DrawingCleanupTool.DAS.Client/AutoCAD.CleanDrawingCmd+prod.json" "$bin/activities/"

csharp -e "var version = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Autodesk\\AutoCAD\\R25.0\");
version.SetValue(\"CurVer\", \"ACAD-8101:409\");
version.CreateSubKey(\"ACAD-8101:409\").SetValue(\"AcadLocation\", @\"$folder\");"
echo "Stand-in AutoCAD 2025 installed in $folder"
