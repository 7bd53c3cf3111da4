/*
 * Declares cdecl P/Invoke entry points into FX4DFU.dll, each returning an Int32 status. By
 * parameter name, FX4DFU_Init produces the context handle that every other call takes and
 * FX4DFU_Close takes back, and the calls that count or select devices state which FX4DFU_Method
 * they use.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WallDesigner
{
    public static class FX4DFUInterface
    {
        /// <summary>
        /// Backed by UInt32 so it marshals at 32-bit width; FX4DFU_METHODS has no explicit value
        /// and takes the next one, 2, which equals the number of methods above it.
        /// </summary>
        public enum FX4DFU_Method : UInt32
        {
            FX4DFU_METHOD_USB_DFU = 0,
            FX4DFU_METHOD_UDP_BFTP = 1,
            FX4DFU_METHODS
        }

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 FX4DFU_Init(out IntPtr device, UInt32 debug);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 FX4DFU_SelectDevice(IntPtr device, FX4DFU_Method method, Int32 index);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 FX4DFU_DeviceCount(IntPtr device, FX4DFU_Method method, out UInt32 count);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 FX4DFU_AddDevice(IntPtr device, string IPAddress, string serialNumber);

        /// <summary>
        /// The native library calls this delegate through a cdecl pointer, but the marshaler keeps
        /// the delegate alive only for the duration of the registering call, so the caller must
        /// hold a reference to it for as long as progress may be reported.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackDelegate(IntPtr arg, UInt32 percent);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 FX4DFU_RegisterProgressCallback(IntPtr device, CallbackDelegate callback, IntPtr arg);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 FX4DFU_GetSerialNumber(IntPtr device, StringBuilder serialNumber, UInt32 len);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 FX4DFU_WriteFile(IntPtr device, string filename);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 FX4DFU_VerifyFile(IntPtr device, string filename);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 FX4DFU_Jump(IntPtr device, UInt32 address);

        [DllImport("FX4DFU.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 FX4DFU_Close(IntPtr device);
    }
}
