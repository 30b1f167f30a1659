#!/bin/sh
# Stand-in for the toolbox installer, the suite's program that sets up Visual Studio's toolbox: it
# records the arguments it was started with in toolbox-installer.args in its working directory.
printf '%s\n' "$*" >> toolbox-installer.args
