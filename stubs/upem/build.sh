#!/bin/sh
# Builds the upem stand-in (upem_stub.c) into OUTDIR/libupem.so (and libKERNEL32.so) and, when they are missing, makes the
# stand-in's certificates there (none is the product's): RootCa.pem (+ root.key), the root certificate
# DorroVan reads beside its exe, and signer.pem + signer.key, a signing certificate it issued.
# Usage: stubs/upem/build.sh OUTDIR     (DorroVan.csproj runs it; needs gcc, libssl-dev, openssl)
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=$1
mkdir -p "$out"
tmp="$out/libupem.so.$$.tmp"
gcc -shared -fPIC -O2 -Wall -o "$tmp" "$here/upem_stub.c" -lcrypto -lpthread
mv -f "$tmp" "$out/libupem.so"
# The UPEM marshaler imports lstrlenA from "KERNEL32", which Mono looks for as libKERNEL32.so.
cp -f "$out/libupem.so" "$tmp" && mv -f "$tmp" "$out/libKERNEL32.so"
[ -s "$out/RootCa.pem" ] && [ -s "$out/signer.key" ] && exit 0
work=$(mktemp -d "$out/certs.XXXXXX")
cd "$work"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=upem stand-in/CN=Stand-in root CA" \
  -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
  -keyout root.key -out RootCa.pem 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/O=upem stand-in/CN=Stand-in package signer" \
  -keyout signer.key -out signer.csr 2>/dev/null
printf 'keyUsage=critical,digitalSignature\n' > signer.ext
openssl x509 -req -in signer.csr -CA RootCa.pem -CAkey root.key -set_serial 2 -days 3650 \
  -extfile signer.ext -out signer.pem 2>/dev/null
mv -f root.key signer.key signer.pem "$out/" && mv -f RootCa.pem "$out/"
cd "$out" && rm -rf "$work"
