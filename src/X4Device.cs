/*
 * Wraps one opened X4 device handle behind the BaseDevice contract and turns each native
 * X4Interface call into a value a script can use. Getters call the native function and pass its
 * error code to CheckResult. When that reports success, they return the enum directly or serialize
 * a struct to JSON through ScriptInterface.Instance.Serializer. On failure they fall back to a
 * fixed enum value, an empty string or the literal text "null". Setters go the other way,
 * deserializing JSON into native structs before the call. Every native call uses the handle given
 * to the constructor until CloseDevice clears it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace WallDesigner
{
    /// <summary>
    /// 
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisibleAttribute(true)]
    public class X4Device : BaseDevice 
    {
        #region Constructor

        /// <summary>
        /// The handle is of the kind X4Interface.DeviceOpen returns. The default, IntPtr.Zero, is a
        /// value CloseDevice treats as already closed.
        /// </summary>
        public X4Device(IntPtr hDevice = default(IntPtr))
        {
            this.hDevice = hDevice;
        }

        #endregion

        #region Properties

        public override DeviceType Type { get { return DeviceType.x4; } }

        #endregion

        #region Device

        public override string GetFriendlyName()
        {
            // The native call writes the name into this caller-owned buffer of 512 characters.
            // Whether it succeeds decides between returning that text and returning an empty
            // string.
            StringBuilder name = new StringBuilder(512);

            if (CheckResult(X4Interface.DeviceGetFriendlyName(hDevice, name)))
                return name.ToString();

            return string.Empty;
        }

        public override void SetFriendlyName(string value)
        {
            CheckResult(X4Interface.DeviceSetFriendlyName(hDevice, value));
        }

        public override string GetSystemInfo()
        {
            CommonInterface.SYSTEMINFO systemInfo = new CommonInterface.SYSTEMINFO();
            // The Size field is stamped with Marshal.SizeOf of the struct before the native
            // function fills the out parameter.
            systemInfo.Size = (uint)Marshal.SizeOf(systemInfo);

            // On failure the result is the four-character text "null", not a null reference, so
            // the script side receives a JSON null.
            if (CheckResult(X4Interface.DeviceGetSystemInfo(hDevice, out systemInfo)))
                return ScriptInterface.Instance.Serializer.Serialize(systemInfo);
            else
                return "null";
        }

        public override string GetSystemHealth()
        {
            X4Interface.SYSTEMHEALTH systemHealth = new X4Interface.SYSTEMHEALTH();
            // For SYSTEMHEALTH, packed at 1, Marshal.SizeOf gives 4 + 6 × 2 = 16 bytes.
            systemHealth.Size = (uint)Marshal.SizeOf(systemHealth);

            if (CheckResult(X4Interface.DeviceGetSystemHealth(hDevice, out systemHealth)))
                return ScriptInterface.Instance.Serializer.Serialize(systemHealth);
            else
                return "null";
        }

        #endregion

        #region Input

        public override string GetPreferredInputTimings(uint inputId /* unused */)
        {
            CommonInterface.VDIF vdif;
            CommonInterface.TIMINGMODE timingMode;

            // Only the VDIF is serialized; the timing mode the native call also returns is
            // dropped. inputId is not forwarded because the native input calls take only the
            // device handle.
            if (CheckResult(X4Interface.InputGetPreferredTimings(hDevice, out vdif, out timingMode)))
            {
                return ScriptInterface.Instance.Serializer.Serialize(vdif);
            }
            else
                return "null";
        }
        /// <summary>
        /// The V2 variant returns exactly what GetPreferredInputTimings returns; the other V2
        /// methods below delegate to their plain methods in the same way.
        /// </summary>
        public override string GetPreferredInputTimingsV2(uint inputId /* unused */) {
            return GetPreferredInputTimings(inputId);
        }
        public override void SetPreferredInputTimings(uint inputId /* unused */, string value)
        {
            // The JSON is turned back into a VDIF, and its timing mode is derived from the VDIF's
            // own Flags, so callers never supply a mode separately. The VDIF then goes to the
            // native call by ref.
            CommonInterface.VDIF vdif = ScriptInterface.Instance.Serializer.Deserialize<CommonInterface.VDIF>(value);
            CommonInterface.TIMINGMODE timingMode = CommonInterface.GetTimingModeFromFlags(vdif.Flags);

            CheckResult(X4Interface.InputSetPreferredTimings(hDevice, ref vdif, timingMode));
        }

        public override string GetCurrentInputTimings(uint inputId /* unused */)
        {
            CommonInterface.VDIF vdif;
            CommonInterface.TIMINGMODE timingMode;

            if (CheckResult(X4Interface.InputGetCurrentTimings(hDevice, out vdif, out timingMode)))
            {
                return ScriptInterface.Instance.Serializer.Serialize(vdif);
            }
            else
                return "null";
        }

        public override string GetCurrentInputTimingsV2(uint inputId /* unused */) {
            return GetCurrentInputTimings(inputId);
        }

        public override CommonInterface.EQUALISATION GetInputEqualisation(uint inputId /* unused */)
        {
            CommonInterface.EQUALISATION value;

            // A failed read returns EQUALISATION_LEVEL0, which callers cannot tell apart from a
            // device really at that level.
            if (CheckResult(X4Interface.InputGetEqualisation(hDevice, out value)))
                return value;

            return CommonInterface.EQUALISATION.EQUALISATION_LEVEL0;
        }

        public override void SetInputEqualisation(uint inputId /* unused*/, CommonInterface.EQUALISATION value)
        {
            CheckResult(X4Interface.InputSetEqualisation(hDevice, value));
        }

        public override X4Interface.DVILINKOVERRIDE GetInputDVILinkOverride(uint inputId /* unused */)
        {
            X4Interface.DVILINKOVERRIDE linkoverride;
            int dualLink;

            // This reads the dual-link status call and keeps only its second output, the override.
            // DEFAULTLINK is returned when the call fails.
            if (CheckResult(X4Interface.InputGetDualLinkStatus(hDevice, out dualLink, out linkoverride)))
                return linkoverride;

            return X4Interface.DVILINKOVERRIDE.DEFAULTLINK;
        }

        public override bool InputDVIIsDualLink(uint inputId /* unused */)
        {
            X4Interface.DVILINKOVERRIDE linkoverride;
            int dualLink;

            // True only when the status call succeeds and dualLink is non-zero. The && skips
            // Convert.ToBoolean when CheckResult reports failure.
            return CheckResult(X4Interface.InputGetDualLinkStatus(hDevice, out dualLink, out linkoverride)) && Convert.ToBoolean(dualLink);
        }

        /// <summary>
        /// Sets if the DVI link should be forced or made automatic
        /// </summary>
        /// <param name="value">Link override</param>
        public override void SetInputDVILinkOverride(uint inputId /* unused */, X4Interface.DVILINKOVERRIDE value)
        {
            // The override is written with InputSetDVILinkState, the setter paired with the status
            // call read above.
            CheckResult(X4Interface.InputSetDVILinkState(hDevice, value));
        }

        #endregion

        #region Device Generic

        public override CommonInterface.SMOOTHNESS GetSmoothness()
        {
            CommonInterface.SMOOTHNESS smoothness;

            // On failure SMOOTHNESS_LEVEL0 is returned, the same value a device reporting that
            // level would give.
            if (CheckResult(X4Interface.DeviceGetSmoothness(hDevice, out smoothness)))
                return smoothness;

            return CommonInterface.SMOOTHNESS.SMOOTHNESS_LEVEL0;
        }
        public override void SetSmoothness(CommonInterface.SMOOTHNESS value)
        {
            CheckResult(X4Interface.DeviceSetSmoothness(hDevice, value));
        }

        public override CommonInterface.MONITORSTATE GetNoSignalBehaviour()
        {
            CommonInterface.MONITORSTATE state;

            // A failed read reports X4MonitorOn.
            if (CheckResult(X4Interface.OutputGetNoSignalBehaviour(hDevice, out state)))
                return state;

            return CommonInterface.MONITORSTATE.X4MonitorOn; 
        }

        public override void SetNoSignalBehaviour(CommonInterface.MONITORSTATE value)
        {
            CheckResult(X4Interface.OutputSetNoSignalBehaviour(hDevice, value));
        }

        public override X4Interface.GENLOCK GetGenlockStatus()
        {
            X4Interface.GENLOCK status;

            // GENLOCK_UNKNOWN is the failure value for both this read and GetGenlockSource.
            if (CheckResult(X4Interface.DeviceGetGenlockStatus(hDevice, out status)))
                return status;

            return X4Interface.GENLOCK.GENLOCK_UNKNOWN;
        }

        public override X4Interface.GENLOCK GetGenlockSource()
        {
            X4Interface.GENLOCK status;

            if (CheckResult(X4Interface.DeviceGetGenlockSource(hDevice, out status)))
                return status;

            return X4Interface.GENLOCK.GENLOCK_UNKNOWN;
        }

        #endregion

        #region Output

        public override string GetCurrentOutputTimings(uint outputId)
        {
            CommonInterface.VDIF vdif;
            CommonInterface.TIMINGMODE timingMode;

            // Unlike the input methods, the output reads pass outputId through to the native call.
            // The timing mode is again dropped.
            if (CheckResult(X4Interface.OutputGetCurrentTimings(hDevice, outputId, out vdif, out timingMode)))
            {
                return ScriptInterface.Instance.Serializer.Serialize(vdif);
            }
            else
                return "null";
        }

        public override string GetCurrentOutputTimingsV2(uint outputId) {
            return GetCurrentOutputTimings(outputId);
        }
        public override string GetPreferredOutputTimings(uint outputId)
        {
            CommonInterface.VDIF vdif;
            CommonInterface.TIMINGMODE timingMode;

            if (CheckResult(X4Interface.OutputGetPreferredTimings(hDevice, outputId, out vdif, out timingMode)))
            {
                return ScriptInterface.Instance.Serializer.Serialize(vdif);
            }
            else
                return "null";
        }
        public override string GetPreferredOutputTimingsV2(uint outputId) {
            return GetPreferredOutputTimings(outputId);
        }

        public override string GetDefaultOutputTimings(uint outputId)
        {
            CommonInterface.VDIF vdif;
            CommonInterface.TIMINGMODE timingMode;

            if (CheckResult(X4Interface.OutputGetDefaultTimings(hDevice, outputId, out vdif, out timingMode)))
            {
                return ScriptInterface.Instance.Serializer.Serialize(vdif);
            }
            else
                return "null";
        }
        public override string GetDefaultOutputTimingsV2(uint outputId) {
            return GetDefaultOutputTimings(outputId);
        }

        public override void SetOutputTimings(uint outputId, string jsonTimings)
        {
            // The exact text "null", which the timing getters return on failure, switches the
            // output to take its timings from the monitor (TIMINGSOURCE.MONITOR). Any other text
            // must deserialize to a VDIF.
            if (jsonTimings != "null")
            {
                CommonInterface.VDIF vdif = ScriptInterface.Instance.Serializer.Deserialize<CommonInterface.VDIF>(jsonTimings);
                CommonInterface.TIMINGMODE timingMode = CommonInterface.GetTimingModeFromFlags(vdif.Flags);

                // The timings are stored as the output's defaults first, and then DEFAULT is
                // selected as its source, with the output's own number as the reference output.
                // The second call runs even if CheckResult reports the first one as failed.
                CheckResult(X4Interface.OutputSetDefaultTimings(hDevice, outputId, ref vdif, timingMode));
                CheckResult(X4Interface.OutputSetTimingSource(hDevice, outputId, CommonInterface.TIMINGSOURCE.DEFAULT, outputId));
            }
            else
            {
                CheckResult(X4Interface.OutputSetTimingSource(hDevice, outputId, CommonInterface.TIMINGSOURCE.MONITOR, outputId));
            }
        }

        /// <summary>
        /// Gets the Image Source (Cropping and Scaling) of the target output
        /// </summary>
        /// <returns></returns>
        public override CommonInterface.IMAGESOURCE GetOutputImageSource(uint outputId)
        {
            CommonInterface.IMAGESOURCE src;
            // IMGSRC_CROPPING is the fallback when the read fails.
            if (CheckResult(X4Interface.OutputGetImageSource(hDevice, outputId, out src)))
                return src;

            return CommonInterface.IMAGESOURCE.IMGSRC_CROPPING;
        }

        public override void SetOutputImageSource(uint outputId, CommonInterface.IMAGESOURCE source)
        {
            CheckResult(X4Interface.OutputSetImageSource(hDevice, outputId, source));
        }

        public override void SetOutputSlicing(uint inputId /* unused */, string jsonSlicing)
        {
            // The JSON array is deserialized and passed whole. The native call receives a pointer
            // to its first element with no count, and inputId plays no part.
            CommonInterface.OUTPUT[] slicing = ScriptInterface.Instance.Serializer.Deserialize<CommonInterface.OUTPUT[]>(jsonSlicing);
            CheckResult(X4Interface.OutputSetSlicing(hDevice, slicing));
        }

        public override string GetOutputTransformation(uint outputId)
        {
            CommonInterface.TRANSFORM transform;

            if (CheckResult(X4Interface.OutputGetTransformation(hDevice, outputId, out transform)))
            {
                CommonInterface.TRANSFORMSTRUCT transformStruct;
                
                // Both parts start at NONE because the native TRANSFORM holds a single value: this
                // chain sets either a rotation or a flip, never both. For example, ROTATION_180
                // gives Rotation ROTATION_180 and Flip FLIP_NONE, while any TRANSFORM value not
                // listed leaves both at NONE.
                transformStruct.Rotation = CommonInterface.ROTATION.ROTATION_NONE;
                transformStruct.Flip     = CommonInterface.FLIP.FLIP_NONE;

                if (transform == CommonInterface.TRANSFORM.ROTATION_90)
                    transformStruct.Rotation = CommonInterface.ROTATION.ROTATION_90;
                else if (transform == CommonInterface.TRANSFORM.ROTATION_180)
                    transformStruct.Rotation = CommonInterface.ROTATION.ROTATION_180;
                else if (transform == CommonInterface.TRANSFORM.ROTATION_270)
                    transformStruct.Rotation = CommonInterface.ROTATION.ROTATION_270;
                else if (transform == CommonInterface.TRANSFORM.FLIP_HORZ)
                    transformStruct.Flip = CommonInterface.FLIP.FLIP_HORZ;
                else if (transform == CommonInterface.TRANSFORM.FLIP_VERT)
                    transformStruct.Flip = CommonInterface.FLIP.FLIP_VERT;

                return ScriptInterface.Instance.Serializer.Serialize(transformStruct);
            }

            return "null";
        }

        public override string GetOutputCropping(uint outputId)
        {
            CommonInterface.CROPPING cropping = new CommonInterface.CROPPING();
            uint top, left, right, bottom;

            // The native call returns the edges in the order top, left, right, bottom, which
            // differs from the X0, Y0, X1, Y1 order of CROPPING.
            if (CheckResult(X4Interface.OutputGetCropping(hDevice, outputId, out top, out left, out right, out bottom)))
            {
                // Each edge is a fixed-point value with 16 fractional bits, turned into a float by
                // dividing by 65536. For example, right = 49152 gives X1 = 0.75, and left = 0
                // gives X0 = 0.
                cropping.X0 = Convert.ToSingle(left) / 65536.0f;
                cropping.Y0 = Convert.ToSingle(top) / 65536.0f;
                cropping.X1 = Convert.ToSingle(right) / 65536.0f;
                cropping.Y1 = Convert.ToSingle(bottom) / 65536.0f;

                return ScriptInterface.Instance.Serializer.Serialize(cropping);
            }

            return "null";
        }

        #endregion

        #region Specific Methods

        /// <summary>
        /// Attempts to store the device's settings in flash memory so they're remembered after a power cycle
        /// </summary>
        public override void UpdateFlash()
        {
            // Whether the flash write worked is only known through CheckResult, because the method
            // returns nothing.
            CheckResult(X4Interface.DeviceUpdateFlash(hDevice));
        }

        #endregion

        #region Methods

        public override void CloseDevice()
        {
            // Checking for zero and clearing the handle after DeviceClose makes a second call do
            // nothing. The result of DeviceClose is not checked.
            if (hDevice != IntPtr.Zero)
            {
                X4Interface.DeviceClose(hDevice);
                hDevice = IntPtr.Zero;
            }
        }

        #endregion
    }
}
