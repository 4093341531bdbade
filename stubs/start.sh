#!/usr/bin/env bash
# Starts the app as a user would, against the backend stand-in (stubs/BackendServer): starts the server, waits
# for its ready line, runs the launcher with the proxy/certificate settings (standard input passed through) and
# stops the server when the launcher ends. Builds nothing: run `dotnet build Alvevo.sln` first.
# Arguments go to the launcher (e.g. --seconds 600). Settings: ALVEVO_DATA_DIR (the app's data; default a fresh
# folder), ALVEVO_SERVER_ARGS (e.g. "--log" to print each request, "--data DIR" for more seed files),
# ALVEVO_CONFIGURATION (build configuration, default Debug).
set -euo pipefail

root="$(cd "$(dirname "$0")/.." && pwd)"
config="${ALVEVO_CONFIGURATION:-Debug}"
server="$root/stubs/BackendServer/bin/$config/net10.0/BackendServer.dll"
if [ ! -f "$server" ]; then
    echo "start.sh: $server is missing; build first: dotnet build Alvevo.sln" >&2
    exit 1
fi

work="$(mktemp -d "${TMPDIR:-/tmp}/alvevo-run.XXXXXX")"
export ALVEVO_DATA_DIR="${ALVEVO_DATA_DIR:-$work/data}"
mkdir -p "$ALVEVO_DATA_DIR"
# The app keeps its databases in the documents folder (Environment.SpecialFolder.MyDocuments): one for this run.
export XDG_DOCUMENTS_DIR="${XDG_DOCUMENTS_DIR:-$ALVEVO_DATA_DIR/Documents}"
mkdir -p "$XDG_DOCUMENTS_DIR"
log="$work/server.log"
: > "$log"

# shellcheck disable=SC2086
dotnet "$server" --cert "$work/backend.pem" ${ALVEVO_SERVER_ARGS:-} > "$log" 2>&1 < /dev/null &
server_pid=$!
tail -n +1 -f "$log" &
tail_pid=$!
stop() {
    kill "$server_pid" 2> /dev/null || true
    wait "$server_pid" 2> /dev/null || true
    sleep 0.2
    kill "$tail_pid" 2> /dev/null || true
}
trap stop EXIT

ready=""
for _ in $(seq 1 300); do
    ready="$(grep -m1 '^\[server\] ready ' "$log" || true)"
    [ -n "$ready" ] && break
    kill -0 "$server_pid" 2> /dev/null || { echo "start.sh: the server ended" >&2; exit 1; }
    sleep 0.1
done
[ -n "$ready" ] || { echo "start.sh: the server did not get ready" >&2; exit 1; }
proxy_port="$(sed -E 's/.* proxy=([0-9]+).*/\1/' <<< "$ready")"
cert="$(sed -E 's/.* cert=(.*)$/\1/' <<< "$ready")"

export HTTPS_PROXY="http://127.0.0.1:$proxy_port" HTTP_PROXY="http://127.0.0.1:$proxy_port"
export https_proxy="$HTTPS_PROXY" http_proxy="$HTTP_PROXY"
export NO_PROXY="localhost,127.0.0.1" no_proxy="localhost,127.0.0.1"
export SSL_CERT_FILE="$cert"

set +e
dotnet run --no-build -c "$config" --project "$root/stubs/Launcher" -- "$@"
status=$?
set -e
exit $status
