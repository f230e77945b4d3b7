#!/bin/bash
# Stand-in for the app's bundled AutoInstall.sh (StreamingAssets, the maker's macOS install
# script), which UpdateVersionPopup runs with the downloaded installer. This machine has no macOS
# package installer, so the plainest install step it allows is taken: the package is copied into
# the Installed folder beside the download, and the step is printed.
mkdir -p "$(dirname "$1")/Installed" && cp "$1" "$(dirname "$1")/Installed/" && echo "Installed $(basename "$1")"
