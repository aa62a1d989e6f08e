/* Stand-in for the pointer encoding of the Windows KERNEL32.dll, which is not to be had here: a
   reversible scramble with a secret that each process draws once when it loads this library. */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

static uintptr_t secret;

__attribute__((constructor)) static void drawSecret(void) {
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    secret = ((uintptr_t) now.tv_nsec * 0x9E3779B97F4A7C15u) ^ ((uintptr_t) getpid() << 20) ^ (uintptr_t) &now;
}

void *EncodePointer(void *pointer) {
    uintptr_t value = (uintptr_t) pointer ^ secret;
    return (void *) ((value << 17) | (value >> 47));
}

void *DecodePointer(void *pointer) {
    uintptr_t value = (uintptr_t) pointer;
    return (void *) (((value >> 17) | (value << 47)) ^ secret);
}
