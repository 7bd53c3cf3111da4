/* Stand-in for Windows' urlmon.dll (Internet Explorer's URL moniker library), which this machine
 * lacks. It holds the one entry point the program calls. There is no Internet Explorer here, so
 * there is no feature to switch: the call succeeds and changes nothing. */

int CoInternetSetFeatureEnabled(unsigned int featureEntry, unsigned int flags, int enable)
{
    (void)featureEntry; (void)flags; (void)enable;
    return 0; /* S_OK */
}
