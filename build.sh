#!/usr/bin/env bash
# ./build.sh        builds Suite.sln (product assemblies into out/)
# ./build.sh test   builds, then runs every test project under Mono and prints "N passed, N failed" last
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Suite.sln -nologo -v:q -clp:ErrorsOnly -m || { echo "build failed"; exit 1; }
[ "${1:-}" = "test" ] || exit 0
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
mkdir -p out/test-results
rm -f out/test-results/*.xml
status=0
for proj in tests/*/*.Tests.csproj; do
  [ -e "$proj" ] || continue
  name=$(basename "$proj" .csproj)
  dll=$(ls "$(dirname "$proj")"/bin/Debug/net48/"$name".dll 2>/dev/null | head -n 1)
  if [ -z "$dll" ]; then echo "$name: no test assembly"; status=1; continue; fi
  echo "== $name"
  # Mono's net.tcp listener now and then never acknowledges a new connection (the client then waits without end):
  # a project that fails or hangs is run once more, and that run counts.
  timeout 600 xvfb-run -a mono "$runner" "$dll" -noshadow -parallel none -xml "out/test-results/$name.xml" || {
    echo "== $name once more"; pkill -f "$dll"; pkill -f Integration.Service.exe; sleep 2
    timeout 600 xvfb-run -a mono "$runner" "$dll" -noshadow -parallel none -xml "out/test-results/$name.xml" || status=1; }
done
passed=0; failed=0
for x in out/test-results/*.xml; do
  [ -e "$x" ] || continue
  p=$(grep -o '<assembly [^>]*' "$x" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*' | awk '{s+=$1} END {print s+0}')
  f=$(grep -o '<assembly [^>]*' "$x" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*' | awk '{s+=$1} END {print s+0}')
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
done
[ "$failed" -eq 0 ] || status=1
[ "$passed" -gt 0 ] || status=1
echo "$passed passed, $failed failed"
exit $status
