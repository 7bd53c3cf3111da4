/*
 * Declares the P/Invoke entry points of X4.dll, the enums and packed struct they exchange, and one
 * managed wrapper that reads output slicing into a fixed-size array. The parameter types show the
 * data flow. Load yields a library handle, and DeviceGetCount, DeviceGetSerialNumber and
 * DeviceOpen take that handle plus a device index. DeviceOpen yields a device handle, which the
 * device, input and output calls take until DeviceClose, and Free takes the library handle. Every
 * entry point returns a CommonInterface.ERROR code, leaving success checks to callers.
 */
using System;

using System.Runtime.InteropServices;

namespace WallDesigner
{
    public static class X4Interface
    {
        #region Types
        /// <summary>
        /// These cross the native boundary as their integer values, so 0, 1 and 2 must match the
        /// library's meanings.
        /// </summary>
        public enum DVILINKOVERRIDE
        {
            FORCESINGLELINK = 0,
            FORCEDUALLINK = 1,
            DEFAULTLINK = 2,     // let the receiver chip choose
        }

        /// <summary>
        /// Members take implicit values 0 to 3 in declaration order, so reordering them changes how
        /// native genlock results map to names.
        /// </summary>
        public enum GENLOCK
        {
            GENLOCK_NONE,
            GENLOCK_MONITOR_MASTER,
            GENLOCK_INPUT_MASTER,
            GENLOCK_UNKNOWN, // can't tell.
        }

        /// <summary>
        /// Sequential layout with Pack = 1 gives 16 bytes with no padding: a 4-byte Size followed
        /// by six 2-byte readings. Field order and widths must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMHEALTH
        {
            /// <summary>
            /// Callers fill this with Marshal.SizeOf of the struct before the health call.
            /// </summary>
            public uint Size;
            public ushort Temperature;
            public ushort Volts50;
            public ushort Volts33;
            public ushort Volts25;
            public ushort Volts18;
            public ushort Volts12;
        }
        #endregion

        // Boards
        [DllImport("X4.dll", EntryPoint = "X4Load")]
        public static extern CommonInterface.ERROR Load(out IntPtr phX4DLL);

        /// <summary>
        /// This takes the library handle that Load produced, not a device handle.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4Free")]
        public static extern CommonInterface.ERROR Free(IntPtr hX4DLL);

        // Devices
        [DllImport("X4.dll", EntryPoint = "X4DeviceGetCount")]
        public static extern CommonInterface.ERROR DeviceGetCount(IntPtr hX4DLL, out uint count);

        /// <summary>
        /// CharSet.Auto marshals strings as UTF-16 on Windows NT-based systems. The StringBuilder's
        /// capacity is the buffer the native function writes into, and no length is passed with it.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSerialNumber", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceGetSerialNumber(IntPtr hX4DLL, uint index, System.Text.StringBuilder serialNumber);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetFriendlyName", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceGetFriendlyName(IntPtr hDevice, System.Text.StringBuilder name);

