#!/usr/bin/env bash
# Starts the launcher. Stands in for the maker's update server: zips the placeholders in stubs/server and serves
# them on localhost:8765 with python3 -m http.server. Stands in for the Windows install: the install folder
# (argument, default ~/VelraRix, kept between starts) holds C:/Users/Public/VelraRix and DeleteFiles.bat.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
install=${1:-$HOME/VelraRix}
serve=$(mktemp -d)
python3 - "$stubs/server" "$serve" <<'PY'
import sys, zipfile
server, out = sys.argv[1] + "/", sys.argv[2] + "/"
def pack(name, *entries):
    with zipfile.ZipFile(out + name, "w") as z:
        for path, entry in entries: z.write(path, entry)
pack("Version.zip", (server + "version.txt", "version.txt"))
pack("UnityDll.zip", (server + "UnityPlayer.dll", "UnityPlayer.dll"))
pack("resS.zip", (server + "sharedassets0.assets.resS", "sharedassets0.assets.resS"))
pack("VelraRix-Test.zip", (server + "RMLauncher.bat", "VelraRix-Test/RMLauncher.bat"), (out + "UnityDll.zip", "VelraRix-Test/UnityDll.zip"),
     (out + "resS.zip", "VelraRix-Test/VelraRixProgram_Data/sharedassets0.assets.resS.zip"))
pack("SpiritSanctuary.zip", (server + "Spirit Sanctuary.exe", "SpiritSanctuary/Spirit Sanctuary.exe"))
PY
python3 -m http.server 8765 --bind 127.0.0.1 -d "$serve" >/dev/null 2>&1 &
trap 'kill $!; rm -rf "$serve"' EXIT
mkdir -p "$install/C:/Users/Public/VelraRix"
cp "$stubs/DeleteFiles.bat" "$install/"
cd "$install"
dotnet run --project "$stubs/../example"
