#!/bin/bash
# Stand-in for the app's bundled text-to-speech script (StreamingAssets/TTS-Mac/TTS-Mac.sh): the
# build links this file under that name. The program runs it as
#   TTS-Mac.sh <language, e.g. en-US> <pitch> <speed> <WAV file> <text>
# with pitch and speed as factors of the voice's own (1 is normal; espeak-ng's own are pitch 50 and
# 175 words a minute). There is no sound device here, so Debian's espeak-ng (which .ci/run
# installs) says the text into the WAV file.
pitch=$(awk -v f="$2" 'BEGIN { printf "%d", 50 * f }')
speed=$(awk -v f="$3" 'BEGIN { printf "%d", 175 * f }')
exec espeak-ng -v "$1" -p "$pitch" -s "$speed" -w "$4" -- "$5"
