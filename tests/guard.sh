#!/usr/bin/env bash
# Runs the built guard under mono the way the installer runs it.
cd "$(dirname "$0")/.."
exe=src/installer/windows/bin/Debug/net48/calvirel-install-guard.exe
passed=0 failed=0
check() { if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1: got [$2], want [$3]"; fi; }
tmp=$(mktemp -d)

coproc LOCK { mono "$exe" lock "$tmp/data.lock"; }
pid=$LOCK_PID in=${LOCK[1]}
read -r -t 30 line <&"${LOCK[0]}"
check "lock prints LOCKED" "$line" LOCKED
sleep 0.5; kill -0 "$pid"; check "lock holds while its input is open" $? 0
exec {in}>&-
wait "$pid"; check "lock exits 0 once its input closes" $? 0

out=$(mono "$exe" lock "$tmp/missing/data.lock" 2>&1)
check "lock in a missing folder" "$? $out" "74 Impossible de proteger les donnees : acces au dossier refuse."

for args in "legacy 0" "lock"; do
  out=$(mono "$exe" $args 2>&1); check "bad arguments [$args]" "$? $out" "74 Arguments de protection invalides."
done

(exec -a "Calvirel Launcher.exe" tail -f /dev/null) >/dev/null 2>&1 & main=$!
(exec -a "Calvirel Launcher.exe" tail -f /dev/null -- --type=renderer) >/dev/null 2>&1 & child=$!
sleep 0.5
out=$(mono "$exe" legacy 1); check "legacy sees another launcher" "$? $out" "0 RUNNING"
out=$(mono "$exe" legacy "$main"); check "legacy passes over its own pid and Electron children" "$? $out" "0 "
kill "$main" "$child"

rm -rf "$tmp"
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
