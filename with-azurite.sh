#!/usr/bin/env bash
# Runs the command it is given beside Azurite's queue service on 127.0.0.1:10001, where
# "UseDevelopmentStorage=true" points, and stops Azurite when the command ends, keeping its exit code.
cd "$(dirname "$0")" || exit 1
[ -x node_modules/.bin/azurite-queue ] || npm ci --no-audit --no-fund || exit 1
node_modules/.bin/azurite-queue --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent &
azurite=$!
trap 'kill $azurite 2>/dev/null' EXIT
for i in $(seq 60); do
    (exec 3<>/dev/tcp/127.0.0.1/10001) 2>/dev/null && break
    sleep 0.5
done
"$@"
