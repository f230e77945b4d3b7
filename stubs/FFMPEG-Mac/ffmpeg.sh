#!/bin/bash
# Stand-in for the app's bundled ffmpeg scripts (StreamingAssets/FFMPEG-Mac/*.sh, macOS builds of
# ffmpeg): the build links this file under each script's name, and it runs the system's ffmpeg
# (Debian's package, which .ci/run installs) with the arguments the program gives.
exec ffmpeg -nostdin "$@"
