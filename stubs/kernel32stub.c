/* Stand-in for kernel32's AttachConsole on systems other than Windows, where a process already
 * writes to its parent's terminal: nothing to attach, so it answers FALSE. */
int AttachConsole(int dwProcessId)
{
    (void)dwProcessId;
    return 0;
}
