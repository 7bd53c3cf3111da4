/*
 * Defines the shared error codes, timing flags, enums and interop structures used to talk to
 * devices through a native SDK, plus the base class that wraps one open device handle.
 * CommonInterface holds values and structs whose field order and widths mirror native layouts, so
 * they can be passed directly to native functions. BaseDevice owns hDevice and the last error
 * code, and gives each device feature a virtual method with a neutral default, so a subclass
 * overrides only what its hardware offers. DL8Device is such a subclass: each method passes
 * hDevice to a DL8Interface function, hands the returned code to CheckResult, and turns structured
 * results into JSON through ScriptInterface's serializer. A failed call either just records the
 * code or, for most codes, closes the handle, after which IsValid stays false until a new handle
 * is set.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WallDesigner
{
    /// <summary>
    /// Common interface
    /// </summary>
    public static class CommonInterface
    {
        /// <summary>
        /// SDK codes are small offsets from this base, so ERROR_UNSUPPORTED = 0x01170000 + 11 =
        /// 0x0117000B; ERROR_NO_ERROR is the one member outside this range, at zero.
        /// </summary>
        private const uint ERROR_BASE = 0x01170000;                 //base of the SDK error codes
        /// <summary>
        /// USB codes start 0x100 above the SDK base, so USBERROR_INVALID_HANDLE = 0x01170101 and
        /// never collides with ERROR_INVALID_HANDLE = 0x01170002 even though both use a small
        /// offset.
        /// </summary>
        private const uint USBERROR_BASE = ERROR_BASE + 0x100;      //base of the USB error codes

        /// <summary>
        /// Error code list
        /// </summary>
        public enum ERROR : uint
        {
            /// <summary>
            /// Zero is the only success value; CheckResult treats any other member, and any
            /// unlisted uint cast to this enum, as a failure.
            /// </summary>
            ERROR_NO_ERROR = 0,     //no error

            ERROR_OUT_OF_MEMORY = ERROR_BASE + 0,             //out of memory
            ERROR_BUFFER_TOO_SMALL = ERROR_BASE + 1,          //supplied buffer was too small
            ERROR_INVALID_HANDLE = ERROR_BASE + 2,            //invalid handle
            ERROR_INVALID_DEVICE = ERROR_BASE + 3,            //invalid device
            ERROR_INVALID_INPUT = ERROR_BASE + 4,             //invalid input
            ERROR_INVALID_OUTPUT = ERROR_BASE + 5,            //invalid output
            ERROR_INVALID_METHOD = ERROR_BASE + 6,            //invalid method
            ERROR_MUTEX_FAIL = ERROR_BASE + 7,                //mutex failure
            ERROR_EDID_READ_FAIL = ERROR_BASE + 8,            //EDID read failure
            ERROR_EDID_WRITE_FAIL = ERROR_BASE + 9,           //EDID write failure
            ERROR_INVALID_EDID = ERROR_BASE + 10,             //invalid EDID
            ERROR_UNSUPPORTED = ERROR_BASE + 11,              //unsupported operation

            /// <summary>
            /// The USB block starts at offset 1, so USBERROR_BASE itself is not a member.
            /// </summary>
            USBERROR_INVALID_HANDLE = USBERROR_BASE + 1,        
            USBERROR_READ_ERROR = USBERROR_BASE + 2,
            USBERROR_RX_QUEUE_NOT_READY = USBERROR_BASE + 3,
            USBERROR_WRITE_ERROR = USBERROR_BASE + 4,
            USBERROR_RESET_ERROR = USBERROR_BASE + 5,
            USBERROR_INVALID_PARAMETER = USBERROR_BASE + 6,
            USBERROR_INVALID_REQUEST_LENGTH = USBERROR_BASE + 7,
            USBERROR_DEVICE_IO_FAILED = USBERROR_BASE + 8,
            USBERROR_INVALID_BAUDRATE = USBERROR_BASE + 9,
            USBERROR_FUNCTION_NOT_SUPPORTED = USBERROR_BASE + 10,
            USBERROR_GLOBAL_DATA_ERROR = USBERROR_BASE + 11,
            USBERROR_SYSTEM_ERROR_CODE = USBERROR_BASE + 12,
            USBERROR_READ_TIMED_OUT = USBERROR_BASE + 13,
            USBERROR_WRITE_TIMED_OUT = USBERROR_BASE + 14,
            USBERROR_IO_PENDING = USBERROR_BASE + 15,

            /// <summary>
            /// These two stand apart from the numbered run: DEVICE_NOT_FOUND = 0x01170100 + 255 =
            /// 0x011701FF and NACK = 0x01170100 + 256 = 0x01170200.
            /// </summary>
            USBERROR_DEVICE_NOT_FOUND = USBERROR_BASE + 255,
            /// <summary>
            /// NACK is one of the four codes that CheckResult records without closing the device.
            /// </summary>
            USBERROR_NACK = USBERROR_BASE + 256,
        }

        /// <summary>
        /// Returns the timing mode matching the given timing flags
        /// </summary>
        public static TIMINGMODE GetTimingModeFromFlags(VDIFFLAGS flags)
        {
            // The checks run in a fixed order and the first matching bit wins: flags 0x0900 (CVT
            // plus GTF) give CVT_TIMING_MODE, and 0x0C00 (CVT-RB plus GTF) give CVTRB_TIMING_MODE.
            // Bits other than these four formula bits, such as INTERLACED, do not affect the
            // result.
            if ((flags & VDIFFLAGS.VDIF_FLAG_CVT_TIMING) != 0)
            {
                return TIMINGMODE.CVT_TIMING_MODE;
            }
            if ((flags & VDIFFLAGS.VDIF_FLAG_CVTRB_TIMING) != 0)
            {
                return TIMINGMODE.CVTRB_TIMING_MODE;
            }
            if ((flags & VDIFFLAGS.VDIF_FLAG_GTF_TIMING) != 0)
            {
                return TIMINGMODE.GTF_TIMING_MODE;
            }
            if ((flags & VDIFFLAGS.VDIF_FLAG_SMPTE_TIMING) != 0)
            {
                return TIMINGMODE.SMPTE_TIMING_MODE;
            }
            // Reached when none of the four formula bits is set, e.g. flags 0x0003;
            // SMPTE_TIMING_MODE_B is never returned here because no flag leads to it.
            return TIMINGMODE.CUSTOM_TIMING_MODE;
        }

        /// <summary>
        /// A rotation value
        /// </summary>
        public enum ROTATION
        {
            /// <summary>
            /// Each value times 90 gives the angle in its name, e.g. ROTATION_270 = 3.
            /// </summary>
            ROTATION_NONE = 0,      //tl, right, bottom
            ROTATION_90 = 1,        //bl, top, right
            ROTATION_180 = 2,       //br, left, top
            ROTATION_270 = 3        //tr, bottom, left
        }

        /// <summary>
        /// A flip value
        /// </summary>
        public enum FLIP
        {
            /// <summary>
            /// These are plain values, not bit flags, so no single FLIP member means both flips at
            /// once.
            /// </summary>
            FLIP_NONE = 0,
            FLIP_HORZ = 1,
            FLIP_VERT = 2
        }

        /// <summary>
        /// A structure to represent a Transformation
        /// </summary>
        public struct TRANSFORMSTRUCT
        {
            /// <summary>
            /// Holding rotation and flip as two fields lets this struct express a rotation combined
            /// with a flip, which one TRANSFORM value cannot.
            /// </summary>
            public ROTATION     Rotation;
            public FLIP         Flip;
        }

        /// <summary>
        /// A structure to represent a Transformation as an int value
        /// </summary>
        public enum TRANSFORM
        {
            /// <summary>
            /// Rotations share the numbers 0 to 3 with ROTATION, but the flips are moved to 4 and
            /// 5, so TRANSFORM.FLIP_HORZ is 4 while FLIP.FLIP_HORZ is 1; converting between the two
            /// enums needs that offset, not a plain cast.
            /// </summary>
            ROTATION_NONE = 0,      //tl, right, bottom
            ROTATION_90 = 1,        //bl, top, right
            ROTATION_180 = 2,       //br, left, top
            ROTATION_270 = 3,       //tr, bottom, left
            FLIP_HORZ = 4,
            FLIP_VERT = 5
        }

        /// <summary>
        /// Monitor state enum
        /// </summary>
        public enum MONITORSTATE
        {
            /// <summary>
            /// X4MonitorOff takes the value 1 implicitly; BaseDevice.GetNoSignalBehaviour returns
            /// X4MonitorOn by default.
            /// </summary>
            X4MonitorOn = 0,
            X4MonitorOff
        }

        /// <summary>
        /// Input equalisation levels
        /// </summary>
        public enum EQUALISATION
        {
            /// <summary>
            /// Levels are numbered 0 to 7 implicitly, so casting an int outside that range gives a
            /// value with no name.
            /// </summary>
            EQUALISATION_LEVEL0 = 0,
            EQUALISATION_LEVEL1,
            EQUALISATION_LEVEL2,
            EQUALISATION_LEVEL3,
            EQUALISATION_LEVEL4,
            EQUALISATION_LEVEL5,
            EQUALISATION_LEVEL6,
            EQUALISATION_LEVEL7,
        }

        /// <summary>
        /// Timing mode
        /// </summary>
        public enum TIMINGMODE
        {
            /// <summary>
            /// Implicit numbering gives CUSTOM 0, CVT 1, CVTRB 2, GTF 3, SMPTE 4, MIN 5, MAX 6 and
            /// SMPTE_TIMING_MODE_B 7, so the last valid mode is numbered after both markers.
            /// </summary>
            CUSTOM_TIMING_MODE = 0,             //prefer a timing that was obtained from the native library function calls
            CVT_TIMING_MODE,                    //prefer a timing created with the CVT formula
            CVTRB_TIMING_MODE,                  //prefer a timing created with the CVT-RB (reduced blanking) formula
            GTF_TIMING_MODE,                    //prefer a timing created with the GTF formula
            SMPTE_TIMING_MODE,                  //prefer a timing created with the SMPTE formula
            MIN_TIMING_MODE,                    //NOT A VALID MODE - internal use only (for validation)
            MAX_TIMING_MODE,                    //NOT A VALID MODE - internal use only (for validation)
            SMPTE_TIMING_MODE_B,                //prefer a timing created with the SMPTE V2 formula (compressed blanking)
        }
        

        /// <summary>
        /// Structure capturing active picture
        /// </summary>
        public struct ACTIVEPICTURE
        {
            /// <summary>
            /// Active area - normalised co-ordinates
            /// </summary>
            public float             X0;        /* normalised left coordinate                     */
            public float             Y0;        /* normalised top coordinate                      */
            public float             X1;        /* normalised right coordinate                    */
            public float             Y1;        /* normalised bottom coordinate                   */
            public UInt32            Colour;    /* screen background colour													*/
        };

        /// <summary>
        /// Structure capturing cropping region
        /// </summary>
        public struct CROPPING
        {
            /// <summary>
            /// Same four normalised edges as ACTIVEPICTURE, without a background colour.
            /// </summary>
            public float             X0;        /* normalised left coordinate                     */
            public float             Y0;        /* normalised top coordinate                      */
            public float             X1;        /* normalised right coordinate                    */
            public float             Y1;        /* normalised bottom coordinate                   */
        };

        /// <summary>
        /// Flags used to represent a timing
        /// </summary>
        [Flags]
        public enum VDIFFLAGS : ushort
        {
            /// <summary>
            /// Each member is a single bit of the 16-bit value, so flags combine with | and are
            /// tested with &amp;, as GetTimingModeFromFlags does; the ushort base also fixes the
            /// field width inside VDIF and TIMINGS.
            /// </summary>
            VDIF_FLAG_INTERLACED = 0x0001,
            VDIF_FLAG_HSYNC_POSITIVE = 0x0002,
            VDIF_FLAG_VSYNC_POSITIVE = 0x0004,
            VDIF_FLAG_READ_ONLY = 0x0008,
            VDIF_FLAG_NOSIGNAL = 0x0010,
            VDIF_FLAG_OUTOFRANGE = 0x0020,
            VDIF_FLAG_UNRECOGNISABLE = 0x0040,
            VDIF_FLAG_NONVESA = 0x0080,
            /// <summary>
            /// The four formula bits, CVT 0x0100, CVTRB 0x0400, GTF 0x0800 and SMPTE 0x2000, are
            /// the only ones GetTimingModeFromFlags reads.
            /// </summary>
            VDIF_FLAG_CVT_TIMING = 0x0100,
            VDIF_FLAG_DVI = 0x0200,
            VDIF_FLAG_CVTRB_TIMING = 0x0400,
            VDIF_FLAG_GTF_TIMING = 0x0800,
            VDIF_FLAG_VIDEO = 0x1000,
            VDIF_FLAG_SMPTE_TIMING = 0x2000,
            VDIF_FLAG_HD_MODE  = 0x4000,                //nominal 720p or higher mode
            VDIF_FLAG_YPRPB_CANDIDATE = 0x8000,         //looks reasonably like YPrPb timing
        }

        /// <summary>
        /// Structure capturing a timing
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct VDIF
        {
            /// <summary>
            /// Sequential layout fixes field order for marshalling, so fields must not be reordered
            /// or retyped; under default packing the two-byte Flags is followed by two padding
            /// bytes so HorAddrTime starts on a four-byte boundary.
            /// </summary>
            public UInt32 HorFrequency;
            public UInt32 VerFrequency;
            public UInt32 PixelClock;
            public VDIFFLAGS Flags;         
            public UInt32 HorAddrTime;      //timings specified in pixels, raster lines or milliseconds (msec)
            public UInt32 HorRightBorder;
            public UInt32 HorFrontPorch;
            public UInt32 HorSyncTime;
            public UInt32 HorBackPorch;
            public UInt32 HorLeftBorder;
            public UInt32 VerAddrTime;
            public UInt32 VerBottomBorder;
            public UInt32 VerFrontPorch;
            public UInt32 VerSyncTime;
            public UInt32 VerBackPorch;
            public UInt32 VerTopBorder;
            /// <summary>
            /// ByValTStr embeds a fixed 128-character buffer inside the struct rather than a
            /// pointer; a longer string is cut to fit when marshalled, and the character width
            /// follows CharSet.Auto.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Description;
        }

        /// <summary>
        /// Structure capturing output description
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct OUTPUT
        {
            /// <summary>
            /// Pack = 1 removes all padding, so the native side sees six consecutive 32-bit fields,
            /// 24 bytes in all; Size is meant to carry that byte count.
            /// </summary>
            public UInt32 Size;         //The size of this structure 
            public UInt32 top;          //The top left coordinates of the target output buffer area. All coordinates within the buffer plane should be given as absolute non-negative integers relative to the active image area.
            public UInt32 left;         //are given as absolute positive non-negative integers relative to the top-left of the active image area.
            public UInt32 right;        //The bottom right coordinates of the target output buffer area. All coordinates within the buffer plane are
            public UInt32 bottom;       //given as absolute positive non-negative integers relative to the top-left of the active image area.
            public UInt32 transform;    //Transform to be applied as output picture is cropped
        }

        /// <summary>
        /// Structure capturing system information
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMINFO
        {
            /// <summary>
            /// With Pack = 1 the layout is 4 + 1 + 1 + 2 = 8 bytes, with no padding between the
            /// byte fields and FirmwareVersion.
            /// </summary>
            public UInt32 Size;                 /* The size of this structure               */
            public byte HardwareVersion;        /* Hardware version eg. rev 1               */
            public byte FPGAVersion;            /* Current FPGA revision                    */
            public UInt16 FirmwareVersion;      /* Current USB firmware version             */
        };

        /// <summary>
        /// Smoothness levels
        /// </summary>
        public enum SMOOTHNESS
        {
            /// <summary>
            /// Levels are numbered 0 to 4 implicitly; BaseDevice.GetSmoothness returns level 0 by
            /// default.
            /// </summary>
            SMOOTHNESS_LEVEL0 = 0,
            SMOOTHNESS_LEVEL1,
            SMOOTHNESS_LEVEL2,
            SMOOTHNESS_LEVEL3,
            SMOOTHNESS_LEVEL4,
        }

        /// <summary>
        /// Image sources
        /// </summary>
        public enum IMAGESOURCE
        {
	        /// <summary>
	        /// Value 0 is also what BaseDevice.GetOutputImageSource returns when a device does not
	        /// override it.
	        /// </summary>
	        IMGSRC_CROPPING = 0,				//Pass through
	        IMGSRC_TSTPAT_GREYS,				//Test pattern with grey colours
	        IMGSRC_TSTPAT_COLOUR,				//Test pattern with full colour
	        IMGSRC_TSTPAT_GREYMOVE,				//Test pattern with grey colours and movement
	        IMGSRC_TSTPAT_COLOURMOVE			//Test pattern with full colour and movement
        }

        /// <summary>
        /// Timing sources
        /// </summary>
        public enum TIMINGSOURCE
        {
	        /// <summary>
	        /// MONITOR is 0 and DEFAULT is 1; BaseDevice's timing-source getters return DEFAULT.
	        /// </summary>
	        MONITOR,	//Follow the monitor timing
	        DEFAULT		//Always use a default monitor timing
        }

        /// <summary>
        /// SDI Interface Level
        /// </summary>
        public enum SDILEVEL : byte
        {
            /// <summary>
            /// Byte-backed like COLOURSPACE, COLOURRANGE and SUBSAMPLING, so each of these takes
            /// one byte in TIMINGS.
            /// </summary>
            SDI_LEVEL_AUTO = 0,	//Automatic
            SDI_LEVEL_A,		//Level A (10 bit commands)
            SDI_LEVEL_B			//Level B (20 bit commands)
        }

        /// <summary>
        /// Colour space enum
        /// </summary>
        public enum COLOURSPACE : byte
        {
            COLOUR_SPACE_AUTO = 0,      //automatic
            COLOUR_SPACE_RGB709,        //RGB ITU-R BT.709
            COLOUR_SPACE_RGB601,        //RGB ITU-R BT.601
            COLOUR_SPACE_YUV709,        //YCbCr Y'CbCr ITU-R BT.709
            COLOUR_SPACE_YUV601,        //YCbCr Y'CbCr ITU-R BT.601
            COLOUR_SPACE_RGB2020,       //RGB ITU-R BT.2020
            COLOUR_SPACE_YUV2020,       //YCbCr Y'CbCr ITU-R BT.2020
        }

        /// <summary>
        /// Colour range enum
        /// </summary>
        public enum COLOURRANGE : byte
        {
            COLOUR_RANGE_AUTO = 0,      //automatic
            COLOUR_RANGE_FULL,          //full range
            COLOUR_RANGE_LIMITED        //limited range
        }

        /// <summary>
        /// Sampling method enum
        /// </summary>
        public enum SUBSAMPLING : byte
        {
            SUBSAMPLING_AUTO = 0,       //automatic
            SUBSAMPLING_444,            //4:4:4
            SUBSAMPLING_422,            //4:2:2
            SUBSAMPLING_420             //4:2:0
        }

        /// <summary>
        /// Structure capturing timing description
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TIMINGS
        {
            /// <summary>
            /// The five one-byte fields fill offsets 0 to 4; under default Sequential packing three
            /// padding bytes follow so HorFrequency starts at offset 8. From HorFrequency on, the
            /// fields repeat VDIF's order and types exactly.
            /// </summary>
            public SDILEVEL SDILevel;                   //SDI level for timing
            public COLOURSPACE ColourSpace;             //colour space for timing
            public COLOURRANGE ColourRange;             //colour range for timing
            public SUBSAMPLING Sampling;                //subsampling method for timing
            public byte BitsPerPixel;                   //bits per pixel for timing
            public UInt32 HorFrequency;
            public UInt32 VerFrequency;
            public UInt32 PixelClock;
            /// <summary>
            /// Two-byte Flags again, followed by padding before HorAddrTime as in VDIF.
            /// </summary>
            public VDIFFLAGS Flags;         
            public UInt32 HorAddrTime;                  //timings specified in pixels, raster lines or milliseconds (msec)
            public UInt32 HorRightBorder;
            public UInt32 HorFrontPorch;
            public UInt32 HorSyncTime;
            public UInt32 HorBackPorch;
            public UInt32 HorLeftBorder;
            public UInt32 VerAddrTime;
            public UInt32 VerBottomBorder;
            public UInt32 VerFrontPorch;
            public UInt32 VerSyncTime;
            public UInt32 VerBackPorch;
            public UInt32 VerTopBorder;
            /// <summary>
            /// Same fixed 128-character inline buffer as VDIF.Description.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Description;
        };
    }

    /////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Base device
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public abstract class BaseDevice
    {
        /// <summary>
        /// IntPtr.Zero means no device is open; IsValid and CheckValid test against it, and
        /// DL8Device.CloseDevice sets it back to zero after closing.
        /// </summary>
        protected IntPtr hDevice = IntPtr.Zero;     //handle to the device
        /// <summary>
        /// Kept until cleared: CheckResult overwrites it on each failure but leaves it alone on
        /// success, so it shows the latest failure until ResetLastError is called.
        /// </summary>
        protected CommonInterface.ERROR lastErrorCode = CommonInterface.ERROR.ERROR_NO_ERROR;   //last error code from a native SDK call

        //////////////////////////////////////////////////////////////////////////////////////
        public abstract DeviceType Type
        {
            // Each subclass reports the kind of device it wraps; DL8Device returns DeviceType.dl8.
            get;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        ~BaseDevice()
        {
            // Calls CloseDevice when the object is finalized, on the finalizer thread; overrides
            // must therefore cope with a zero handle and with being called more than once, as
            // DL8Device's does by testing and then zeroing hDevice.
            CloseDevice();
        }

        //////////////////////////////////////////////////////////////////////////////////////
        public bool IsValid
        {
            // Only reports whether a handle is held, not whether the hardware still answers; it
            // becomes false when CheckResult closes the device after a failure.
            get { return (hDevice != IntPtr.Zero); }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        public CommonInterface.ERROR LastErrorCode
        {
            get { return lastErrorCode; }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        public void ResetLastError()
        {
            // The only place the error is cleared; calling it before a series of operations makes
            // LastErrorCode afterwards reflect only that series.
            lastErrorCode = CommonInterface.ERROR.ERROR_NO_ERROR;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public int? GetActiveInput()
        {
            // Devices without input selection answer null, which tells the caller there is no
            // answer rather than input 0.
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public int? GetPreferredInput()
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetPreferredInput(string jsonInputId)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        abstract public string GetFriendlyName();

        //////////////////////////////////////////////////////////////////////////////////////
        abstract public void SetFriendlyName(string value);

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string ReadInputEDID(UInt32 inputId)
        {
            // JSON getters default to null when a device lacks the feature, whereas DL8Device's
            // overrides return the text null after a failed call, so callers must handle both a
            // null reference and that string.
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void WriteInputEDID(UInt32 inputId, string jsonEdid)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void ResetInputEDID(int inputId)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void CreateInputEDID(UInt32 inputId, string jsonOptions)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void ResetDeviceSettings(string reset)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetPreferredInputTimings(UInt32 inputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetPreferredInputTimingsV2(UInt32 inputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetPreferredInputTimings(UInt32 inputId, string value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetCurrentInputTimings(UInt32 inputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetCurrentInputTimingsV2(UInt32 inputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public CommonInterface.EQUALISATION GetInputEqualisation(UInt32 inputId)
        {
            // Level 0 doubles as the unsupported answer, so it cannot be told apart from a real
            // level 0 reading.
            return CommonInterface.EQUALISATION.EQUALISATION_LEVEL0;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetInputEqualisation(UInt32 inputId, CommonInterface.EQUALISATION value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public X4Interface.DVILINKOVERRIDE GetInputDVILinkOverride(UInt32 inputId)
        {
            return X4Interface.DVILINKOVERRIDE.DEFAULTLINK;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public bool InputDVIIsDualLink(UInt32 inputId)
        {
            return false;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetInputDVILinkOverride(UInt32 inputId, X4Interface.DVILINKOVERRIDE value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.HDRSTATUS GetInputHDRStatus(UInt32 inputId)
        {
            // The HDR and HDCP getters return enum members meaning none, unsupported or unknown,
            // so a device without these features reports their absence instead of throwing.
            return FX4Interface.HDRSTATUS.HDRSTATUS_NONE;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.HDRVERSION GetInputHDRVersion(UInt32 inputId)
        {
            return FX4Interface.HDRVERSION.HDRVERSION_UNSUPPORTED;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.HDCPSTATUS GetInputHDCPStatus(UInt32 inputId)
        {
            return FX4Interface.HDCPSTATUS.HDCPSTATUS_UNKNOWN;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.HDCPEXTSTATUS GetInputHDCPExtStatus(UInt32 inputId)
        {
            return FX4Interface.HDCPEXTSTATUS.HDCPEXTSTATUS_NONE;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public bool GetInputHDCPEnable(UInt32 inputId)
        {
            return false;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetInputHDCPEnable(UInt32 inputId, bool value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.LINKRATE GetInputMaxLinkRate(UInt32 inputId)
        {
            return FX4Interface.LINKRATE.LINKRATE_RBR;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetInputMaxLinkRate(UInt32 inputId, FX4Interface.LINKRATE value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public CommonInterface.SMOOTHNESS GetSmoothness()
        {
            return CommonInterface.SMOOTHNESS.SMOOTHNESS_LEVEL0;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetSmoothness(CommonInterface.SMOOTHNESS value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public CommonInterface.MONITORSTATE GetNoSignalBehaviour()
        {
            return CommonInterface.MONITORSTATE.X4MonitorOn;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetNoSignalBehaviour(CommonInterface.MONITORSTATE value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public X4Interface.GENLOCK GetGenlockStatus()
        {
            return X4Interface.GENLOCK.GENLOCK_NONE;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public X4Interface.GENLOCK GetGenlockSource()
        {
            return X4Interface.GENLOCK.GENLOCK_NONE;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.GENLOCKSOURCE GetOutputGenlockStatus(UInt32 outputId)
        {
            return FX4Interface.GENLOCKSOURCE.GENLOCK_SOURCE_NONE;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputTimings(UInt32 outputId, string jsonTimings)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public CommonInterface.TIMINGSOURCE GetOutputTimingSource(UInt32 outputId)
        {
            // Both timing-source getters answer DEFAULT rather than MONITOR for devices that do
            // not override them.
            return CommonInterface.TIMINGSOURCE.DEFAULT;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public CommonInterface.TIMINGSOURCE GetOutputCurrentTimingSource(UInt32 outputId)
        {
            return CommonInterface.TIMINGSOURCE.DEFAULT;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public CommonInterface.IMAGESOURCE GetOutputImageSource(UInt32 outputId)
        {
            return CommonInterface.IMAGESOURCE.IMGSRC_CROPPING;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputImageSource(UInt32 outputId, CommonInterface.IMAGESOURCE source)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputSlicing(UInt32 inputId, string jsonSlicing)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.HDCPSTATUS GetOutputHDCPStatus(UInt32 outputId)
        {
            return FX4Interface.HDCPSTATUS.HDCPSTATUS_UNKNOWN;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.HDCPEXTSTATUS GetOutputHDCPExtStatus(UInt32 inputId)
        {
            return FX4Interface.HDCPEXTSTATUS.HDCPEXTSTATUS_NONE;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public bool GetOutputEnable(UInt32 outputId)
        {
            // Unlike most defaults here, output enable defaults to true, so outputs of a device
            // that cannot switch them are reported as on.
            return true;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputEnable(UInt32 outputId, bool enable)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public bool GetOutputAudioEnable(UInt32 outputId)
        {
            // Audio defaults to off, the opposite of the output enable default.
            return false;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputAudioEnable(UInt32 outputId, bool enable)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public UInt32 GetConnectedInputs()
        {
            // Zero means no inputs are reported; DL8Device overrides both connection counts.
            return 0;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public UInt32 GetConnectedOutputs()
        {
            return 0;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetOutputCropping(UInt32 outputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputCropping(UInt32 outputId, float top, float left, float right, float bottom)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetOutputActivePicture(UInt32 outputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputActivePicture(UInt32 outputId, float top, float left, float right, float bottom, UInt32 colour)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetOutputTransformation(UInt32 outputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputTransformation(UInt32 outputId, CommonInterface.ROTATION rotation, CommonInterface.FLIP flip)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetOutputGenlockSource(UInt32 outputId, FX4Interface.GENLOCKSOURCE source)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public FX4Interface.GENLOCKSOURCE GetOutputGenlockSource(UInt32 outputId)
        {
            return FX4Interface.GENLOCKSOURCE.GENLOCK_SOURCE_NONE;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetOutputCurrentLinkTraining(UInt32 outputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetNetworkSettings(string value)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetNetworkSettings()
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetCurrentOutputTimings(UInt32 outputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetCurrentOutputTimingsV2(UInt32 outputId)
        {
            return null;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetDefaultOutputTimings(UInt32 outputId)
        {
            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////////
        virtual public string GetDefaultOutputTimingsV2(UInt32 outputId)
        {
            return null;
        }
        //////////////////////////////////////////////////////////////////////////////////////
        abstract public string GetPreferredOutputTimings(UInt32 outputId);

        //////////////////////////////////////////////////////////////////////////////////////
        abstract public string GetPreferredOutputTimingsV2(UInt32 outputId);

        //////////////////////////////////////////////////////////////////////////////////////
        abstract public string GetSystemInfo();

        //////////////////////////////////////////////////////////////////////////////////////
        abstract public string GetSystemHealth();

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void EnterBootloader()
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        virtual public void SetPassword(string password)
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        abstract public void UpdateFlash();

        //////////////////////////////////////////////////////////////////////////////////////
        abstract public void CloseDevice();

        //////////////////////////////////////////////////////////////////////////////////////
        public void SetDeviceHandle(IntPtr hDevice)
        {
            // Closes any handle already held before storing the new one, so replacing a handle
            // does not leave the old device open; the new value is stored unchecked, and
            // IntPtr.Zero leaves the object invalid.
            CloseDevice();
            this.hDevice = hDevice;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        public bool CheckValid()
        {
            //check if the device is already open and connected
            if (hDevice == IntPtr.Zero)
            {
                //refresh the device list
                ScriptInterface.Instance.RefreshDeviceList();

                //return status
                return (hDevice != IntPtr.Zero);
            }
            else
            {
                //nope, it's still connected
                return true;
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        protected bool CheckResult(CommonInterface.ERROR errorCode)
        {
            // Every nonzero code is a failure and is stored before deciding whether to close the
            // handle.
            if (errorCode != CommonInterface.ERROR.ERROR_NO_ERROR)
            {
                lastErrorCode = errorCode;
                // These four codes keep the handle open and every other failure closes it:
                // USBERROR_READ_TIMED_OUT closes the device and turns IsValid false, while
                // ERROR_UNSUPPORTED only records the code.
                if ((errorCode != CommonInterface.ERROR.USBERROR_NACK) &&
                    (errorCode != CommonInterface.ERROR.ERROR_UNSUPPORTED) &&
                    (errorCode != CommonInterface.ERROR.ERROR_INVALID_INPUT) &&
                    (errorCode != CommonInterface.ERROR.ERROR_INVALID_OUTPUT))
                {
                    // After this, later calls on the same object pass IntPtr.Zero to the native
                    // functions until a new handle is set.
                    CloseDevice();
                }
                // Callers use false to pick a fallback result, such as the text null,
                // String.Empty, 0 or level 0.
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// DL8 device
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class DL8Device : BaseDevice
    {
        /// <summary>
        /// The default argument is IntPtr.Zero, which gives an object that stays invalid until
        /// SetDeviceHandle supplies a handle; a given handle is stored as is.
        /// </summary>
        public DL8Device(IntPtr hDevice = default(IntPtr))
        {
            this.hDevice = hDevice;
        }

        public override DeviceType Type
        {
            get { return DeviceType.dl8; }
        }

        public override string GetFriendlyName()
        {
            // The native call writes into a buffer of 512 characters capacity owned by this
            // method; on failure the result is String.Empty, not null or the text null.
            StringBuilder value = new StringBuilder(512);
            return (CheckResult(DL8Interface.DeviceGetFriendlyName(hDevice, value)) ? value.ToString() : String.Empty);
        }

        public override void SetFriendlyName(string value)
        {
            // The outcome only updates LastErrorCode and may close the device; nothing is returned
            // to the caller.
            CheckResult(DL8Interface.DeviceSetFriendlyName(hDevice, value));
        }

        public override string GetSystemInfo()
        {
            DL8Interface.SYSTEMINFO info = new DL8Interface.SYSTEMINFO();
            // On success the native struct is serialized to JSON; on failure the four-character
            // text null is returned so the result still parses as JSON.
            return (CheckResult(DL8Interface.DeviceGetSystemInfo(hDevice, out info)) ? ScriptInterface.Instance.Serializer.Serialize(info) : "null");
        }

        public override string GetSystemHealth()
        {
            DL8Interface.SYSTEMHEALTH info = new DL8Interface.SYSTEMHEALTH();
            // Size is set to the marshalled byte count of DL8Interface.SYSTEMHEALTH before the
            // native call.
            info.Size = (UInt32)Marshal.SizeOf(info);
            return (CheckResult(DL8Interface.DeviceGetSystemHealth(hDevice, out info)) ? ScriptInterface.Instance.Serializer.Serialize(info) : "null");
        }

        public override string GetPreferredInputTimings(UInt32 inputId)
        {
            CommonInterface.VDIF timing;
            CommonInterface.TIMINGMODE mode;
            // inputId is not passed to the native function, so every input id gives the same
            // timing; the mode returned with it is dropped and only the VDIF is serialized.
            return (CheckResult(DL8Interface.InputGetPreferredTimings(hDevice, out timing, out mode)) ? ScriptInterface.Instance.Serializer.Serialize(timing) : "null");
        }

        public override string GetPreferredInputTimingsV2(UInt32 inputId)
        {
            // The V2 form returns exactly the same VDIF JSON as the first form on this device.
            return GetPreferredInputTimings(inputId);
        }

        public override void SetPreferredInputTimings(UInt32 inputId, string value)
        {
            // The JSON must map onto VDIF's field names; the mode is then derived from Flags, e.g.
            // Flags containing 0x0400 give CVTRB_TIMING_MODE and Flags with no formula bit give
            // CUSTOM_TIMING_MODE. inputId is not used.
            CommonInterface.VDIF timing = ScriptInterface.Instance.Serializer.Deserialize<CommonInterface.VDIF>(value);
            CommonInterface.TIMINGMODE mode = CommonInterface.GetTimingModeFromFlags(timing.Flags);
            // Passed by ref so the native function receives a pointer to the struct.
            CheckResult(DL8Interface.InputSetPreferredTimings(hDevice, ref timing, mode));
        }

        public override CommonInterface.EQUALISATION GetInputEqualisation(UInt32 inputId)
        {
            CommonInterface.EQUALISATION value;
            // inputId is not forwarded; level 0 is returned on failure, which matches a real level
            // 0 unless LastErrorCode is checked.
            return (CheckResult(DL8Interface.InputGetEqualisation(hDevice, out value)) ? value : CommonInterface.EQUALISATION.EQUALISATION_LEVEL0);
        }

        public override void SetInputEqualisation(UInt32 inputId, CommonInterface.EQUALISATION value)
        {
            // inputId is not forwarded, so the native call has no input to choose from.
            CheckResult(DL8Interface.InputSetEqualisation(hDevice, value));
        }

        public override string GetPreferredOutputTimings(UInt32 outputId)
        {
            CommonInterface.VDIF timing;
            CommonInterface.TIMINGMODE mode;
            // Unlike the input getter, outputId is forwarded, so each output is queried
            // separately; the mode is dropped.
            return (CheckResult(DL8Interface.OutputGetPreferredTimings(hDevice, outputId, out timing, out mode)) ? ScriptInterface.Instance.Serializer.Serialize(timing) : "null");
        }

        public override string GetPreferredOutputTimingsV2(UInt32 outputId)
        {
            // The V2 form returns the same VDIF JSON as the first form on this device.
            return GetPreferredOutputTimings(outputId);
        }

        public override bool InputDVIIsDualLink(UInt32 inputId)
        {
            // A failed call returns false, which matches a single-link reading unless
            // LastErrorCode is checked.
            int hotplugDetect, signalPresent, dualLink;
            // A nonzero dualLink is reported as dual link; hotplugDetect and signalPresent are
            // ignored here.
            return (CheckResult(DL8Interface.InputGetDualLinkStatus(hDevice, out hotplugDetect, out signalPresent, out dualLink)) ? Convert.ToBoolean(dualLink) : false);
        }

        public override UInt32 GetConnectedInputs()
        {
            // Convert.ToUInt32 passes a non-negative int through unchanged and throws
            // OverflowException for a negative one; a failed call gives 0.
            int hotplugDetect, signalPresent, dualLink;
            // The connected input count is taken from the signalPresent value of the dual-link
            // query, not from a separate input query.
            return (CheckResult(DL8Interface.InputGetDualLinkStatus(hDevice, out hotplugDetect, out signalPresent, out dualLink)) ? Convert.ToUInt32(signalPresent) : 0);
        }

        public override UInt32 GetConnectedOutputs()
        {
            UInt32 value;
            // The output count comes from its own native call and is 0 on failure.
            return (CheckResult(DL8Interface.GetConnectedOutputs(hDevice, out value)) ? value : 0);
        }

        public override void UpdateFlash()
        {
            // Any failure other than the four kept codes closes the device after the flash update.
            CheckResult(DL8Interface.DeviceUpdateFlash(hDevice));
        }

        public override void CloseDevice()
        {
            // The zero test makes repeated calls harmless, which matters because the finalizer,
            // SetDeviceHandle and CheckResult can each call this method.
            if (hDevice != IntPtr.Zero)
            {
                DL8Interface.DeviceClose(hDevice);
                // Zeroing after closing keeps IsValid accurate and stops a later call from closing
                // the same handle a second time.
                hDevice = IntPtr.Zero;
            }
        }
    }
}
