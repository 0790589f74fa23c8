# Builds the native stand-ins in stubs/native and sets up a shell to use them:
#   . stubs/native/env.sh
# LD_PRELOAD lets Mono's SerialPort open a pty and puts SetSystemPowerState among the process's
# own symbols, where Mono looks for every kernel32.dll name (its config maps that DLL to
# __Internal); LD_LIBRARY_PATH finds libwinmm.so for DllImport("winmm.dll"); PATH finds
# stubs/cmd/cmd.exe.
stubs_native=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
gcc -shared -fPIC -O2 -o "$stubs_native/libptymodem.so" "$stubs_native/ptymodem.c" -ldl &&
gcc -shared -fPIC -O2 -o "$stubs_native/libwinmm.so" "$stubs_native/winmm.c" -lpthread &&
gcc -shared -fPIC -O2 -o "$stubs_native/libkernel32.so" "$stubs_native/kernel32.c" || return 1
export LD_PRELOAD="$stubs_native/libptymodem.so $stubs_native/libkernel32.so"
export LD_LIBRARY_PATH="$stubs_native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$(dirname "$stubs_native")/cmd:$PATH"
