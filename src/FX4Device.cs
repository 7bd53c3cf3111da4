/*
 * Connects one FX4 unit's native handle to the BaseDevice members that script code calls through
 * COM. Each member passes hDevice to a native FX4Interface or CommonInterface function and hands
 * the returned status to CheckResult. Getters turn the native results into JSON through
 * ScriptInterface.Instance.Serializer, and setters build native structs from JSON with the same
 * serializer. A failed read returns a fallback instead of data: mostly the literal text "null",
 * otherwise a default enum value, false, an empty string or a null reference. CloseDevice releases
 * the handle and zeroes it, and every member called after that passes IntPtr.Zero to the native
 * layer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;

namespace WallDesigner
{
	using static FX4Interface;
	using static CommonInterface;

	/// <summary>
	/// Callers must have full trust, and the class is visible to COM. Input and output ids arrive
	/// as plain numbers, and structured values travel in both directions as JSON strings.
	/// </summary>
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public class FX4Device : BaseDevice
	{
		/// <summary>
		/// The handle defaults to IntPtr.Zero, the value CloseDevice leaves behind, so an instance
		/// built without a handle looks the same as a closed one to every member here.
		/// </summary>
		public FX4Device(IntPtr hDevice = default(IntPtr))
		{
			this.hDevice = hDevice;
		}

		public override DeviceType Type
		{
			get { return DeviceType.fx4; }
		}

		public override string GetFriendlyName()
		{
			// The builder's capacity of 512 is also passed as the buffer length, so the native
			// call is told how many characters it has room for.
			var friendlyName = new StringBuilder(512);
			if(CheckResult(DeviceGetFriendlyName(hDevice, friendlyName, (uint)friendlyName.Capacity)))
			{
				return friendlyName.ToString();
			}
			// A failed read gives an empty string here, not the "null" text that the JSON getters
			// return.
			return string.Empty;
		}

		public override void SetFriendlyName(string value)
		{
			CheckResult(DeviceSetFriendlyName(hDevice,value));
		}

		public override string GetSystemInfo()
		{
			FX4Interface.SYSTEMINFO sysInfo = new FX4Interface.SYSTEMINFO();
			// Size is filled in before the call with the struct's unmanaged size from
			// Marshal.SizeOf, and it travels into the native function with the rest of the struct.
			sysInfo.Size = (uint)Marshal.SizeOf(sysInfo);
			if(CheckResult(DeviceGetSystemInfo(hDevice, ref sysInfo)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(sysInfo);
			}
			// The literal "null" is itself valid JSON, so script callers can parse a failed read
			// the same way as a good one.
			return "null";
		}

		public override string GetSystemHealth()
		{
			SYSTEMHEALTH health = new SYSTEMHEALTH();
			health.Size = (uint)Marshal.SizeOf(health);
			if(CheckResult(DeviceGetSystemHealth(hDevice, ref health)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(health);
			}
			return "null";
		}

		public override string GetPreferredInputTimings(uint inputId)
		{
			VDIF vdif;
			TIMINGMODE timingMode;
			// The native call also returns a timing mode, but it is dropped and only the VDIF is
			// serialized. Every non-V2 timing getter in this class does the same.
			if(CheckResult(InputGetPreferredTimings(hDevice, inputId, out vdif, out timingMode)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(vdif);
			}
			return "null";
		}

		public override string GetPreferredInputTimingsV2(uint inputId)
		{
			VDIF vdif; TIMINGMODE timingMode; SDILEVEL sdiLevel; COLOURSPACE colourSpace;
			COLOURRANGE colourRange; SUBSAMPLING subsampling;
			byte bitsPerPixel;
			// The V2 call also returns the SDI level, colour space, colour range, subsampling and
			// bits per pixel next to the VDIF, and all of them are folded into one TIMINGS value.
			if(CheckResult(InputGetPreferredTimingsV2(hDevice, inputId, out vdif, out timingMode, out sdiLevel,
				out colourSpace, out colourRange, out subsampling, out bitsPerPixel)))
			{
				// TIMINGS is declared without new and filled field by field, so the compiler
				// accepts the serialize call only once every field is assigned. A field added to
				// TIMINGS needs a line here and in each of the other V2 getters.
				TIMINGS timings;
				timings.SDILevel = sdiLevel;
				timings.ColourSpace = colourSpace;
				timings.ColourRange = colourRange;
				timings.Sampling = subsampling;
				timings.BitsPerPixel = bitsPerPixel;
				timings.HorFrequency = vdif.HorFrequency;
				timings.VerFrequency = vdif.VerFrequency;
				timings.PixelClock = vdif.PixelClock;
				timings.Flags = vdif.Flags;
				timings.HorAddrTime = vdif.HorAddrTime;
				timings.HorRightBorder = vdif.HorRightBorder;
				timings.HorFrontPorch = vdif.HorFrontPorch;
				timings.HorSyncTime = vdif.HorSyncTime;
				timings.HorBackPorch = vdif.HorBackPorch;
				timings.HorLeftBorder = vdif.HorLeftBorder;
				timings.VerAddrTime = vdif.VerAddrTime;
				timings.VerBottomBorder = vdif.VerBottomBorder;
				timings.VerFrontPorch = vdif.VerFrontPorch;
				timings.VerSyncTime = vdif.VerSyncTime;
				timings.VerBackPorch = vdif.VerBackPorch;
				timings.VerTopBorder = vdif.VerTopBorder;
				timings.Description = vdif.Description;

				return ScriptInterface.Instance.Serializer.Serialize(timings);
			}
			return "null";
		}

		public override void SetPreferredInputTimings(uint inputId, string value)
		{
			// The JSON is read as a VDIF, which holds no timing mode. The mode for the native call
			// is derived from its Flags through GetTimingModeFromFlags.
			VDIF vdif = ScriptInterface.Instance.Serializer.Deserialize<VDIF>(value);

			TIMINGMODE timingMode = GetTimingModeFromFlags(vdif.Flags);

			CheckResult(InputSetPreferredTimings(hDevice, inputId, ref vdif, timingMode));
		}

		public override string GetCurrentInputTimings(uint inputId)
		{
			VDIF vdif;
			TIMINGMODE timingMode;
			if(CheckResult(InputGetCurrentTimings(hDevice, inputId, out vdif, out timingMode)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(vdif);
			}
			return "null";
		}

		public override string GetCurrentInputTimingsV2(uint inputId)
		{
			VDIF vdif; TIMINGMODE timingMode; SDILEVEL sdiLevel; COLOURSPACE colourSpace;
			COLOURRANGE colourRange; SUBSAMPLING subsampling;
			byte bitsPerPixel;
			if (CheckResult(InputGetCurrentTimingsV2(hDevice, inputId, out vdif, out timingMode, out sdiLevel,
				out colourSpace, out colourRange, out subsampling, out bitsPerPixel)))
			{
				TIMINGS timings;
				timings.SDILevel = sdiLevel;
				timings.ColourSpace = colourSpace;
				timings.ColourRange = colourRange;
				timings.Sampling = subsampling;
				timings.BitsPerPixel = bitsPerPixel;
				timings.HorFrequency = vdif.HorFrequency;
				timings.VerFrequency = vdif.VerFrequency;
				timings.PixelClock = vdif.PixelClock;
				timings.Flags = vdif.Flags;
				timings.HorAddrTime = vdif.HorAddrTime;
				timings.HorRightBorder = vdif.HorRightBorder;
				timings.HorFrontPorch = vdif.HorFrontPorch;
				timings.HorSyncTime = vdif.HorSyncTime;
				timings.HorBackPorch = vdif.HorBackPorch;
				timings.HorLeftBorder = vdif.HorLeftBorder;
				timings.VerAddrTime = vdif.VerAddrTime;
				timings.VerBottomBorder = vdif.VerBottomBorder;
				timings.VerFrontPorch = vdif.VerFrontPorch;
				timings.VerSyncTime = vdif.VerSyncTime;
				timings.VerBackPorch = vdif.VerBackPorch;
				timings.VerTopBorder = vdif.VerTopBorder;
				timings.Description = vdif.Description;

				return ScriptInterface.Instance.Serializer.Serialize(timings);
			}
			return "null";
		}

		public override HDRSTATUS GetInputHDRStatus(uint inputId)
		{
			HDRSTATUS status;
			// When the query fails, HDRSTATUS_NONE is returned, so a failed query reads the same
			// as a real none status.
			if(CheckResult(InputHDRStatus(hDevice, inputId, out status)))
			{
				return status;
			}
			return HDRSTATUS.HDRSTATUS_NONE;
		}

		public override HDRVERSION GetInputHDRVersion(uint inputId)
		{
			HDRVERSION version;
			// A failed query reports HDRVERSION_UNSUPPORTED.
			if(CheckResult(InputHDRVersion(hDevice, inputId, out version)))
			{
				return version;
			}
			return HDRVERSION.HDRVERSION_UNSUPPORTED;
		}

		public override HDCPSTATUS GetInputHDCPStatus(uint inputId)
		{
			HDCPSTATUS status;
			// A failed query reports HDCPSTATUS_UNKNOWN. The output HDCP getter further down uses
			// the same fallback.
			if(CheckResult(InputHDCPStatus(hDevice, inputId, out status)))
			{
				return status;
			}
			return HDCPSTATUS.HDCPSTATUS_UNKNOWN;
		}

		public override HDCPEXTSTATUS GetInputHDCPExtStatus(uint inputId)
		{
			HDCPEXTSTATUS extStatus;
			if(CheckResult(InputHDCPExtStatus(hDevice, inputId, out extStatus)))
			{
				return extStatus;
			}
			return HDCPEXTSTATUS.HDCPEXTSTATUS_NONE;
		}

		public override bool GetInputHDCPEnable(uint inputId)
		{
			uint hdcpEnabled;
			// The && stops early: a failed query yields false without reading hdcpEnabled.
			// Otherwise Convert.ToBoolean turns any nonzero value into true, for example 0 gives
			// false and 2 gives true.
			return CheckResult(InputHDCPIsEnabled(hDevice, inputId, out hdcpEnabled)) && Convert.ToBoolean(hdcpEnabled);
		}

		public override void SetInputHDCPEnable(uint inputId, bool value)
		{
			// The bool goes to the native call as it is, while the output enable setters turn it
			// into 1 or 0 themselves.
			CheckResult(InputHDCPEnable(hDevice, inputId, value));
		}

		public override LINKRATE GetInputMaxLinkRate(uint inputId)
		{
			LINKRATE maxLinkRate;
			if(CheckResult(InputGetMaxLinkRate(hDevice, inputId, out maxLinkRate)))
			{
				return maxLinkRate;
			}
			// A failed read reports LINKRATE_RBR.
			return LINKRATE.LINKRATE_RBR;
		}

		public override void SetInputMaxLinkRate(uint inputId, LINKRATE value)
		{
			CheckResult(InputSetMaxLinkRate(hDevice, inputId, value));
		}

		public override SMOOTHNESS GetSmoothness()
		{
			SMOOTHNESS smoothness;
			if(CheckResult(DeviceGetSmoothness(hDevice, out smoothness)))
			{
				return smoothness;
			}
			// A failed read reports SMOOTHNESS_LEVEL0.
			return SMOOTHNESS.SMOOTHNESS_LEVEL0;
		}

		public override void SetSmoothness(SMOOTHNESS value)
		{
			CheckResult(DeviceSetSmoothness(hDevice, value));
		}

		public override MONITORSTATE GetNoSignalBehaviour()
		{
			uint noSignalBehaviour = 0;
			if(CheckResult(OutputGetNoSignalBehaviour(hDevice, out noSignalBehaviour)))
			{
				// Only a native value of 1 means monitor off; every other value, expected or not,
				// maps to monitor on. For example, 0 gives X4MonitorOn and 1 gives X4MonitorOff.
				if(noSignalBehaviour != 1) 
					return MONITORSTATE.X4MonitorOn;
				else
					return MONITORSTATE.X4MonitorOff;
			}
			// A failed read also reports monitor on.
			return MONITORSTATE.X4MonitorOn;
		}

		public override void SetNoSignalBehaviour(MONITORSTATE value)
		{
			// This is the reverse of the getter: only X4MonitorOff writes 1, and every other state
			// writes 0.
			uint noSignal = value == MONITORSTATE.X4MonitorOff ? 1u : 0u;
			CheckResult(OutputSetNoSignalBehaviour(hDevice,noSignal));
		}

		public override string GetOutputCurrentLinkTraining(uint outputId)
		{
			LINKTRAIN linkTraining = new LINKTRAIN();
			// The out arguments write straight into the fields of the new LINKTRAIN, so the struct
			// is ready to serialize without a copy step.
			if(CheckResult(OutputGetCurrentLinkTraining(hDevice, outputId, out linkTraining.LinkRate, out linkTraining.Lanes)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(linkTraining);
			}
			// Unlike most getters here, a failure returns a null reference rather than the text
			// "null".
			return null;
		}

		public override GENLOCKSOURCE GetOutputGenlockStatus(uint outputId)
		{
			GENLOCKSOURCE genlock;
			// The value CheckResult returns is not used, so genlock is returned whatever status
			// the call reported. The genlock source getter below works the same way.
			CheckResult(OutputGetGenlockStatus(hDevice, outputId, out genlock));
			return genlock;
		}

		public override GENLOCKSOURCE GetOutputGenlockSource(uint outputId)
		{
			GENLOCKSOURCE genlockSource;
			CheckResult(OutputGetGenlockSource(hDevice, outputId, out genlockSource));
			return genlockSource;
		}

		public override int? GetActiveInput()
		{
			int index;
			// The nullable return lets a failed read come back as null instead of a number that
			// looks like an input index.
			if(CheckResult(DeviceGetActiveInput(hDevice,out index)))
			{
				return index;
			}
			return null;
		}

		public override int? GetPreferredInput()
		{
			int index;
			if(CheckResult(DeviceGetPreferredInput(hDevice,out index)))
			{
				return index;
			}
			return null;
		}

		public override void CreateInputEDID(uint inputId, string jsonOptions)
		{
			EDIDCREATE edidCreate = ScriptInterface.Instance.Serializer.Deserialize<EDIDCREATE>(jsonOptions);

			// Size is set after deserializing, so any Size in the JSON is replaced by the struct's
			// real unmanaged size.
			edidCreate.Size = (uint)Marshal.SizeOf(edidCreate);

			CheckResult(InputCreateEDID(hDevice, inputId, ref edidCreate));
		}

		public override string ReadInputEDID(uint inputId)
		{
			EDID edid;
			if(CheckResult(InputGetEdid(hDevice, inputId, out edid)))
			{
				// Only edid.Array is serialized. WriteInputEDID reads a byte[] back through the
				// same serializer, so the output of this method can be passed to it unchanged.
				return ScriptInterface.Instance.Serializer.Serialize(edid.Array);
			}
			return "null";
		}

		public override void WriteInputEDID(uint inputId, string jsonEdid)
		{
			byte[] edid = ScriptInterface.Instance.Serializer.Deserialize<byte[]>(jsonEdid);
			CheckResult(InputSetEdid(hDevice, inputId, edid));
		}

		public override void ResetInputEDID(int inputId)
		{
			// This member takes a signed inputId, unlike the other input members.
			CheckResult(InputResetEdid(hDevice,inputId));
		}

		public override void SetPreferredInput(string jsonInputId)
		{
			// The text "null" is sent to the device as index -1. Any other text must deserialize
			// to an int.
			int index = -1;
			if(jsonInputId != "null")
			{
				index = ScriptInterface.Instance.Serializer.Deserialize<int>(jsonInputId);
			}
			CheckResult(DeviceSetPreferredInput(hDevice,index));
		}

		/// <summary>
		/// Current, preferred and default output timings each come in a VDIF-only form and a V2
		/// form. They are built the same way as the input versions, using the output functions of
		/// the native layer.
		/// </summary>
		public override string GetCurrentOutputTimings(uint outputId)
		{
			VDIF vdif;
			TIMINGMODE timingMode;
			if(CheckResult(OutputGetCurrentTimings(hDevice,outputId, out vdif, out timingMode)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(vdif);
			}
			return "null";
		}

		public override string GetCurrentOutputTimingsV2(uint outputId)
		{
			VDIF vdif; TIMINGMODE timingMode; SDILEVEL sdiLevel; COLOURSPACE colourSpace;
			COLOURRANGE colourRange; SUBSAMPLING subsampling;
			byte bitsPerPixel;
			if (CheckResult(OutputGetCurrentTimingsV2(hDevice, outputId, out vdif, out timingMode, out sdiLevel,
				out colourSpace, out colourRange, out subsampling, out bitsPerPixel)))
			{
				TIMINGS timings;
				timings.SDILevel = sdiLevel;
				timings.ColourSpace = colourSpace;
				timings.ColourRange = colourRange;
				timings.Sampling = subsampling;
				timings.BitsPerPixel = bitsPerPixel;
				timings.HorFrequency = vdif.HorFrequency;
				timings.VerFrequency = vdif.VerFrequency;
				timings.PixelClock = vdif.PixelClock;
				timings.Flags = vdif.Flags;
				timings.HorAddrTime = vdif.HorAddrTime;
				timings.HorRightBorder = vdif.HorRightBorder;
				timings.HorFrontPorch = vdif.HorFrontPorch;
				timings.HorSyncTime = vdif.HorSyncTime;
				timings.HorBackPorch = vdif.HorBackPorch;
				timings.HorLeftBorder = vdif.HorLeftBorder;
				timings.VerAddrTime = vdif.VerAddrTime;
				timings.VerBottomBorder = vdif.VerBottomBorder;
				timings.VerFrontPorch = vdif.VerFrontPorch;
				timings.VerSyncTime = vdif.VerSyncTime;
				timings.VerBackPorch = vdif.VerBackPorch;
				timings.VerTopBorder = vdif.VerTopBorder;
				timings.Description = vdif.Description;

				return ScriptInterface.Instance.Serializer.Serialize(timings);
			}
			return "null";
		}

		public override string GetPreferredOutputTimings(uint outputId)
		{
			VDIF vdif;
			TIMINGMODE timingMode;
			if(CheckResult(OutputGetPreferredTimings(hDevice, outputId, out vdif, out timingMode)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(vdif);
			}
			return "null";
		}

		public override string GetPreferredOutputTimingsV2(uint outputId)
		{
			VDIF vdif; TIMINGMODE timingMode; SDILEVEL sdiLevel; COLOURSPACE colourSpace;
			COLOURRANGE colourRange; SUBSAMPLING subsampling;
			byte bitsPerPixel;
			if (CheckResult(OutputGetPreferredTimingsV2(hDevice, outputId, out vdif, out timingMode, out sdiLevel,
				out colourSpace, out colourRange, out subsampling, out bitsPerPixel)))
			{
				TIMINGS timings;
				timings.SDILevel = sdiLevel;
				timings.ColourSpace = colourSpace;
				timings.ColourRange = colourRange;
				timings.Sampling = subsampling;
				timings.BitsPerPixel = bitsPerPixel;
				timings.HorFrequency = vdif.HorFrequency;
				timings.VerFrequency = vdif.VerFrequency;
				timings.PixelClock = vdif.PixelClock;
				timings.Flags = vdif.Flags;
				timings.HorAddrTime = vdif.HorAddrTime;
				timings.HorRightBorder = vdif.HorRightBorder;
				timings.HorFrontPorch = vdif.HorFrontPorch;
				timings.HorSyncTime = vdif.HorSyncTime;
				timings.HorBackPorch = vdif.HorBackPorch;
				timings.HorLeftBorder = vdif.HorLeftBorder;
				timings.VerAddrTime = vdif.VerAddrTime;
				timings.VerBottomBorder = vdif.VerBottomBorder;
				timings.VerFrontPorch = vdif.VerFrontPorch;
				timings.VerSyncTime = vdif.VerSyncTime;
				timings.VerBackPorch = vdif.VerBackPorch;
				timings.VerTopBorder = vdif.VerTopBorder;
				timings.Description = vdif.Description;

				return ScriptInterface.Instance.Serializer.Serialize(timings);
			}
			return "null";
		}

		public override string GetDefaultOutputTimings(uint outputId)
		{
			VDIF vdif;
			TIMINGMODE timingMode;
			if(CheckResult(OutputGetDefaultTimings(hDevice, outputId, out vdif, out timingMode)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(vdif);
			}
			return "null";
		}

		public override string GetDefaultOutputTimingsV2(uint outputId)
		{
			VDIF vdif; TIMINGMODE timingMode; SDILEVEL sdiLevel; COLOURSPACE colourSpace;
			COLOURRANGE colourRange; SUBSAMPLING subsampling;
			byte bitsPerPixel;
			if (CheckResult(OutputGetDefaultTimingsV2(hDevice, outputId, out vdif, out timingMode, out sdiLevel,
				out colourSpace, out colourRange, out subsampling, out bitsPerPixel)))
			{
				TIMINGS timings;
				timings.SDILevel = sdiLevel;
				timings.ColourSpace = colourSpace;
				timings.ColourRange = colourRange;
				timings.Sampling = subsampling;
				timings.BitsPerPixel = bitsPerPixel;
				timings.HorFrequency = vdif.HorFrequency;
				timings.VerFrequency = vdif.VerFrequency;
				timings.PixelClock = vdif.PixelClock;
				timings.Flags = vdif.Flags;
				timings.HorAddrTime = vdif.HorAddrTime;
				timings.HorRightBorder = vdif.HorRightBorder;
				timings.HorFrontPorch = vdif.HorFrontPorch;
				timings.HorSyncTime = vdif.HorSyncTime;
				timings.HorBackPorch = vdif.HorBackPorch;
				timings.HorLeftBorder = vdif.HorLeftBorder;
				timings.VerAddrTime = vdif.VerAddrTime;
				timings.VerBottomBorder = vdif.VerBottomBorder;
				timings.VerFrontPorch = vdif.VerFrontPorch;
				timings.VerSyncTime = vdif.VerSyncTime;
				timings.VerBackPorch = vdif.VerBackPorch;
				timings.VerTopBorder = vdif.VerTopBorder;
				timings.Description = vdif.Description;

				return ScriptInterface.Instance.Serializer.Serialize(timings);
			}
			return "null";
		}

		public override void SetOutputTimings(uint outputId, string jsonTimings)
		{
			// The literal "null" switches the output to MONITOR timing and writes no default
			// timings. Any other text must be timing JSON.
			if(jsonTimings != "null")
			{
				VDIF vdif = ScriptInterface.Instance.Serializer.Deserialize<VDIF>(jsonTimings);

				// The same JSON is parsed a second time as FX4SDIVDIF, only to read an SDILevel
				// value from it.
				FX4SDIVDIF sdiVdif = ScriptInterface.Instance.Serializer.Deserialize<FX4SDIVDIF>(jsonTimings);

				TIMINGMODE timingMode = GetTimingModeFromFlags(vdif.Flags);

				// An SMPTE mode together with SDILevel 2 is sent as SMPTE_TIMING_MODE_B; any other
				// level keeps the mode taken from the flags. For example, flags that give
				// SMPTE_TIMING_MODE with SDILevel 2 result in SMPTE_TIMING_MODE_B.
				if(timingMode == TIMINGMODE.SMPTE_TIMING_MODE && sdiVdif.SDILevel == 2)
				{
					timingMode = TIMINGMODE.SMPTE_TIMING_MODE_B;
				}

				// The timings are stored as the default first, and only then is the source set to
				// DEFAULT, so the output switches to the values just written.
				CheckResult(OutputSetDefaultTimings(hDevice,outputId, ref vdif, timingMode));
				CheckResult(OutputSetTimingSource(hDevice,outputId,TIMINGSOURCE.DEFAULT));
			}
			else
			{
				CheckResult(OutputSetTimingSource(hDevice,outputId,TIMINGSOURCE.MONITOR));
			}
		}

		public override TIMINGSOURCE GetOutputTimingSource(uint outputId)
		{
			TIMINGSOURCE timingSource;
			if(CheckResult(OutputGetTimingSource(hDevice,outputId,out timingSource)))
			{
				return timingSource;
			}
			// Both timing-source getters report DEFAULT when the query fails.
			return TIMINGSOURCE.DEFAULT;
		}

		public override TIMINGSOURCE GetOutputCurrentTimingSource(uint outputId)
		{
			TIMINGSOURCE timingSource;
			if(CheckResult(OutputGetCurrentTimingSource(hDevice,outputId,out timingSource)))
			{
				return timingSource;
			}
			return TIMINGSOURCE.DEFAULT;
		}

		public override IMAGESOURCE GetOutputImageSource(uint outputId)
		{
			IMAGESOURCE imageSource;
			if(CheckResult(OutputGetImageSource(hDevice,outputId,out imageSource)))
			{
				return imageSource;
			}
			// A failed read reports IMGSRC_CROPPING.
			return IMAGESOURCE.IMGSRC_CROPPING;
		}

		public override void SetOutputImageSource(uint outputId, IMAGESOURCE source)
		{
			CheckResult(OutputSetImageSource(hDevice,outputId,source));
		}

		public override HDCPSTATUS GetOutputHDCPStatus(uint outputId)
		{
			HDCPSTATUS status;
			if(CheckResult(OutputHDCPStatus(hDevice, outputId, out status)))
			{
				return status;
			}
			// A failed output HDCP query reports HDCPSTATUS_UNKNOWN, and the extended status
			// getter below reports HDCPEXTSTATUS_NONE.
			return HDCPSTATUS.HDCPSTATUS_UNKNOWN;
		}

		public override HDCPEXTSTATUS GetOutputHDCPExtStatus(uint outputId)
		{
			HDCPEXTSTATUS extStatus;
			if(CheckResult(OutputHDCPExtStatus(hDevice, outputId, out extStatus)))
			{
				return extStatus;
			}
			return HDCPEXTSTATUS.HDCPEXTSTATUS_NONE;
		}

		public override bool GetOutputEnable(uint outputId)
		{
			uint outputEnabled;
			// As with HDCP, a failed query gives false, and any nonzero native value counts as
			// enabled.
			return CheckResult(OutputIsEnabled(hDevice, outputId, out outputEnabled)) && Convert.ToBoolean(outputEnabled);
		}

		public override void SetOutputEnable(uint outputId, bool enable)
		{
			// The bool becomes 1u or 0u for the native call.
			CheckResult(OutputEnable(hDevice, outputId, enable ? 1u : 0u));
		}

		public override bool GetOutputAudioEnable(uint outputId)
		{
			uint audioEnabled;
			return CheckResult(OutputIsAudioEnabled(hDevice, outputId, out audioEnabled)) && Convert.ToBoolean(audioEnabled);
		}

		public override void SetOutputAudioEnable(uint outputId, bool enable)
		{
			CheckResult(OutputAudioEnable(hDevice,outputId, enable ? 1u : 0u));
		}

		public override string GetOutputCropping(uint outputId)
		{
			CROPPING cropping = new CROPPING();
			float top, left, right, bottom;
			// The native order is top, left, right, bottom, while CROPPING keeps left and right as
			// X0 and X1 and top and bottom as Y0 and Y1. For example, top 0.1 and left 0.2 become
			// Y0 0.1 and X0 0.2.
			if(CheckResult(OutputGetCropping(hDevice,outputId, out top, out left, out right, out bottom)))
			{
				cropping.X0 = left;
				cropping.Y0 = top;
				cropping.X1 = right;
				cropping.Y1 = bottom;
				return ScriptInterface.Instance.Serializer.Serialize(cropping);
			}
			return "null";
		}

		/// <summary>
		/// The arguments keep the native order of top, left, right, bottom, not the X0/Y0/X1/Y1
		/// order of the JSON that the getter produces.
		/// </summary>
		public override void SetOutputCropping(uint outputId, float top, float left, float right, float bottom)
		{
			CheckResult(OutputSetCropping(hDevice,outputId,top,left,right,bottom));
		}

		public override string GetOutputActivePicture(uint outputId)
		{
			ACTIVEPICTURE activePicture = new ACTIVEPICTURE();
			float top, left, right, bottom;
			uint colour;
			// This uses the same edge mapping as cropping, plus the fill colour, which is passed
			// through as a raw uint.
			if(CheckResult(OutputGetActivePicture(hDevice,outputId, out top, out left, out right, out bottom, out colour)))
			{
				activePicture.X0 = left;
				activePicture.Y0 = top;
				activePicture.X1 = right;
				activePicture.Y1 = bottom;
				activePicture.Colour = colour;
				return ScriptInterface.Instance.Serializer.Serialize(activePicture);
			}
			return "null";
		}

		public override void SetOutputActivePicture(uint outputId, float top, float left, float right, float bottom, uint colour)
		{
			CheckResult(OutputSetActivePicture(hDevice,outputId,top,left,right,bottom,colour));
		}

		public override string GetOutputTransformation(uint outputId)
		{
			TRANSFORMSTRUCT transformStruct = new TRANSFORMSTRUCT();
			// Rotation and Flip are written straight into the struct's fields by the out
			// arguments.
			if(CheckResult(OutputGetTransformation(hDevice,outputId, out transformStruct.Rotation, out transformStruct.Flip)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(transformStruct);
			}
			return "null";
		}

		public override void SetOutputTransformation(uint outputId, ROTATION rotation, FLIP flip)
		{
			CheckResult(OutputSetTransformation(hDevice,outputId,rotation,flip));
		}

		public override void SetOutputGenlockSource(uint outputId, GENLOCKSOURCE source)
		{
			CheckResult(OutputSetGenlockSource(hDevice, outputId, source));
		}

		public override void SetNetworkSettings(string value)
		{
			NETWORK networkSettings = ScriptInterface.Instance.Serializer.Deserialize<NETWORK>(value);
			// Size is set after deserializing, so a Size value in the JSON never reaches the
			// native call.
			networkSettings.Size = (uint)Marshal.SizeOf(networkSettings);

			CheckResult(DeviceSetNetworkSettings(hDevice, ref networkSettings));
		}

		public override string GetNetworkSettings()
		{
			NETWORK networkSettings = new NETWORK();
			// Size is set before the get call, as with the other sized structs and the setter.
			networkSettings.Size = (uint)Marshal.SizeOf(networkSettings);
			if(CheckResult(DeviceGetNetworkSettings(hDevice, ref networkSettings)))
			{
				return ScriptInterface.Instance.Serializer.Serialize(networkSettings);
			}
			return "null";
		}

		public override void EnterBootloader()
		{
			// The bootloader is always requested with the USB method.
			CheckResult(DeviceEnterBootloader(hDevice,BOOTLOADERMETHOD.METHOD_USB));
		}

		public override void SetPassword(string password)
		{
			// A null password is sent as an empty string.
			CheckResult(DeviceSetPassword(hDevice, password == null ? "" : password));
		}

		public override void ResetDeviceSettings(string reset)
		{
			RESET resetOptions = ScriptInterface.Instance.Serializer.Deserialize<RESET>(reset);
			// Only ResetIP and ResetFriendlyName are read from the JSON, and each one is converted
			// with Convert.ToUInt32 for the native call. If a value is a bool, true becomes 1 and
			// false becomes 0.
			CheckResult(DeviceResetSettings(hDevice, Convert.ToUInt32(resetOptions.ResetIP), Convert.ToUInt32(resetOptions.ResetFriendlyName)));
		}

		public override void UpdateFlash()
		{
			CheckResult(DeviceUpdateFlash(hDevice));
		}

		public override void CloseDevice()
		{
			// Because the field is zeroed after DeviceClose, a second close, or a close on an
			// instance built without a handle, makes no native call.
			if (hDevice != IntPtr.Zero)
			{
				DeviceClose(hDevice);
				hDevice = IntPtr.Zero;
			}
		}

		/// <summary>
		/// In this class it serves only as a second target for deserializing in SetOutputTimings,
		/// which reads just SDILevel from the timing JSON.
		/// </summary>
		public struct FX4SDIVDIF
		{
			public uint SDILevel;
		}
	}
}
