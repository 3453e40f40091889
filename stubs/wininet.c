/* Stand-in for WinINet, which is part of Windows: off Windows the program loads this
   instead. It holds only InternetSetOption, the one function the program imports,
   and accepts every call, as there are no WinINet settings here to reread. */
int InternetSetOption(void *hInternet, int dwOption, void *lpBuffer, int dwBufferLength)
{
    return 1;
}
