/*
 * Each test starts with a known set of attached devices, selected through the environment
 * variables WD_X4, WD_DL8 and WD_FX4: the constructor sets one X4, one DL8 and two FX4s, and
 * Dispose clears them again together with the driver version. Because xUnit creates a new instance
 * for every test, that setup and cleanup wrap each test. Most tests start the main window through
 * Dialogs.RunMainForm and call ScriptInterface.Instance on its UI thread, as the page's script
 * would, then check the values that the device objects give back as JSON, enums or error codes.
 * Values are captured in locals when they are checked after the window has closed.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Xunit;

namespace WallDesigner.Tests
{
    /// <summary>
    /// Configuring the devices, driven through ScriptInterface as the page drives them, against
    /// the SDK stand-ins with the devices each test attaches.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// A single serializer is shared by all tests to parse and build the JSON text that the
        /// device objects take and return.
        /// </summary>
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public DeviceTests()
        {
            // FX4 serials are given as a comma-separated list; the X4 and the DL8 get one serial
            // each.
            Attach("X4-0001", "DL8-0001", "FX4-0001,FX4-0002");
        }

        public void Dispose()
        {
            // Null removes a variable, so the next test's constructor starts again from the same
            // three settings.
            Attach(null, null, null);
            Environment.SetEnvironmentVariable("WD_USB_DRIVER_VERSION", null);
        }

        /// <summary>
        /// Changing these while the main window runs is how a test unplugs or plugs in a device, as
        /// the reattach test does.
        /// </summary>
        static void Attach(string x4, string dl8, string fx4)
        {
            Environment.SetEnvironmentVariable("WD_X4", x4);
            Environment.SetEnvironmentVariable("WD_DL8", dl8);
            Environment.SetEnvironmentVariable("WD_FX4", fx4);
        }

        /// <summary>
        /// Parses GetDeviceList's JSON into one dictionary for each listed device.
        /// </summary>
        static List<Dictionary<string, object>> List(ScriptInterface page)
        {
            return Json.Deserialize<List<Dictionary<string, object>>>(page.GetDeviceList());
        }

        [Fact]
        public void TheListNamesEachAttachedDeviceWithItsType()
        {
            // Captured on the UI thread and compared once the window has closed.
            string list = null;
            Dialogs.RunMainForm(form =>
            {
                // A type the program does not know gives no device and leaves the list working.
                Assert.Null(ScriptInterface.Instance.GetDeviceObject("X9-0001", (DeviceType)3));
                list = ScriptInterface.Instance.GetDeviceList();
            });

            // Devices are listed X4, DL8, then the FX4s in their attached order, with Type 0, 1
            // and 2 for the x4, dl8 and fx4 kinds.
            Assert.Equal("[{\"SerialNumber\":\"X4-0001\",\"Type\":0},{\"SerialNumber\":\"DL8-0001\",\"Type\":1}," +
                "{\"SerialNumber\":\"FX4-0001\",\"Type\":2},{\"SerialNumber\":\"FX4-0002\",\"Type\":2}]", list);
        }

        [Fact]
        public void AnX4KeepsWhatThePageSets()
        {
            Dialogs.RunMainForm(form =>
            {
                BaseDevice x4 = ScriptInterface.Instance.GetDeviceObject("X4-0001", DeviceType.x4);
                x4.SetFriendlyName("Left wall");
                x4.SetInputEqualisation(0, CommonInterface.EQUALISATION.EQUALISATION_LEVEL5);
                x4.SetSmoothness(CommonInterface.SMOOTHNESS.SMOOTHNESS_LEVEL3);
                x4.SetInputDVILinkOverride(0, X4Interface.DVILINKOVERRIDE.FORCEDUALLINK);
                x4.SetOutputImageSource(2, CommonInterface.IMAGESOURCE.IMGSRC_TSTPAT_COLOUR);
                // The device's own preferred timing is the starting point, with only its
                // horizontal width changed from 1920 to 1280 in the JSON text.
                string timing = x4.GetPreferredInputTimings(0).Replace("\"HorAddrTime\":1920", "\"HorAddrTime\":1280");
                x4.SetPreferredInputTimings(0, timing);
                // The same string is used as an output timing and is read back through
                // GetDefaultOutputTimings(1).
                x4.SetOutputTimings(1, timing);

                Assert.Equal("Left wall", x4.GetFriendlyName());
                Assert.Equal(CommonInterface.EQUALISATION.EQUALISATION_LEVEL5, x4.GetInputEqualisation(0));
                Assert.Equal(CommonInterface.SMOOTHNESS.SMOOTHNESS_LEVEL3, x4.GetSmoothness());
                Assert.True(x4.InputDVIIsDualLink(0));
                Assert.Equal(CommonInterface.IMAGESOURCE.IMGSRC_TSTPAT_COLOUR, x4.GetOutputImageSource(2));
                Assert.Equal(timing, x4.GetPreferredInputTimings(0));
                Assert.Equal(timing, x4.GetDefaultOutputTimings(1));
                // This checks the local string, not a value read back: the timing started as
                // 1920x1080 60Hz, and Replace changed only HorAddrTime, so Description still names
                // the old width.
                Assert.Contains("\"Description\":\"1920x1080 60Hz\"", timing);
                Assert.Equal("{\"Size\":8,\"HardwareVersion\":2,\"FPGAVersion\":7,\"FirmwareVersion\":261}", x4.GetSystemInfo());
            });
        }

        [Fact]
        public void AnX4SlicingReadsBackAsCroppingAndTransformation()
        {
            Dialogs.RunMainForm(form =>
            {
                BaseDevice x4 = ScriptInterface.Instance.GetDeviceObject("X4-0001", DeviceType.x4);
                // One entry an output: top, left, right, bottom in 1/65536, then the transform.
                x4.SetOutputSlicing(0, "[{Size:24,top:0,left:32768,right:65536,bottom:16384,transform:0}," +
                    "{Size:24,top:0,left:0,right:0,bottom:0,transform:3},{Size:24,top:0,left:0,right:0,bottom:0,transform:4}," +
                    "{Size:24,top:0,left:0,right:0,bottom:0,transform:5}]");

                // Edges are fractions of 65536: left 32768 gives X0 0.5, top 0 gives Y0 0, right
                // 65536 gives X1 1, and bottom 16384 gives Y1 0.25.
                Assert.Equal("{\"X0\":0.5,\"Y0\":0,\"X1\":1,\"Y1\":0.25}", x4.GetOutputCropping(0));
                // Transform 3 reads back as Rotation 3 with Flip 0, transform 4 as Flip 1 and
                // transform 5 as Flip 2, each with Rotation 0.
                Assert.Equal("{\"Rotation\":3,\"Flip\":0}", x4.GetOutputTransformation(1));
                Assert.Equal("{\"Rotation\":0,\"Flip\":1}", x4.GetOutputTransformation(2));
                Assert.Equal("{\"Rotation\":0,\"Flip\":2}", x4.GetOutputTransformation(3));
            });
        }

        [Fact]
        public void ADL8KeepsWhatThePageSets()
        {
            Dialogs.RunMainForm(form =>
            {
                BaseDevice dl8 = ScriptInterface.Instance.GetDeviceObject("DL8-0001", DeviceType.dl8);
                dl8.SetFriendlyName("Lobby");
                dl8.SetInputEqualisation(0, CommonInterface.EQUALISATION.EQUALISATION_LEVEL2);
                // Here the vertical size is edited instead, from 1080 to 1200, and the V2 getter
                // must return exactly the string that was set.
                string timing = dl8.GetPreferredInputTimings(0).Replace("\"VerAddrTime\":1080", "\"VerAddrTime\":1200");
                dl8.SetPreferredInputTimings(0, timing);

                Assert.Equal("Lobby", dl8.GetFriendlyName());
                Assert.Equal(CommonInterface.EQUALISATION.EQUALISATION_LEVEL2, dl8.GetInputEqualisation(0));
                Assert.Equal(timing, dl8.GetPreferredInputTimingsV2(0));
                Assert.Equal(255u, dl8.GetConnectedOutputs());
                Assert.Equal(1u, dl8.GetConnectedInputs());
                Assert.Equal("{\"Size\":8,\"HardwareVersion\":3,\"FirmwareVersion\":528}", dl8.GetSystemInfo());
            });
        }

        [Fact]
        public void AnFX4KeepsWhatThePageSets()
        {
            Dialogs.RunMainForm(form =>
            {
                // The second FX4 is changed, so that the last assertion can check that the first
                // one was left alone.
                BaseDevice fx4 = ScriptInterface.Instance.GetDeviceObject("FX4-0002", DeviceType.fx4);
                fx4.SetFriendlyName("Control room");
                // The preferred input is set as text and read back as an int; the text "null"
                // reads back as -1.
                fx4.SetPreferredInput("2");
                // Read back, the first argument appears as Y0 and the second as X0, while 0.9 and
                // 0.8 appear as X1 and Y1.
                fx4.SetOutputCropping(1, 0.1f, 0.2f, 0.9f, 0.8f);
                // ROTATION_180 with FLIP_VERT reads back as Rotation 2 with Flip 2.
                fx4.SetOutputTransformation(1, CommonInterface.ROTATION.ROTATION_180, CommonInterface.FLIP.FLIP_VERT);
                fx4.SetOutputEnable(3, false);
                fx4.SetInputHDCPEnable(1, false);
                // The getter returns the same fields with a Size field in front.
                fx4.SetNetworkSettings("{\"DHCP\":false,\"MACAddress\":[2,0,0,0,0,9],\"IPAddress\":\"10.1.2.3\",\"Gateway\":\"10.1.2.1\",\"Subnet\":\"255.255.0.0\"}");
                // The EDID of input 0 arrives as a JSON byte array; byte 100 is changed to 42 and
                // the result is written to input 2, which must then read back the same 256 bytes.
                byte[] edid = Json.Deserialize<byte[]>(fx4.ReadInputEDID(0));
                edid[100] = 42;
                fx4.WriteInputEDID(2, Json.Serialize(edid));

                Assert.Equal("Control room", fx4.GetFriendlyName());
                Assert.Equal(2, fx4.GetPreferredInput());
                Assert.Equal("{\"X0\":0.2,\"Y0\":0.1,\"X1\":0.9,\"Y1\":0.8}", fx4.GetOutputCropping(1));
                Assert.Equal("{\"Rotation\":2,\"Flip\":2}", fx4.GetOutputTransformation(1));
                Assert.False(fx4.GetOutputEnable(3));
                Assert.False(fx4.GetInputHDCPEnable(1));
                Assert.Equal("{\"Size\":59,\"DHCP\":false,\"MACAddress\":[2,0,0,0,0,9],\"IPAddress\":\"10.1.2.3\",\"Gateway\":\"10.1.2.1\",\"Subnet\":\"255.255.0.0\"}", fx4.GetNetworkSettings());
                Assert.Equal(256, edid.Length);
                Assert.Equal(Json.Serialize(edid), fx4.ReadInputEDID(2));
                // The other FX4 keeps its own settings.
                Assert.Equal("FX4", ScriptInterface.Instance.GetDeviceObject("FX4-0001", DeviceType.fx4).GetFriendlyName());
            });
        }

        [Fact]
        public void FX4V2TimingsAreFlattenedAndSDILevel2ChoosesSMPTEModeB()
        {
            Dialogs.RunMainForm(form =>
            {
                BaseDevice fx4 = ScriptInterface.Instance.GetDeviceObject("FX4-0001", DeviceType.fx4);
                // Outputs 0 and 1 get the same SMPTE timing, one with SDILevel 2 and the other
                // with SDILevel 1.
                Dictionary<string, object> timing = Json.Deserialize<Dictionary<string, object>>(fx4.GetDefaultOutputTimings(0));
                timing["Flags"] = (int)CommonInterface.VDIFFLAGS.VDIF_FLAG_SMPTE_TIMING;
                timing["SDILevel"] = 2;
                fx4.SetOutputTimings(0, Json.Serialize(timing));
                timing["SDILevel"] = 1;
                fx4.SetOutputTimings(1, Json.Serialize(timing));

                // Through the V2 getter output 0 keeps SDILevel 2 and also carries HorAddrTime and
                // BitsPerPixel, while output 1's level reads back as 0.
                Dictionary<string, object> b = Json.Deserialize<Dictionary<string, object>>(fx4.GetDefaultOutputTimingsV2(0));
                Assert.Equal(2, b["SDILevel"]);
                Assert.Equal(1920, b["HorAddrTime"]);
                Assert.Equal(8, b["BitsPerPixel"]);
                Assert.Equal(0, Json.Deserialize<Dictionary<string, object>>(fx4.GetDefaultOutputTimingsV2(1))["SDILevel"]);
                // An explicit timing makes the source DEFAULT; setting the text "null" switches it
                // to MONITOR.
                Assert.Equal(CommonInterface.TIMINGSOURCE.DEFAULT, fx4.GetOutputTimingSource(0));

                fx4.SetOutputTimings(0, "null");
                Assert.Equal(CommonInterface.TIMINGSOURCE.MONITOR, fx4.GetOutputTimingSource(0));
                fx4.SetPreferredInput("null");
                Assert.Equal(-1, fx4.GetPreferredInput());
            });
        }

        [Fact]
        public void TheTimingModeFollowsTheFirstFormulaFlag()
        {
            // When several formula flags are set, the order checked here decides: CVT wins over
            // CVT-RB and GTF over SMPTE; HD_MODE with INTERLACED and no formula flag gives CUSTOM.
            Assert.Equal(CommonInterface.TIMINGMODE.CVT_TIMING_MODE, CommonInterface.GetTimingModeFromFlags(
                CommonInterface.VDIFFLAGS.VDIF_FLAG_CVT_TIMING | CommonInterface.VDIFFLAGS.VDIF_FLAG_CVTRB_TIMING));
            Assert.Equal(CommonInterface.TIMINGMODE.GTF_TIMING_MODE, CommonInterface.GetTimingModeFromFlags(
                CommonInterface.VDIFFLAGS.VDIF_FLAG_GTF_TIMING | CommonInterface.VDIFFLAGS.VDIF_FLAG_SMPTE_TIMING));
            Assert.Equal(CommonInterface.TIMINGMODE.CUSTOM_TIMING_MODE, CommonInterface.GetTimingModeFromFlags(
                CommonInterface.VDIFFLAGS.VDIF_FLAG_HD_MODE | CommonInterface.VDIFFLAGS.VDIF_FLAG_INTERLACED));
        }

        [Fact]
        public void ARequestErrorKeepsTheHandleAndALostDeviceIsReattachedToTheSameObject()
        {
            Dialogs.RunMainForm(form =>
            {
                BaseDevice x4 = ScriptInterface.Instance.GetDeviceObject("X4-0001", DeviceType.x4);
                // Output 4 is past the four outputs that slicing sets above, so the call returns
                // the text "null" and an error code while the handle stays valid.
                Assert.Equal("null", x4.GetOutputCropping(4));
                Assert.Equal(CommonInterface.ERROR.ERROR_INVALID_OUTPUT, x4.LastErrorCode);
                Assert.True(x4.IsValid);

                // Dropping the X4 from the variable makes the next call return an empty string
                // with ERROR_INVALID_HANDLE and leaves the object invalid.
                Attach(null, "DL8-0001", "FX4-0001,FX4-0002");
                Assert.Equal("", x4.GetFriendlyName());
                Assert.Equal(CommonInterface.ERROR.ERROR_INVALID_HANDLE, x4.LastErrorCode);
                Assert.False(x4.IsValid);

                // After the X4 is attached again and just over a second has passed, the same
                // object must be valid again, be returned by GetDeviceObject and show the name
                // "X4".
                Attach("X4-0001", "DL8-0001", "FX4-0001,FX4-0002");
                System.Threading.Thread.Sleep(1100);
                Assert.Contains("X4-0001", ScriptInterface.Instance.GetDeviceList());
                Assert.True(x4.IsValid);
                Assert.Same(x4, ScriptInterface.Instance.GetDeviceObject("X4-0001", DeviceType.x4));
                Assert.Equal("X4", x4.GetFriendlyName());
            });
        }

        [Fact]
        public void AnUnknownSerialGetsAPlaceholderThatTheListLeavesOut()
        {
            Dialogs.RunMainForm(form =>
            {
                // An unattached serial still gives an FX4Device object, but one that is not valid.
                BaseDevice placeholder = ScriptInterface.Instance.GetDeviceObject("FX4-9999", DeviceType.fx4);

                Assert.IsType<FX4Device>(placeholder);
                Assert.False(placeholder.IsValid);
                // A second request for the same serial returns the same object even though it asks
                // for a different type.
                Assert.Same(placeholder, ScriptInterface.Instance.GetDeviceObject("FX4-9999", DeviceType.x4));
                Assert.DoesNotContain("FX4-9999", ScriptInterface.Instance.GetDeviceList());
            });
        }

        [Fact]
        public void AnOldUSBDriverLeavesX4AndDL8OffButListsFX4s()
        {
            // Set before the window starts, so the version is in place when the program starts up.
            Environment.SetEnvironmentVariable("WD_USB_DRIVER_VERSION", "3.8");
            bool access = true;
            List<Dictionary<string, object>> list = null;
            Dialogs dialogs = Dialogs.RunMainForm(form =>
            {
                access = ScriptInterface.Instance.HasAccessToHardware();
                list = List(ScriptInterface.Instance);
            });

            // The driver warning is expected in the second message box recorded during the run.
            Assert.Contains("The USB driver library version 30008.0 is too old", dialogs.Messages[1]);
            Assert.False(access);
            // With the old driver only the FX4s are listed, in their attached order.
            Assert.Equal(new[] { "FX4-0001", "FX4-0002" }, list.ConvertAll(d => (string)d["SerialNumber"]));
        }
    }
}
