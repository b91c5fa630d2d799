#!/usr/bin/env bash
# The GPS stand-in: plays a track of NMEA sentences into a pseudo-terminal (a serial-like port made
# by socat), one fix a second, from the start again at the end, until it is stopped.
#
#     stubs/gps/play.sh [track]        (default: track.nmea beside this script)
#
# It prints the port's path (e.g. /dev/pts/7): pick that port in the program under Tools -> GPS
# scan. Lines starting with '#' are skipped; each $GPRMC line starts the next fix. Needs socat.
set -euo pipefail
track=${1:-$(dirname "$0")/track.nmea}
dir=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$dir"' EXIT

feed() {
    while true; do
        while IFS= read -r line; do
            case "$line" in
                '#'* | '') continue ;;
                '$GPRMC'*) sleep 1 ;;
            esac
            printf '%s\r\n' "$line"
        done < "$track"
    done
}

feed | socat -u STDIN PTY,raw,echo=0,link="$dir/gps" &
while [ ! -e "$dir/gps" ]; do
    sleep 0.1
done
readlink -f "$dir/gps"
wait
