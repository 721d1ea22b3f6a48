#!/bin/sh
# Stand-in for the installer that HPInstaller wraps (and for its helper and post-install program):
# appends its name and arguments to calls.log beside it, then exits with $STUB_EXIT (0 when unset).
echo "$(basename "$0") $*" >> "$(dirname "$0")/calls.log"
exit "${STUB_EXIT:-0}"
