/*
 * Maps entry points of the native FX4.dll library to static P/Invoke methods, and defines the
 * enums and byte-packed structs those calls exchange. A typical path starts with DeviceGetCount,
 * then index-based calls such as DeviceGetSerialNumber, then DeviceOpen. DeviceOpen turns an index
 * into an IntPtr handle, and that handle is the first argument of most other calls until
 * DeviceClose. Each method returns a CommonInterface.ERROR status instead of throwing, and hands
 * results back through out or ref parameters. The class keeps no state, so the caller owns each
 * handle and its lifetime.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WallDesigner
{
    public static class FX4Interface
    {
        /// <summary>
        /// The temperature alarm levels are numbered 0 for unknown up to 4 for shutdown.
        /// SYSTEMHEALTH.TempAlarmLevel is a ushort, so comparing it with these uint constants
        /// widens it first; a reading of 2 equals FX4_TEMP_ALARM_LEVEL_HIGH.
        /// </summary>
        public const uint FX4_TEMP_ALARM_LEVEL_UNKNOWN = 0;
        public const uint FX4_TEMP_ALARM_LEVEL_NONE = 1;
        public const uint FX4_TEMP_ALARM_LEVEL_HIGH = 2;
        public const uint FX4_TEMP_ALARM_LEVEL_PRE_SHUTDOWN = 3;
        public const uint FX4_TEMP_ALARM_LEVEL_SHUTDOWN = 4;

        /* ------------------------------------------------------------------------------------- */
        /*                              Device Management Functions                              */
        /* ------------------------------------------------------------------------------------- */
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetCount")]
        public static extern CommonInterface.ERROR DeviceGetCount (out uint count);

        /// <summary>
        /// Works from an enumeration index rather than a handle, so a serial number can be read
        /// before DeviceOpen. The native side writes into the StringBuilder's buffer, which the
        /// marshaler sizes from its Capacity. length travels as a separate value, so a caller keeps
        /// it in step with that capacity, e.g. new StringBuilder(32) with length 32.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetSerialNumber", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceGetSerialNumber (uint index, StringBuilder serialNumber, uint length);

        /// <summary>
        /// Uses the same buffer pattern as DeviceGetSerialNumber, but is keyed by an open handle
        /// instead of an index.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetFriendlyName", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceGetFriendlyName (IntPtr hDevice, StringBuilder name, uint length);

        /// <summary>
        /// The name goes out as a plain string, which CharSet.Auto marshals as UTF-16 on Windows.
        /// No length is sent with it.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceSetFriendlyName", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceSetFriendlyName (IntPtr hDevice, string name);

        /// <summary>
        /// Turns an enumeration index into a handle written to phDevice. Managed code never reads
        /// through that handle; it only passes it back to the handle-taking calls here and finally
        /// to DeviceClose.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceOpen")]
        public static extern CommonInterface.ERROR DeviceOpen (uint index, out IntPtr phDevice);

        /// <summary>
        /// Nothing on the managed side clears the caller's IntPtr, so a copy kept after this call
        /// still holds the old handle value.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceClose")]
        public static extern CommonInterface.ERROR DeviceClose (IntPtr hDevice);

        /// <summary>
        /// SYSTEMINFO goes by ref, so whatever the caller puts in its leading Size field reaches
        /// the native side with the struct. With Pack = 1 and four uints, Marshal.SizeOf gives 16.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetSystemInfo")]
        public static extern CommonInterface.ERROR DeviceGetSystemInfo(IntPtr hDevice, ref SYSTEMINFO systemInfo);

        /// <summary>
        /// Uses the same by-ref pattern as DeviceGetSystemInfo. SYSTEMHEALTH packs to 20 bytes: two
        /// 4-byte fields and six ushorts.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetSystemHealth")]
        public static extern CommonInterface.ERROR DeviceGetSystemHealth(IntPtr hDevice, ref SYSTEMHEALTH systemHealth);

        /// <summary>
        /// Takes only the handle, so this signature passes no data about what gets flashed.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceUpdateFlash")]
        public static extern CommonInterface.ERROR DeviceUpdateFlash(IntPtr hDevice);

        /// <summary>
        /// The status comes back in the same GENLOCKSOURCE enum that OutputGetGenlockSource and
        /// OutputSetGenlockSource use, so their results can be compared member for member.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetGenlockStatus")]
        public static extern CommonInterface.ERROR OutputGetGenlockStatus(IntPtr hDevice, uint output, out GENLOCKSOURCE status);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetGenlockSource")]
        public static extern CommonInterface.ERROR OutputGetGenlockSource(IntPtr hDevice, uint output, out GENLOCKSOURCE source);

        /// <summary>
        /// Smoothness is set and read as the same CommonInterface.SMOOTHNESS enum, so a value read
        /// here can be written back unchanged.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceSetSmoothness")]
        public static extern CommonInterface.ERROR DeviceSetSmoothness (IntPtr hDevice, CommonInterface.SMOOTHNESS smoothness);

        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetSmoothness")]
        public static extern CommonInterface.ERROR DeviceGetSmoothness (IntPtr hDevice, out CommonInterface.SMOOTHNESS smoothness);

        /// <summary>
        /// The input count comes back unsigned, while OutputGetCount returns a signed int. Code
        /// that loops over both needs a cast on one side.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputGetCount")]
        public static extern CommonInterface.ERROR InputGetCount (IntPtr hDevice, out uint count);

        /// <summary>
        /// The preferred and active inputs use a signed int, unlike the uint input index taken by
        /// the per-input calls below. Passing one to the other needs a cast.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetPreferredInput")]
        public static extern CommonInterface.ERROR DeviceGetPreferredInput (IntPtr hDevice, out int input);

        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceSetPreferredInput")]
        public static extern CommonInterface.ERROR DeviceSetPreferredInput (IntPtr hDevice, int input);

        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetActiveInput")]
        public static extern CommonInterface.ERROR DeviceGetActiveInput (IntPtr hDevice, out int input);

        /// <summary>
        /// Takes its two flags as separate uints, e.g. 1 and 0, rather than the RESET struct below,
        /// even though that struct names the same two choices.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceResetSettings")]
        public static extern CommonInterface.ERROR DeviceResetSettings (IntPtr hDevice, uint bResetIP, uint bResetFriendlyName);


        /* ------------------------------------------------------------------------------------- */
        /*                                      Input Functions                                  */
        /* ------------------------------------------------------------------------------------- */
        [DllImport ("FX4.dll", EntryPoint = "FX4InputGetPreferredTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR InputGetPreferredTimings (IntPtr hDevice, uint input, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// Returns everything InputGetPreferredTimings returns, plus SDI level, colour space,
        /// colour range, subsampling and bits per pixel. bitsperpixel is one byte, so its range is
        /// 0 to 255.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputGetPreferredTimingsV2", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR InputGetPreferredTimingsV2 (IntPtr hDevice, uint input, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing, out CommonInterface.SDILEVEL sdilevel, out CommonInterface.COLOURSPACE colourspace, out CommonInterface.COLOURRANGE colourrange, out CommonInterface.SUBSAMPLING sampling, out byte bitsperpixel);

        /// <summary>
        /// VDIF is passed by ref, so the caller's struct goes to the native side and any changes
        /// made there are copied back into the caller's variable.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputSetPreferredTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR InputSetPreferredTimings (IntPtr hDevice, uint input, ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// HDRSTATUS and HDRVERSION both start with an UNSUPPORTED member at 0, so a result left at
        /// zero reads as unsupported.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputHDRStatus")]
        public static extern CommonInterface.ERROR InputHDRStatus (IntPtr hDevice, uint input, out HDRSTATUS status);

        [DllImport ("FX4.dll", EntryPoint = "FX4InputHDRVersion")]
        public static extern CommonInterface.ERROR InputHDRVersion (IntPtr hDevice, uint input, out HDRVERSION version);

        [DllImport ("FX4.dll", EntryPoint = "FX4InputHDCPStatus")]
        public static extern CommonInterface.ERROR InputHDCPStatus (IntPtr hDevice, uint input, out HDCPSTATUS status);

        /// <summary>
        /// HDCPSTATUS from the call above reports encryption state. HDCPEXTSTATUS from this call
        /// names 1.4 or 2.2 variants, with NONE at 0.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputHDCPExtStatus")]
        public static extern CommonInterface.ERROR InputHDCPExtStatus (IntPtr hDevice, uint input, out HDCPEXTSTATUS status);

        /// <summary>
        /// Reads the flag as a uint, while InputHDCPEnable below writes it as a bool. A bool
        /// parameter marshals as a 4-byte Win32 BOOL by default, so both sides have the same width.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputHDCPIsEnabled")]
        public static extern CommonInterface.ERROR InputHDCPIsEnabled (IntPtr hDevice, uint input, out uint bEnabled);

        [DllImport ("FX4.dll", EntryPoint = "FX4InputHDCPEnable")]
        public static extern CommonInterface.ERROR InputHDCPEnable (IntPtr hDevice, uint input, bool value);

        [DllImport ("FX4.dll", EntryPoint = "FX4InputGetMaxLinkRate")]
        public static extern CommonInterface.ERROR InputGetMaxLinkRate (IntPtr hDevice, uint input, out LINKRATE value);

        /// <summary>
        /// LINKRATE is read and written as the same enum, RBR 0 to HBR2 2, so a value from
        /// InputGetMaxLinkRate can be passed back here directly.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputSetMaxLinkRate")]
        public static extern CommonInterface.ERROR InputSetMaxLinkRate (IntPtr hDevice, uint input, LINKRATE value);

        /// <summary>
        /// The EDID struct carries its 256 bytes inline, so the out parameter needs no separate
        /// buffer; the marshaler allocates edid.Array when the call returns.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputGetEdid")]
        public static extern CommonInterface.ERROR InputGetEdid (IntPtr hDevice, uint input, out EDID edid);

        /// <summary>
        /// Unlike the fixed 256-byte EDID used for reading, this takes a raw byte array passed as a
        /// pointer to its first element with no length. The array's size is therefore not checked
        /// before the call.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputSetEdid")]
        public static extern CommonInterface.ERROR InputSetEdid (IntPtr hDevice, uint input, byte[] edid);


        /// <summary>
        /// Takes the input number as a signed int, unlike InputSetEdid's uint, so the same index
        /// variable needs a cast here.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputResetEdid")]
        public static extern CommonInterface.ERROR InputResetEdid (IntPtr hDevice, int input);

        /// <summary>
        /// EDIDCREATE goes by ref with its Size field and embedded VDIF. The struct's layout has to
        /// match the native side byte for byte, since Pack = 1 removes all padding.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputCreateEDID", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR InputCreateEDID (IntPtr hDevice, uint input, ref EDIDCREATE edidcreate);


        [DllImport ("FX4.dll", EntryPoint = "FX4InputGetCurrentTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR InputGetCurrentTimings (IntPtr hDevice, uint input, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// Has the same shape as InputGetPreferredTimingsV2, so the same set of locals can receive
        /// the results of either call.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4InputGetCurrentTimingsV2", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR InputGetCurrentTimingsV2 (IntPtr hDevice, uint input, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing, out CommonInterface.SDILEVEL sdilevel, out CommonInterface.COLOURSPACE colourspace, out CommonInterface.COLOURRANGE colourrange, out CommonInterface.SUBSAMPLING sampling, out byte bitsperpixel);


        /* ------------------------------------------------------------------------------------- */
        /*                                     Output Functions                                  */
        /* ------------------------------------------------------------------------------------- */
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetCount")]
        public static extern CommonInterface.ERROR OutputGetCount (IntPtr hDevice, out int count);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetPreferredTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetPreferredTimings (IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// The V2 output getters add the same five extra outs as the input V2 calls, in the same
        /// order.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetPreferredTimingsV2", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetPreferredTimingsV2 (IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing, out CommonInterface.SDILEVEL sdilevel, out CommonInterface.COLOURSPACE colourspace, out CommonInterface.COLOURRANGE colourrange, out CommonInterface.SUBSAMPLING sampling, out byte bitsperpixel);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetCurrentTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetCurrentTimings (IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetCurrentTimingsV2", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetCurrentTimingsV2 (IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing, out CommonInterface.SDILEVEL sdilevel, out CommonInterface.COLOURSPACE colourspace, out CommonInterface.COLOURRANGE colourrange, out CommonInterface.SUBSAMPLING sampling, out byte bitsperpixel);

        /// <summary>
        /// On the output side only the default timings have a setter, OutputSetDefaultTimings
        /// below; preferred and current timings are read-only in these declarations.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetDefaultTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetDefaultTimings (IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetDefaultTimingsV2", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputGetDefaultTimingsV2 (IntPtr hDevice, uint output, out CommonInterface.VDIF VDIF, out CommonInterface.TIMINGMODE timing, out CommonInterface.SDILEVEL sdilevel, out CommonInterface.COLOURSPACE colourspace, out CommonInterface.COLOURRANGE colourrange, out CommonInterface.SUBSAMPLING sampling, out byte bitsperpixel);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetDefaultTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR OutputSetDefaultTimings (IntPtr hDevice, uint output, ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);

        /// <summary>
        /// Three calls share TIMINGSOURCE: this setter, its getter and a separate current-source
        /// reader. A caller can compare what was set with what OutputGetCurrentTimingSource
        /// reports.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetTimingSource")]
        public static extern CommonInterface.ERROR OutputSetTimingSource (IntPtr hDevice, uint output, CommonInterface.TIMINGSOURCE source);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetTimingSource")]
        public static extern CommonInterface.ERROR OutputGetTimingSource (IntPtr hDevice, uint output, out CommonInterface.TIMINGSOURCE source);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetCurrentTimingSource")]
        public static extern CommonInterface.ERROR OutputGetCurrentTimingSource (IntPtr hDevice, uint output, out CommonInterface.TIMINGSOURCE source);

        /// <summary>
        /// Edges go in the order top, left, right, bottom, not the left, top, right, bottom order
        /// of a rectangle, and OutputGetCropping returns them in the same order. Swapping the first
        /// two floats silently moves the crop.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetCropping")]
        public static extern CommonInterface.ERROR OutputSetCropping (IntPtr hDevice, uint output, float top, float left, float right, float bottom);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetCropping")]
        public static extern CommonInterface.ERROR OutputGetCropping (IntPtr hDevice, uint output, out float top, out float left, out float right, out float bottom);

        /// <summary>
        /// Uses the same edge order as cropping, with a uint colour added as the last argument.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetActivePicture")]
        public static extern CommonInterface.ERROR OutputSetActivePicture (IntPtr hDevice, uint output, float top, float left, float right, float bottom, uint colour);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetActivePicture")]
        public static extern CommonInterface.ERROR OutputGetActivePicture (IntPtr hDevice, uint output, out float top, out float left, out float right, out float bottom, out uint colour);

        /// <summary>
        /// Rotation and flip are set together, so changing only one means first reading the other
        /// through OutputGetTransformation and passing it back unchanged.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetTransformation")]
        public static extern CommonInterface.ERROR OutputSetTransformation (IntPtr hDevice, uint output, CommonInterface.ROTATION rotation, CommonInterface.FLIP flip);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetTransformation")]
        public static extern CommonInterface.ERROR OutputGetTransformation (IntPtr hDevice, uint output, out CommonInterface.ROTATION rotation, out CommonInterface.FLIP flip);

        /// <summary>
        /// This parameter is named outputId rather than output, but it fills the same position as
        /// the output index in the other per-output calls.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetGenlockSource")]
        public static extern CommonInterface.ERROR OutputSetGenlockSource(IntPtr hDevice, uint outputId, GENLOCKSOURCE source);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputHDCPStatus")]
        public static extern CommonInterface.ERROR OutputHDCPStatus(IntPtr hDevice, uint output, out HDCPSTATUS status);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputHDCPExtStatus")]
        public static extern CommonInterface.ERROR OutputHDCPExtStatus(IntPtr hDevice, uint output, out HDCPEXTSTATUS status);

        /// <summary>
        /// The video and audio enable flags are passed as uint rather than bool, and their getters
        /// return uint as well.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputEnable")]
        public static extern CommonInterface.ERROR OutputEnable(IntPtr hDevice, uint output, uint enable);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputIsEnabled")]
        public static extern CommonInterface.ERROR OutputIsEnabled(IntPtr hDevice, uint output, out uint enabled);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputIsAudioEnabled")]
        public static extern CommonInterface.ERROR OutputIsAudioEnabled(IntPtr hDevice, uint output, out uint enabled);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputAudioEnable")]
        public static extern CommonInterface.ERROR OutputAudioEnable(IntPtr hDevice, uint output, uint enable);

        /// <summary>
        /// Takes no handle, so it can run before any device is opened. VDIF goes by ref, carrying
        /// values in and bringing back whatever the library writes into it.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4CalculateVideoTimings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR CalculateVideoTimings (ref CommonInterface.VDIF VDIF, CommonInterface.TIMINGMODE timing);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetImageSource")]
        public static extern CommonInterface.ERROR OutputSetImageSource (IntPtr hDevice, uint output, CommonInterface.IMAGESOURCE src);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetImageSource")]
        public static extern CommonInterface.ERROR OutputGetImageSource (IntPtr hDevice, uint output, out CommonInterface.IMAGESOURCE src);

        /// <summary>
        /// Has no output index: the no-signal behaviour is a single device-wide uint, unlike the
        /// per-output calls around it.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetNoSignalBehaviour")]
        public static extern CommonInterface.ERROR OutputGetNoSignalBehaviour(IntPtr hDevice, out uint noSignal);

        [DllImport ("FX4.dll", EntryPoint = "FX4OutputSetNoSignalBehaviour")]
        public static extern CommonInterface.ERROR OutputSetNoSignalBehaviour(IntPtr hDevice, uint noSignal);

        /// <summary>
        /// The two outs correspond to LINKTRAIN's two fields, LinkRate and Lanes, but this call
        /// returns them as separate values.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4OutputGetCurrentLinkTraining")]
        public static extern CommonInterface.ERROR OutputGetCurrentLinkTraining(IntPtr hDevice, uint output, out LINKRATE linkrate, out uint lanes);

        /// <summary>
        /// NETWORK goes by ref. With CharSet.Auto on Windows, each 16-character string takes 32
        /// bytes, so the struct marshals to 4 + 1 + 6 + 96 = 107 bytes.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceGetNetworkSettings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceGetNetworkSettings (IntPtr hDevice, ref NETWORK settings);

        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceSetNetworkSettings", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceSetNetworkSettings (IntPtr hDevice, ref NETWORK settings);

        /// <summary>
        /// BOOTLOADERMETHOD selects USB or Ethernet, with METHOD_NONE at 0.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceEnterBootloader", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceEnterBootloader (IntPtr hDevice, BOOTLOADERMETHOD method);

        /// <summary>
        /// The password goes out as a plain UTF-16 string, like DeviceSetFriendlyName's name.
        /// </summary>
        [DllImport ("FX4.dll", EntryPoint = "FX4DeviceSetPassword", CharSet = CharSet.Auto)]
        public static extern CommonInterface.ERROR DeviceSetPassword(IntPtr hDevice, string password);

        /* ------------------------------------------------------------------------------------- */
        /*                                      Enums                                            */
        /* ------------------------------------------------------------------------------------- */
        public enum GENLOCKSOURCE : int{
            /// <summary>
            /// The numbers here and in the other enums are explicit and must stay as they are,
            /// since the native side sees only the int.
            /// </summary>
            GENLOCK_SOURCE_NONE = 0,
            GENLOCK_SOURCE_INPUT = 1,
            GENLOCK_SOURCE_SYNC = 2,
            GENLOCK_SOURCE_INPUT0 = 3,
            GENLOCK_SOURCE_INPUT1 = 4,
            GENLOCK_SOURCE_INPUT2 = 5,
            GENLOCK_SOURCE_OUTPUT0 = 6,
        };

        public enum HDCPEXTSTATUS : int{
            HDCPEXTSTATUS_NONE = 0,
            HDCPEXTSTATUS_HDCP14 = 1,
            HDCPEXTSTATUS_HDCP14_CONTENT_LIMITED = 2,
            HDCPEXTSTATUS_HDCP22 = 3,
        };

        public enum HDCPSTATUS : int{
            /// <summary>
            /// UNKNOWN at 0 means a zero result is not read as either encrypted or not encrypted.
            /// </summary>
            HDCPSTATUS_UNKNOWN = 0,
            HDCPSTATUS_NOT_ENCRYPTED = 1,
            HDCPSTATUS_ENCRYPTED = 2,
            HDCPSTATUS_ERROR = 3,
        };

        public enum HDRSTATUS : int{
            HDRSTATUS_UNSUPPORTED = 0,
            HDRSTATUS_NONE = 1,
            HDRSTATUS_NO = 2,
            HDRSTATUS_YES = 3,
        };

        public enum HDRVERSION : int{
            HDRVERSION_UNSUPPORTED = 0,
            HDRVERSION_NONE = 1,
            HDRVERSION_TRAD_GAMMA_SDR = 2,
            HDRVERSION_TRAD_GAMMA_HDR = 3,
            HDRVERSION_SMPTE2084 = 4,
            HDRVERSION_HLG = 5,
        };
        
        public enum LINKRATE : int{
            /// <summary>
            /// Values rise with the rate names, RBR 0, HBR 1 and HBR2 2, and match
            /// InputGetMaxLinkRate, InputSetMaxLinkRate and OutputGetCurrentLinkTraining.
            /// </summary>
            LINKRATE_RBR = 0,
            LINKRATE_HBR = 1,
            LINKRATE_HBR2 = 2,
        };
        
        public enum BOOTLOADERMETHOD : int{
            METHOD_NONE = 0,
            METHOD_USB = 1,
            METHOD_ETHERNET = 2,
        };

        /* ------------------------------------------------------------------------------------- */
        /*                                      Structures                                       */
        /* ------------------------------------------------------------------------------------- */
        [StructLayout (LayoutKind.Sequential, Pack = 1)]
        public struct EDID
        {
            /// <summary>
            /// ByValArray with SizeConst 256 stores the bytes inline, so the struct is exactly 256
            /// bytes when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=256)]
            public byte[] Array;
        };
        
        [StructLayout (LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        public struct EDIDCREATE
        {
            /// <summary>
            /// Size leads, as in the other by-ref structs here.
            /// </summary>
            public uint Size;
            public uint Extension;
            public uint Mode;
            /// <summary>
            /// ByValTStr with SizeConst 14 reserves 14 characters inline, which is 28 bytes under
            /// CharSet.Auto on Windows. The marshaler keeps a terminator inside that space, so at
            /// most 13 characters of Name get through.
            /// </summary>
            [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 14)]
            public string Name;
            /// <summary>
            /// The capability flags are single bytes, so a 0 or 1 fits without the 4-byte BOOL a
            /// plain bool field would take.
            /// </summary>
            public byte SupportYCbCr420;
            public byte SupportYCbCr422;
            public byte SupportYCbCr444;
            /// <summary>
            /// VDIF sits inline between the flag bytes, so with Pack = 1 its size sets the offset
            /// of every field after it.
            /// </summary>
            public CommonInterface.VDIF VDIF;
            public byte Support10bpc;
            public byte Support12bpc;
            public byte SupportHDRStatic;
            public byte SupportBT2020;
            public byte SupportAudio;
        };

        [StructLayout (LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        public struct NETWORK
        {
            public uint Size;
            /// <summary>
            /// I1 makes DHCP a single byte; without it, a bool field would marshal as a 4-byte BOOL
            /// and shift every later field by three bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)] public bool DHCP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public byte[] MACAddress;
            /// <summary>
            /// Each address string holds 16 characters inline, so up to 15 characters plus a
            /// terminator fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string IPAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string Gateway;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string Subnet;
        };
        
        [StructLayout (LayoutKind.Sequential, Pack = 1)]
        public struct RESET
        {
            /// <summary>
            /// Plain bool fields marshal as 4-byte BOOLs by default, so this struct is 8 bytes,
            /// unlike NETWORK.DHCP, which I1 shrinks to one byte.
            /// </summary>
            public bool ResetIP;
            public bool ResetFriendlyName;
        };

        [StructLayout (LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMINFO {
            public uint Size;
            /// <summary>
            /// The versions come back as raw uints; this struct does not define how they split into
            /// parts.
            /// </summary>
            public uint HardwareVersion;
            public uint FPGAVersion;
            public uint FirmwareVersion;
        };
        
        [StructLayout (LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMHEALTH
        {
            public uint Size;
            /// <summary>
            /// Temperature is the only signed field, so readings below zero can be represented; the
            /// status fields after it are all ushorts.
            /// </summary>
            public int Temperature;
            public ushort PSU_IO_GOOD;
            public ushort PSU_1V2_GOOD;
            public ushort PSU_1V8_GOOD;
            public ushort PSU_3V3_GOOD;
            public ushort FPGAStatus;
            /// <summary>
            /// This field is compared with the FX4_TEMP_ALARM_LEVEL constants at the top of the
            /// class, which run from 0 to 4.
            /// </summary>
            public ushort TempAlarmLevel;
        };

        /// <summary>
        /// Has no StructLayout attribute, but C# structs default to sequential layout. Its two
        /// fields mirror the two outs of OutputGetCurrentLinkTraining.
        /// </summary>
        public struct LINKTRAIN
        {
            public LINKRATE LinkRate;
            public uint Lanes;
        };
    }
}
