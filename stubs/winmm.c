/*
 * Stand-in for winmm.dll's PlaySound, for Mono on a machine without Windows' sound device.
 * It plays nothing. For SND_MEMORY it checks the clip's RIFF/WAVE header and writes one line with
 * the flags and the clip's length in bytes to standard error; for SND_PURGE one line saying so.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define SND_MEMORY 0x0004
#define SND_PURGE 0x0040

int PlaySound(const unsigned char *sound, void *module, int flags)
{
    uint32_t length;

    if (flags & SND_PURGE) {
        fprintf(stderr, "PlaySound: purge\n");
        return 1;
    }
    if ((flags & SND_MEMORY) && sound != NULL && memcmp(sound, "RIFF", 4) == 0
            && memcmp(sound + 8, "WAVE", 4) == 0) {
        memcpy(&length, sound + 4, 4);
        fprintf(stderr, "PlaySound: flags 0x%x, clip of %u bytes\n", flags, length + 8);
        return 1;
    }
    fprintf(stderr, "PlaySound: flags 0x%x, no WAVE clip\n", flags);
    return 0;
}
