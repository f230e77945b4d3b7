#!/bin/bash
# Stand-in for the app's bundled FBX2glTF-Mac.sh (StreamingAssets/FBX2glTF-Mac, the macOS build of
# FBX2glTF): it runs the Linux build of npm's fbx2gltf 0.9.7 (x86-64 only; .ci/run installs it
# globally) with the arguments the program gives.
exec "$(npm root -g)/fbx2gltf/bin/Linux/FBX2glTF" "$@"
