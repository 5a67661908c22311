#!/bin/sh
# Stand-in for DeleteFiles.bat in the launcher's install folder, the Windows script that removes the old launcher's files.
echo "DeleteFiles.bat: the old launcher's files are removed"
