#!/bin/sh
# Stand-in setup for Mono's registry: on Windows HKEY_CURRENT_USER is HKEY_USERS\<the user's SID>;
# Mono keeps the two apart. This links the store's HKEY_USERS\<user name> to HKEY_CURRENT_USER, so
# both name one key, as SmartNotifier expects.
set -e
store=${MONO_REGISTRY_PATH:-/etc/mono/registry}
user=$(id -un | tr 'A-Z' 'a-z')
mkdir -p "$HOME/.mono/registry/CurrentUser" "$store/Users"
rm -rf "$store/Users/$user"
ln -s "$HOME/.mono/registry/CurrentUser" "$store/Users/$user"
