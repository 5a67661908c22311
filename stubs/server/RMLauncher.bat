#!/bin/sh
# Stand-in for RMLauncher.bat of the launcher package, the Windows script that starts the updated launcher.
echo "RMLauncher.bat: the updated launcher starts (run stubs/start.sh again)"
