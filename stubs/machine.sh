#!/bin/sh
# Stand-in for the Windows machine that the tool works on: given a folder, lays out there a
# registry for MONO_REGISTRY_PATH (in DIR/LocalMachine) with the .NET runtimes 3.5, 4.0 and 4.5,
# their AssemblyFoldersEx keys, the suite's install key for the tool's version (1.0.0.0, as the
# build gives it) and a suite folder at DIR/suite/ with its assemblies folders.
# Usage: stubs/machine.sh DIR
set -e
[ -n "$1" ] || { echo "usage: $0 DIR" >&2; exit 2; }
mkdir -p "$1"
dir=$(cd "$1" && pwd)
machine="$dir/LocalMachine"

# key PATH [NAME TYPE VALUE]...: makes the key (Mono looks up lower-case folders) with its values;
# NAME "" is the default value, TYPE is string or int (a DWORD).
key() {
    folder="$machine/$(printf '%s' "$1" | tr '\\' '/' | tr 'A-Z' 'a-z')"
    shift
    mkdir -p "$folder"
    [ $# -gt 0 ] || return 0
    {
        echo "<values>"
        while [ $# -ge 3 ]; do
            echo "<value name=\"$1\" type=\"$2\">$3</value>"
            shift 3
        done
        echo "</values>"
    } > "$folder/values.xml"
}

setup='SOFTWARE\Microsoft\NET Framework Setup\NDP'
key "$setup\\v3.5" Install int 1
key "$setup\\v4\\Full" Install int 1 Release int 378389

runtimes='SOFTWARE\Microsoft\.NETFramework'
key "$runtimes\\v2.0.50727\\AssemblyFoldersEx"
key "$runtimes\\v4.0.30319\\AssemblyFoldersEx"
key "$runtimes\\v4.5.50709\\AssemblyFoldersEx"
# What an earlier version of the suite left, beside another vendor's entry.
key "$runtimes\\v4.0.30319\\AssemblyFoldersEx\\Syncfusion Essential Studio 3.5" "" string 'C:\Old Suite\Assemblies\3.5'
key "$runtimes\\v4.0.30319\\AssemblyFoldersEx\\Other Vendor Controls" "" string 'C:\Other Vendor\Assemblies'

phone='SOFTWARE\Microsoft\Microsoft SDKs\Silverlight for Phone\v4.0\AssemblyFoldersEx'
key "$phone\\Syncfusion Controls 3.5" "" string 'C:\Old Suite\Phone'
key "$phone\\Other Vendor Phone Controls" "" string 'C:\Other Vendor\Phone'

mkdir -p "$dir/suite/Assemblies/4.0/MVC3" "$dir/suite/Assemblies/4.5/MVC3"
key 'SOFTWARE\Syncfusion\Essential Suite\InstalledVersions\1.0.0.0' "" string "$dir/suite/"
