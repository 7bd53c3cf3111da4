/*
 * Declares P/Invoke entry points into DL8.dll, along with the two structs and one enum that travel
 * with them; every call returns an ERROR status and hands back any results through out parameters
 * or caller-supplied buffers. By parameter name, Load yields a library handle that DeviceGetCount,
 * DeviceGetSerialNumber and DeviceOpen take, and DeviceOpen yields a per-device handle for the
 * remaining calls, with DeviceClose and Free taking each back. ERROR, VDIF, TIMINGMODE and
 * EQUALISATION come from CommonInterface through the static using. No CallingConvention is set, so
 * the platform default applies.
 */
using System;
using System.Runtime.InteropServices;
using static WallDesigner.CommonInterface;

namespace WallDesigner
{
    public static class DL8Interface
    {
        /// <summary>
        /// With no StructLayout attribute, C# lays the fields out sequentially with default
        /// alignment, so their order and types must match the native struct; one padding byte
        /// follows HardwareVersion so the UInt16 starts at an even offset.
        /// </summary>
        public struct SYSTEMINFO
        {
            public UInt32 Size;
            public Byte HardwareVersion;
            public UInt16 FirmwareVersion;
        }

        /// <summary>
        /// Laid out sequentially like SYSTEMINFO: a UInt32 followed by three 4-byte floats, so no
        /// padding falls between the fields.
        /// </summary>
        public struct SYSTEMHEALTH
        {
            public UInt32 Size;
            public float Temperature;
            public float Volts50;
            public float Volts33;
        }

        /// <summary>
        /// Each member has an explicit value, so reordering the members leaves the numbers
        /// unchanged.
        /// </summary>
        public enum DVILINKOVERRIDE
        {
            FORCESINGLELINK = 0,
            FORCEDUALLINK = 1,
            DEFAULTLINK = 2
        }

        [DllImport("DL8.dll", EntryPoint = "DL8Load")]
        public static extern ERROR Load(out IntPtr phDL8DLL);

        [DllImport("DL8.dll", EntryPoint = "DL8Free")]
        public static extern ERROR Free(IntPtr hDL8DLL);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceGetCount")]
        public static extern ERROR DeviceGetCount(IntPtr hDL8DLL, out UInt32 count);

        /// <summary>
        /// CharSet.Auto marshals the StringBuilder as a Unicode buffer on Windows; the native side
        /// writes into it, so it must already have enough capacity before the call.
        /// </summary>
        [DllImport("DL8.dll", EntryPoint = "DL8DeviceGetSerialNumber", CharSet = CharSet.Auto)]
        public static extern ERROR DeviceGetSerialNumber(IntPtr hDL8DLL, UInt32 index, System.Text.StringBuilder serialNumber);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceGetFriendlyName", CharSet = CharSet.Auto)]
        public static extern ERROR DeviceGetFriendlyName(IntPtr hDevice, System.Text.StringBuilder name);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceSetFriendlyName", CharSet = CharSet.Auto)]
        public static extern ERROR DeviceSetFriendlyName(IntPtr hDevice, string name);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceOpen")]
        public static extern ERROR DeviceOpen(IntPtr hDL8DLL, UInt32 index, out IntPtr phDevice);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceClose")]
        public static extern ERROR DeviceClose(IntPtr hDevice);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceGetSystemInfo")]
        public static extern ERROR DeviceGetSystemInfo(IntPtr hDevice, out SYSTEMINFO systemInfo);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceGetSystemHealth")]
        public static extern ERROR DeviceGetSystemHealth(IntPtr hDevice, out SYSTEMHEALTH systemHealth);

        [DllImport("DL8.dll", EntryPoint = "DL8DeviceUpdateFlash")]
        public static extern ERROR DeviceUpdateFlash(IntPtr hDevice);

        [DllImport("DL8.dll", EntryPoint = "DL8InputGetPreferredTimings", CharSet = CharSet.Auto)]
        public static extern ERROR InputGetPreferredTimings(IntPtr hDevice, out VDIF VDIF, out TIMINGMODE timing);

        [DllImport("DL8.dll", EntryPoint = "DL8InputSetPreferredTimings", CharSet = CharSet.Auto)]
        public static extern ERROR InputSetPreferredTimings(IntPtr hDevice, ref VDIF VDIF, TIMINGMODE timing);

        [DllImport("DL8.dll", EntryPoint = "DL8InputIsEqualisationSupported")]
        public static extern ERROR InputIsEqualisationSupported(IntPtr hDevice, out Int32 supported);

        [DllImport("DL8.dll", EntryPoint = "DL8InputGetEqualisation")]
        public static extern ERROR InputGetEqualisation(IntPtr hDevice, out EQUALISATION value);

        [DllImport("DL8.dll", EntryPoint = "DL8InputSetEqualisation")]
        public static extern ERROR InputSetEqualisation(IntPtr hDevice, EQUALISATION value);

        /// <summary>
        /// No CharSet is given, so these EDID calls marshal their strings as ANSI, unlike the
        /// serial-number and friendly-name calls, which use Auto.
        /// </summary>
        [DllImport("DL8.dll", EntryPoint = "DL8InputGetEdid")]
        public static extern ERROR InputGetEdid(IntPtr hDevice, System.Text.StringBuilder edid);

        [DllImport("DL8.dll", EntryPoint = "DL8InputSetEdid")]
        public static extern ERROR InputSetEdid(IntPtr hDevice, string edid);

        [DllImport("DL8.dll", EntryPoint = "DL8InputGetDualLinkStatus")]
        public static extern ERROR InputGetDualLinkStatus(IntPtr hDevice, out int hotplugDetect, out int signalPresent, out int dualLink);

        /// <summary>
        /// The count comes back as a signed int, while DeviceGetCount and the output indexes taken
        /// elsewhere are UInt32, so C# needs an explicit cast between them.
        /// </summary>
        [DllImport("DL8.dll", EntryPoint = "DL8OutputGetCount")]
        public static extern ERROR OutputGetCount(IntPtr hDevice, out int count);

        [DllImport("DL8.dll", EntryPoint = "DL8OutputGetPreferredTimings", CharSet = CharSet.Auto)]
        public static extern ERROR OutputGetPreferredTimings(IntPtr hDevice, UInt32 output, out VDIF VDIF, out TIMINGMODE timing);

        /// <summary>
        /// Takes no device handle; VDIF is passed by ref, so the native call can read and update
        /// the caller's struct in place.
        /// </summary>
        [DllImport("DL8.dll", EntryPoint = "DL8CalculateVideoTimings", CharSet = CharSet.Auto)]
        public static extern ERROR CalculateVideoTimings(ref VDIF VDIF, TIMINGMODE timing);

        [DllImport("DL8.dll", EntryPoint = "DL8GetConnectedOutputs")]
        public static extern ERROR GetConnectedOutputs(IntPtr hDevice, out UInt32 connectedOutputs);

        [DllImport("DL8.dll", EntryPoint = "DL8GetOutputEdid")]
        public static extern ERROR GetOutputEdid(IntPtr hDevice, UInt32 output, System.Text.StringBuilder edid);

    }
}
