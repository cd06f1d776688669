/*
 * Stand-in for User32.dll's GetSystemMenu and RemoveMenu, for Mono, whose windows have no
 * Windows system menu. GetSystemMenu hands back the window's handle as the menu's handle, and
 * RemoveMenu reports success.
 */
void *GetSystemMenu(void *window, unsigned int revert)
{
    return window;
}

unsigned int RemoveMenu(void *menu, unsigned int position, unsigned int flags)
{
    return 1;
}
