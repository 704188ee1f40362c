/*
 * Stand-in for user32.dll under Mono, built into libuser32.so. It plays the Windows side of the
 * foreground window only: GetForegroundWindow answers the window last passed to
 * SetForegroundWindow, and none before.
 */
static void *foregroundWindow;

int SetForegroundWindow(void *hWnd)
{
    foregroundWindow = hWnd;
    return 1;
}

void *GetForegroundWindow(void)
{
    return foregroundWindow;
}
