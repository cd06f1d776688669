#!/usr/bin/env bash
# Builds TimeManager and runs its tests (./run.sh test) or starts it (./run.sh start) under Mono, on
# the current DISPLAY or, where there is none, on a fresh Xvfb.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all FONTCONFIG_FILE="$PWD/stubs/fonts.conf"
font=stubs/bin/MSUIGothic.ttf
[ "$font" -nt stubs/msuigothic.py ] || { mkdir -p stubs/bin && /usr/bin/python3 stubs/msuigothic.py \
    /usr/share/fonts/truetype/liberation/LiberationSansNarrow-Regular.ttf "$font"; }
[ -n "$DISPLAY" ] || exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"
case "$1" in
    test) dotnet test tests ;;
    start) dotnet build src && mono src/bin/Debug/net48/Timeman.exe ;;
    *) echo "usage: ./run.sh test|start" >&2; exit 2 ;;
esac
