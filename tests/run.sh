#!/usr/bin/env bash
# Installs Azurite (the Azure Storage emulator), starts its blob service on 127.0.0.1:10000,
# runs the tests against it and stops it again.
set -e
cd "$(dirname "$0")/.."
npm install --no-save --no-audit --no-fund --prefix .azurite azurite@3.35.0 > /dev/null
.azurite/node_modules/.bin/azurite-blob --silent --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --blobHost 127.0.0.1 --blobPort 10000 &
azurite=$!
trap 'kill $azurite' EXIT
for i in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/10000) 2>/dev/null && break
  sleep 0.2
done
dotnet test tests
