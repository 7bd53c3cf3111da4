/*
 * Binds SiUSBXp.dll's version export, which returns an int status and two uint version parts.
 */
using System.Runtime.InteropServices;

namespace WallDesigner
{
    public static class USBXpressInterface
    {
        [DllImport("SiUSBXp.dll", EntryPoint = "SI_GetDLLVersion")]
        public static extern int SI_GetDLLVersion(out uint HighVersion, out uint LowVersion);
    }
}
