#!/bin/bash
# Builds the installer and drives it as a user does, on its own X display and in its own HOME.
cd "$(dirname "$0")/.." && dotnet build src -nologo -v q || exit 1
exe=$PWD/src/bin/Debug/net48/KSS-Kurulum.exe app=$PWD/stubs/KSS/bin/Debug/net48/KSS.exe
tmp=$(mktemp -d) pass=0 fail=0
export PATH="$PWD/stubs:$PATH"
Xvfb -displayfd 3 -screen 0 1024x768x24 3>"$tmp/display" 2>/dev/null & xvfb=$!
trap 'kill $xvfb; rm -rf "$tmp"' EXIT
until [ -s "$tmp/display" ]; do sleep 0.1; done
export DISPLAY=:$(cat "$tmp/display")

check() { if "${@:2}"; then ((pass++)); else ((fail++)); echo "FAIL: $1"; fi; }
# Starts the installer with HOME=$1 and the other arguments, in the background.
start() { HOME=$1 timeout 60 mono "${@:2}" & pid=$!; }
# Waits for a box of the installer other than the one answered last, then runs the xdotool commands.
answer() {
  local id n=0
  until id=$(xdotool search --onlyvisible --name '^KSS - Dranovan Screen Shot$' | grep -vx "${last:-0}" | head -1); [ -n "$id" ]; do
    ((n++ < 300)) || return 1; sleep 0.1
  done
  last=$id; xdotool windowfocus --sync "$id" "$@"
}
# Waits up to $1 tenths of a second for the command that follows to succeed.
within() { local n=0; until "${@:2}"; do ((n++ < $1)) || return 1; sleep 0.1; done; }

dir=$tmp/yes/.local/share/Programs/KSS
start "$tmp/yes" "$exe"; answer key Return; answer key Return; wait $pid
check "install writes KSS.exe" cmp -s "$app" "$dir/KSS.exe"
check "install copies itself" cmp -s "$exe" "$dir/KSS-Kurulum.exe"

start "$tmp/yes" "$dir/KSS-Kurulum.exe" /KALDIR; answer key Return; answer sleep 3
# On Windows the running uninstaller is locked, so the folder must outlive its last box.
check "uninstall keeps the folder while its box is open" test -e "$dir/KSS-Kurulum.exe"
xdotool windowfocus --sync "$last" key Return; wait $pid
check "uninstall removes the folder" within 50 test ! -e "$dir"

start "$tmp/no" "$exe"; answer key Tab Return
check "No ends the installer" wait $pid
check "No makes no folder" test ! -e "$tmp/no/.local/share/Programs/KSS"

echo "$pass passed, $fail failed"
((fail == 0))
