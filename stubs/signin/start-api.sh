#!/usr/bin/env bash
# Run step beside the sign-in stand-in (not product code): builds and starts the upload API on
# http://127.0.0.1:${PORT:-5000} with the sample settings (src/devextreme_chunkUploadingCore/config.xml
# and configNv.xml, folders under /tmp/backend); signin.sh makes the certificate first if absent.
set -eu
cd "$(dirname "$0")/../.."
dotnet build src/devextreme_chunkUploadingCore -c Debug
out=src/devextreme_chunkUploadingCore/bin/Debug/net10.0
mkdir -p /tmp/backend/upload /tmp/backend/medias
bash stubs/signin/signin.sh "$out/../config.xml" >/dev/null
cd "$out"
exec dotnet devextreme_chunkUploadingCore.dll --urls "http://127.0.0.1:${PORT:-5000}"
