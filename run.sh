#!/usr/bin/env bash
# Builds, then runs the install host on the custom actions from inside drive/, the folder that
# stands in for drive C:. ./run.sh installs, ./run.sh /u uninstalls; the exit code is the host's.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo >&2
utilities='C:/Program Files/Freedom Scientific/Utilities'
install -D -m 755 stubs/DriverUtility/bin/Debug/net48/DriverUtility.exe "drive/$utilities/DriverUtility.exe"
ln -sfn "$utilities/DriverUtility.exe" 'drive/C:\Program Files\Freedom Scientific\Utilities\DriverUtility.exe'
cd drive
exec mono ../stubs/InstallUtil/bin/Debug/net48/InstallUtil.exe "$@" ../src/bin/Debug/net48/InstallerCustomActions.dll
