#!/usr/bin/env bash
# Builds the whole solution and runs all tests under Mono (the admin's under Xvfb); ends with
# "N passed, N failed".
set -u
cd "$(dirname "$0")"
dotnet build BotFence.sln -nologo -v q || exit 1
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=$(mktemp)
# Into a file, not a pipe: the service processes that the tests start would hold a pipe open.
# Not shadow-copied: the reports that the tests send in this process read their templates beside
# the service's exe.
xvfb-run -a mono "$runner" tests/BotFence.Tests/bin/Debug/net48/BotFence.Tests.dll -parallel none -noshadow > "$out" 2>&1 < /dev/null
rc=$?
cat "$out"
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" |
  { read -r total errors failed skipped && echo "tests: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
rm -f "$out"
exit "$rc"
