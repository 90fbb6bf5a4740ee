#!/usr/bin/env bash
# Builds the provider and its tests, then runs the tests under Mono.
set -eu
cd "$(dirname "$0")/.."
# The design-time editors' dialogs open on the X server that tests/start-xvfb.sh starts.
export DISPLAY=${DISPLAY:-:99}
# Mono's default (hybrid) thread suspend once aborted here with "Cannot transition thread ... from
# STATE_BLOCKING with STATE_POLL" while marshalling a numeric parameter; preemptive suspend has no such state check.
export MONO_THREADS_SUSPEND=${MONO_THREADS_SUSPEND:-preemptive}
dotnet build tests -nologo -v q
ver=$(monodis --assembly tests/bin/Debug/net48/Sybase.AdoNet4.AseClient.dll | awk '/^Version:/{print $2}')
# The driver unpacks its native library into this folder; Mono cannot set the Windows ACLs the driver sets on a new one.
mkdir -p "${TMPDIR:-/tmp}/Sybase.AdoNet4.AseClient.64bits.$ver"
timeout 900 mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Sybase.Data.AseClient.Tests.dll -noshadow
