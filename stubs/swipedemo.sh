#!/bin/sh
# Starts SwipeDemo on its stand-ins, from a built checkout: a fresh run folder (SWIPEDEMO_RUN, default
# /tmp/swipedemo) with the DDA device dda/SwipeReader (plugged), the VCOM device vcom/, a copy of the ePass
# sample reader in readers/ with its document taken off (run/chip.txt), and the card description card.txt;
# socat pseudo-terminals for App.config's serial ports (frames go into /tmp/swipedemo-scanner-in and
# /tmp/swipedemo-barcode-in); pcscd with the card stand-in's reader unless a pcscd runs (needs root); and the
# card stand-in, the card in the reader. Everything started here ends with the program, or with the script (SIGTERM,
# Ctrl-C); the script's exit code is the program's.
set -e
cd "$(dirname "$0")/.."
run=${SWIPEDEMO_RUN:-/tmp/swipedemo}
rm -rf "$run"
mkdir -p "$run/dda/SwipeReader" "$run/vcom" "$run/readers"
cp stubs/vcom/device/device.txt "$run/vcom/"
cp -r "stubs/epass/readers/Sample Reader 0" "$run/readers/"
mv "$run/readers/Sample Reader 0/chip.txt" "$run/"
cp stubs/card/card.txt "$run/"
trap 'kill $pids 2>/dev/null || :' EXIT
trap 'exit 130' INT
trap 'exit 143' TERM
for port in scanner barcode; do
	rm -f /tmp/swipedemo-$port
	socat pty,raw,echo=0,wait-slave,link=/tmp/swipedemo-$port pty,raw,echo=0,link=/tmp/swipedemo-$port-in &
	pids="$pids $!"
done
[ -S /run/pcscd/pcscd.comm ] || { pcscd -c "$PWD/stubs/card/reader.conf.d" && pids="$pids $(cat /run/pcscd/pcscd.pid)"; } || echo "no pcscd: no chip card" >&2
stubs/card/vcard "$run/card.txt" &
pids="$pids $!"
while [ ! -e /tmp/swipedemo-scanner ] || [ ! -e /tmp/swipedemo-barcode ]; do sleep 0.1; done
DDA_DEVICES=$run/dda EPASS_READERS=$run/readers VCOM_DEVICE=$run/vcom mono SwipeDemo/bin/Debug/SwipeDemo.exe &
pids="$pids $!"
wait $!
