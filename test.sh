#!/bin/bash
# Builds the bridge, the interpreter stand-in and the tests, then runs the tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build tests/Telsalin.Tests.csproj -nologo -v q
export MONO_IOMAP=all
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/Telsalin.Tests.dll -noshadow -parallel none "$@"
