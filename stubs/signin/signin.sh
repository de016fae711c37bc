#!/usr/bin/env bash
# Stand-in for the product's sign-in service, which is not here: it issues the tokens the upload
# API accepts. On Debian's openssl it makes the certificate pair once, in applicationDir of
# config.xml: <pfxName> (password secretKey, for the API) and signin.key (the private key, for
# itself). Then it prints a JWT (RS256) signed with that key.
# Usage: signin.sh CONFIG_XML [SECONDS [ISSUER AUDIENCE]]   (seconds default 3600; iss/aud from config.xml)
set -eu
config=$1
seconds=${2:-3600}
get() { sed -n "s:.*<$1>\(.*\)</$1>.*:\1:p" "$config"; }
dir=$(get applicationDir)
issuer=${3:-$(get issuer)}
audience=${4:-$(get audience)}
key=$dir/signin.key
if [ ! -f "$dir/$(get pfxName)" ]; then
  mkdir -p "$dir"
  openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=signin -days 3650 -keyout "$key" -out "$dir/signin.crt" 2>/dev/null
  openssl pkcs12 -export -inkey "$key" -in "$dir/signin.crt" -out "$dir/$(get pfxName)" -passout "pass:$(get secretKey)"
fi
b64url() { openssl base64 -A | tr '+/' '-_' | tr -d '='; }
now=$(date +%s)
header=$(printf '{"alg":"RS256","typ":"JWT"}' | b64url)
payload=$(printf '{"sub":"signin","iss":"%s","aud":"%s","iat":%d,"exp":%d}' "$issuer" "$audience" "$now" $((now + seconds)) | b64url)
signature=$(printf '%s.%s' "$header" "$payload" | openssl dgst -sha256 -sign "$key" | b64url)
echo "$header.$payload.$signature"
