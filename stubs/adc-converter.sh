#!/usr/bin/env bash
# Plain stand-in for the A/D converter on COM3 (a device). Run it in the program's working
# directory (src/bin/Debug): socat links a pseudo-terminal there as ./COM3, which Mono's
# SerialPort opens as a path. Each command line (CR LF) gets one reply line; "R" gets the next
# of the readings given here (six hex digits), in turn. Each command is printed to stderr.
# Usage: adc-converter.sh 3567E0 36A000 ...
if [ "$1" != --reply ]; then
    exec socat PTY,link=COM3,raw,echo=0,wait-slave EXEC:"$0 --reply $*"
fi
shift
readings=("$@")
n=0
while IFS= read -r line; do
    line=${line%$'\r'}
    echo "$line" >&2
    if [ "$line" = R ]; then
        printf '%s\r\n' "${readings[n++ % ${#readings[@]}]}"
    else
        printf 'OK\r\n'
    fi
done
