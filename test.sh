#!/usr/bin/env bash
# Builds every project, starts the stand-in services, runs every test, then stops the services.
set -eu
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
dotnet build TALVATIX.slnx
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
for service in SqlServer Gateway Veis; do
  out=stubs/$service/bin/Debug/$service.out
  mono stubs/$service/bin/Debug/$service.exe > "$out" 2>&1 &
  pids+=($!)
  # Each stand-in says "listening" once it takes calls.
  for i in $(seq 100); do grep -q listening "$out" && break; sleep 0.3; done
  grep -q listening "$out" || { cat "$out"; exit 1; }
done
dotnet test PATSRUnitTests/PATSRUnitTests.csproj --no-build
