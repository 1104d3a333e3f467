#!/usr/bin/env bash
# Builds the controller stand-in as libPDXC_COMMAND_LIB_win32.so into the given folder (default: here).
set -e
out="${1:-$(dirname "$0")}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/libPDXC_COMMAND_LIB_win32.so" "$(dirname "$0")/pdxc_stub.c" -lm
