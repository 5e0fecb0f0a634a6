#!/usr/bin/env bash
# Builds the CryptoPro stand-in (libcapi20.so, libcades.so) into stubs/cryptopro/bin; needs gcc, libssl-dev, libengine-gost-openssl.
# Also makes, once, the key and certificate (tsa.key, tsa.crt, ten years) of the local TSA that signs libcades' timestamps.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -fvisibility=hidden -Wall -o bin/libcapi20.so capi20.c -lcrypto -lpthread
gcc -shared -fPIC -O2 -fvisibility=hidden -Wall -o bin/libcades.so cades.c -Lbin -lcapi20 -lcrypto -Wl,-rpath,'$ORIGIN'
[ -s bin/tsa.key ] && [ -s bin/tsa.crt ] || openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -days 3650 \
    -subj "/CN=Archive stand-in TSA" -addext "extendedKeyUsage=critical,timeStamping" -keyout bin/tsa.key -out bin/tsa.crt
