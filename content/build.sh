#!/bin/sh
# Rebuilds the placeholder content (../src/Content, ../src/286210191) from the sources here.
# Needs: dotnet, ffmpeg (+ffprobe), libassimp5, fonts-dejavu-core (Debian 12 packages).
set -e
cd "$(dirname "$0")"
dotnet tool restore
# The content builder looks for ffmpeg/ffprobe and assimp in its own folder (it would try to
# download them, and its own assimp needs a newer glibc): point it at the system ones.
T="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')/dotnet-mgcb/3.8.3/tools/net8.0/any"
mkdir -p "$T/linux"
ln -sf "$(command -v ffmpeg)" "$T/linux/mgcb-ffmpeg"
ln -sf "$(command -v ffprobe)" "$T/linux/mgcb-ffprobe"
printf '3.8.3.0' > "$T/linux/tools_version.txt"
ln -sf /usr/lib/$(uname -m)-linux-gnu/libassimp.so.5 "$T/libassimp.so"
dotnet mgcb /@:Content.mgcb "$@"
