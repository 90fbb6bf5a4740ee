#!/usr/bin/env bash
# Starts an X server (Xvfb on display :99, if it is not up) for the tests that open the design-time editors' dialogs.
set -eu
command -v Xvfb >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq xvfb >/dev/null; }
if ! { [ -f /tmp/.X99-lock ] && kill -0 "$(tr -d ' ' </tmp/.X99-lock)" 2>/dev/null; }; then
  rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
  (Xvfb :99 -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &)
  for _ in $(seq 30); do [ -e /tmp/.X11-unix/X99 ] && break; sleep 0.5; done
fi
