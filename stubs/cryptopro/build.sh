#!/usr/bin/env bash
# Builds the CryptoPro stand-in (libcapi20.so, libcades.so) into stubs/cryptopro/bin; needs gcc, libssl-dev, libengine-gost-openssl.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -fvisibility=hidden -Wall -o bin/libcapi20.so capi20.c -lcrypto -lpthread
gcc -shared -fPIC -O2 -fvisibility=hidden -Wall -o bin/libcades.so cades.c -Lbin -lcapi20 -lcrypto -Wl,-rpath,'$ORIGIN'