        [DllImport("X4.dll", EntryPoint = "X4DeviceSetFriendlyName", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceSetFriendlyName(IntPtr hDevice, string name);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetCapabilities")]
        public static extern CommonInterface.ERROR DeviceGetCapabilities(IntPtr hDevice, out uint capabilities);

        [DllImport("X4.dll", EntryPoint = "X4DeviceSetNewSlicingMethod")]
        public static extern CommonInterface.ERROR DeviceSetNewSlicingMethod(IntPtr hDevice);

        /// <summary>
        /// index selects one of the devices counted by DeviceGetCount. The returned handle is the
        /// one every per-device call below expects.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4DeviceOpen")]
        public static extern CommonInterface.ERROR DeviceOpen(IntPtr hX4DLL, uint index, out IntPtr phDevice);

        [DllImport("X4.dll", EntryPoint = "X4DeviceClose")]
        public static extern CommonInterface.ERROR DeviceClose(IntPtr hDevice);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSystemInfo")]
        public static extern CommonInterface.ERROR DeviceGetSystemInfo(IntPtr hDevice, out CommonInterface.SYSTEMINFO systemInfo);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSystemHealth")]
        public static extern CommonInterface.ERROR DeviceGetSystemHealth(IntPtr hDevice, out SYSTEMHEALTH systemHealth);

        [DllImport("X4.dll", EntryPoint = "X4DeviceUpdateFlash")]
        public static extern CommonInterface.ERROR DeviceUpdateFlash(IntPtr hDevice);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetGenlockStatus")]
        public static extern CommonInterface.ERROR DeviceGetGenlockStatus(IntPtr hDevice, out GENLOCK status);

        /// <summary>
        /// The genlock status and source reads both report through the same GENLOCK enum.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4DeviceGetGenlockSource")]
        public static extern CommonInterface.ERROR DeviceGetGenlockSource(IntPtr hDevice, out GENLOCK status);

        [DllImport("X4.dll", EntryPoint = "X4DeviceSetSmoothness")]
        public static extern CommonInterface.ERROR DeviceSetSmoothness(IntPtr hDevice, CommonInterface.SMOOTHNESS smoothness);

        [DllImport("X4.dll", EntryPoint = "X4DeviceGetSmoothness")]
        public static extern CommonInterface.ERROR DeviceGetSmoothness(IntPtr hDevice, out CommonInterface.SMOOTHNESS smoothness);

        // Inputs

        [DllImport("X4.dll", EntryPoint = "X4InputGetPreferredTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR InputGetPreferredTimings(IntPtr hDevice, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// VDIF goes by ref, so the struct is passed to the native side by reference rather than as
        /// a copy on the stack.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4InputSetPreferredTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR InputSetPreferredTimings(IntPtr hDevice, ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);
        
        /// <summary>
        /// supported comes back as an int, zero or non-zero, rather than a bool.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4InputIsEqualisationSupported")]
        public static extern CommonInterface.ERROR InputIsEqualisationSupported(IntPtr hDevice, out int supported);

        [DllImport("X4.dll", EntryPoint = "X4InputSetDVILinkState")]
        public static extern CommonInterface.ERROR InputSetDVILinkState(IntPtr hDevice, DVILINKOVERRIDE linkoverride);
        
        [DllImport("X4.dll", EntryPoint = "X4InputGetEqualisation")]
        public static extern CommonInterface.ERROR InputGetEqualisation(IntPtr hDevice, out CommonInterface.EQUALISATION value);

        [DllImport("X4.dll", EntryPoint = "X4InputSetEqualisation")]
        public static extern CommonInterface.ERROR InputSetEqualisation(IntPtr hDevice, CommonInterface.EQUALISATION value);

        /// <summary>
        /// Unlike the other string calls, the EDID pair declares no CharSet, so string and
        /// StringBuilder use the default ANSI marshalling.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4InputGetEdid")]
        public static extern CommonInterface.ERROR InputGetEdid(IntPtr hDevice, System.Text.StringBuilder edid);

        [DllImport("X4.dll", EntryPoint = "X4InputSetEdid")]
        public static extern CommonInterface.ERROR InputSetEdid(IntPtr hDevice, string edid);

        [DllImport("X4.dll", EntryPoint = "X4InputGetCurrentTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR InputGetCurrentTimings(IntPtr hDevice, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// This returns two values at once: dualLink as a zero or non-zero int, and the link
        /// override in effect, named reason here.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4InputGetDualLinkStatus")]
        public static extern CommonInterface.ERROR InputGetDualLinkStatus(IntPtr hDevice, out int dualLink, out DVILINKOVERRIDE reason);

        // Outputs
        [DllImport("X4.dll", EntryPoint = "X4OutputGetCount")]
        public static extern CommonInterface.ERROR OutputGetCount(IntPtr hDevice, out int count);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetPreferredTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetPreferredTimings(IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetCurrentTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetCurrentTimings(IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetDefaultTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetDefaultTimings(IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport("X4.dll", EntryPoint = "X4OutputSetDefaultTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputSetDefaultTimings(IntPtr hDevice, uint output, ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// refOutput is a second output number passed with the source; X4Device passes the same
        /// number as output.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetTimingSource")]
        public static extern CommonInterface.ERROR OutputSetTimingSource(IntPtr hDevice, uint output, CommonInterface.TIMINGSOURCE source, uint refOutput);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetTimingSource")]
        public static extern CommonInterface.ERROR OutputGetTimingSource(IntPtr hDevice, uint output, out CommonInterface.TIMINGSOURCE source, out uint refOutput);

        /// <summary>
        /// Edges are unsigned integers in top, left, right, bottom order. X4Device reads them as
        /// fixed-point values with 16 fractional bits.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetCropping")]
        public static extern CommonInterface.ERROR OutputSetCropping(IntPtr hDevice, uint output, uint top, uint left, uint right, uint bottom);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetCropping")]
        public static extern CommonInterface.ERROR OutputGetCropping(IntPtr hDevice, uint output, out uint top, out uint left, out uint right, out uint bottom);

        [DllImport("X4.dll", EntryPoint = "X4OutputSetTransformation")]
        public static extern CommonInterface.ERROR OutputSetTransformation(IntPtr hDevice, uint output, CommonInterface.TRANSFORM transform);
        
        [DllImport("X4.dll", EntryPoint = "X4OutputGetTransformation")]
        public static extern CommonInterface.ERROR OutputGetTransformation(IntPtr hDevice, uint output, out CommonInterface.TRANSFORM transform);

        /// <summary>
        /// enable and enabled are unsigned integers rather than bool, so the value crosses the
        /// boundary unchanged.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputEnable")]
        public static extern CommonInterface.ERROR OutputEnable(IntPtr hDevice, uint output, uint enable);

        [DllImport("X4.dll", EntryPoint = "X4OutputIsEnabled")]
        public static extern CommonInterface.ERROR OutputIsEnabled(IntPtr hDevice, uint output, out uint enabled);

        
        /// <summary>
        /// This needs no device handle, because it works only on the VDIF passed by ref and
        /// rewrites it in place.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4CalculateVideoTimings", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern CommonInterface.ERROR CalculateVideoTimings(
            ref CommonInterface.VDIF VDIF,                // VDIF message to be updated.
            CommonInterface.TIMINGMODE timing);	// Blanking method to be used when calculating timings.


        /// <summary>
        /// LPArray passes a pointer to the first OUTPUT, and no element count travels with it.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetSlicing")]
        public static extern CommonInterface.ERROR OutputSetSlicing(IntPtr hDevice, [MarshalAs(UnmanagedType.LPArray)] CommonInterface.OUTPUT[] output);

        /// <summary>
        /// This pointer-based import is private; callers use the managed overload of the same name
        /// below, which supplies a pinned buffer.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputGetSlicing")]
        private unsafe static extern CommonInterface.ERROR OutputGetSlicing(IntPtr hDevice, CommonInterface.OUTPUT* output);
        
        /// <summary>
        /// Each conversion reads one OUTPUT by ref and writes the converted OUTPUT to the out
        /// parameter.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4CoordinateConvertMIToInput")]
        public static extern CommonInterface.ERROR CoordinateConvertMIToInput(IntPtr hDevice, ref CommonInterface.OUTPUT mi, out CommonInterface.OUTPUT input);

        [DllImport("X4.dll", EntryPoint = "X4CoordinateConvertInputToMI")]
        public static extern CommonInterface.ERROR CoordinateConvertInputToMI(IntPtr hDevice, ref CommonInterface.OUTPUT input, out CommonInterface.OUTPUT mi);

        /// <summary>
        /// screennumber is where X4Device passes its outputId.
        /// </summary>
        [DllImport("X4.dll", EntryPoint = "X4OutputSetImageSource")]
        public static extern CommonInterface.ERROR OutputSetImageSource(IntPtr hDevice, uint screennumber, CommonInterface.IMAGESOURCE src);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetImageSource")]
        public static extern CommonInterface.ERROR OutputGetImageSource(IntPtr hDevice, uint screennumber, out CommonInterface.IMAGESOURCE src);

        [DllImport("X4.dll", EntryPoint = "X4OutputGetNoSignalBehaviour")]
        public static extern CommonInterface.ERROR OutputGetNoSignalBehaviour(IntPtr hDevice, out CommonInterface.MONITORSTATE state);

        [DllImport("X4.dll", EntryPoint = "X4OutputSetNoSignalBehaviour")]
        public static extern CommonInterface.ERROR OutputSetNoSignalBehaviour(IntPtr hDevice, CommonInterface.MONITORSTATE state);

        // Wrappers
        public static unsafe CommonInterface.OUTPUT[] OutputGetSlicing(IntPtr hDevice)
        {
            // The native call receives only a pointer and no count; these four OUTPUT entries are
            // all the room it is given.
            CommonInterface.OUTPUT[] value = new CommonInterface.OUTPUT[4];
            CommonInterface.ERROR error;

            // fixed pins the array for the duration of the call, so the garbage collector cannot
            // move it while native code writes through the pointer. The pointer is not used after
            // the block.
            fixed (CommonInterface.OUTPUT* values = &value[0])
            {
                error = OutputGetSlicing(hDevice, values);
            }

            // Any code other than ERROR_NO_ERROR discards the partly filled array and returns
            // null, so callers must test for null.
            return (error == CommonInterface.ERROR.ERROR_NO_ERROR) ? value : null;
        }
    };
}
