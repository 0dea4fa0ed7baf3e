#!/usr/bin/env bash
# Starts ValleTo as on a phone: the backend stand-in (stubs/Backend) on 127.0.0.1, then the app on the device
# stand-in (stubs/Device), which reads commands from standard input (type "help"). The backend stops with the app.
set -euo pipefail
cd "$(dirname "$0")/../.."
export VALLETO_API_URL="${VALLETO_API_URL:-http://127.0.0.1:5080}"

log="${TMPDIR:-/tmp}/valleto-backend.log"
for project in stubs/Backend/Backend.csproj stubs/Device/Device.csproj; do
  dotnet build "$project" -v q -nologo >"$log" 2>&1 || { cat "$log" >&2; exit 1; }
done

dotnet run --no-build --project stubs/Backend -- --urls "$VALLETO_API_URL" >"$log" 2>&1 &
backend=$!
trap 'kill "$backend" 2>/dev/null || true' EXIT

# Waits (up to 30 s) until the backend accepts connections.
hostport="${VALLETO_API_URL#http://}"
hostport="${hostport%%/*}"
for _ in $(seq 1 60); do
  if (exec 3<>"/dev/tcp/${hostport%:*}/${hostport##*:}") 2>/dev/null; then
    break
  fi
  if ! kill -0 "$backend" 2>/dev/null; then
    echo "the backend did not start; see $log" >&2
    exit 1
  fi
  sleep 0.5
done

dotnet run --no-build --project stubs/Device
