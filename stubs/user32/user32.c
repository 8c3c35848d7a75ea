/* Stand-in for the two Windows user32 calls WindowDrawer makes: this machine has no window, so
   the active window is a fixed handle and placing it prints its new state. */
#include <stdint.h>
#include <stdio.h>

void *GetActiveWindow(void)
{
    return (void *)1;
}

int SetWindowPos(void *window, intptr_t insertAfter, int x, int y, int cx, int cy, unsigned flags)
{
    printf("Window %s\n", insertAfter == -1 ? "topmost" : "not topmost");
    fflush(stdout);
    return 1;
}
