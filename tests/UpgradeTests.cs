/*
 * Drives device upgrades from inside the running main form, with serial numbers for each device
 * kind held in WD_ environment variables that each test sets before the form starts and Dispose
 * clears. Upgrades go through ScriptInterface.UpgradeDevice, and the onForm callback presses Start
 * on the upgrade dialog. Results are judged by UpgradeDevice's return value, the dialog messages
 * after index 0, whether the device answers again, or the flash tool's exit code read from the
 * dialog. Tests that remove a file from the Flash folder put it back in a finally block so later
 * tests still find it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WallDesigner.Tests
{
    /// <summary>
    /// Upgrades through ScriptInterface.UpgradeDevice and MainForm's bootloader scan, with
    /// the upgrade library's and flash tools' stand-ins and the placeholder files in Flash/.
    /// </summary>
    public class UpgradeTests : IDisposable
    {
        static readonly string FlashFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Flash");

        public UpgradeTests()
        {
            // xUnit builds a new instance for each test, so these defaults are set again before
            // every test; a test that needs another serial overwrites one afterwards.
            Environment.SetEnvironmentVariable("WD_X4", "X4-0001");
            Environment.SetEnvironmentVariable("WD_DL8", "DL8-0001");
            Environment.SetEnvironmentVariable("WD_FX4", "FX4-0001");
        }

        public void Dispose()
        {
            // Setting a variable to null removes it; WD_FX4_BOOTLOADER is included although only
            // two tests set it.
            foreach (string name in new[] { "WD_X4", "WD_DL8", "WD_FX4", "WD_FX4_BOOTLOADER" })
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        /// <summary>
        /// Returns true only when UpgradeDevice succeeds and the device then reports a non-empty
        /// friendly name, because the second result is combined with &amp;=.
        /// </summary>
        static Dialogs Upgrade(string serial, string ip, DeviceType type, UpgradeType upgradeType, out bool result)
        {
            bool upgraded = false;
            Dialogs dialogs = Dialogs.RunMainForm(form =>
            {
                upgraded = ScriptInterface.Instance.UpgradeDevice(serial, ip, type, upgradeType, "secret");
                // After an upgrade the device answers again, back from its bootloader.
                upgraded &= Dialogs.WaitFor(() => ScriptInterface.Instance.GetDeviceObject(serial, type).GetFriendlyName() != "");
            }, onForm: form => Dialogs.Press(form, "Start"));
            // A lambda cannot assign an out parameter, so the result goes through a local first.
            result = upgraded;
            return dialogs;
        }

        [Theory]
        [InlineData(null, UpgradeType.Firmware)]
        [InlineData(null, UpgradeType.Flash)]
        [InlineData("127.0.0.1", UpgradeType.Firmware)]
        public void AnFX4IsUpgradedOverUSBOrTheNetwork(string ip, UpgradeType upgradeType)
        {
            bool upgraded;
            Dialogs dialogs = Upgrade("FX4-0001", ip, DeviceType.fx4, upgradeType, out upgraded);

            Assert.True(upgraded);
            Assert.Equal("The upgrade was successful.", dialogs.Messages[1]);
        }

        [Fact]
        public void AnFX4UpgradeFailsWithoutItsFile()
        {
            // The device is left waiting in its bootloader: one of its own, attached for this test.
            Environment.SetEnvironmentVariable("WD_FX4", "FX4-0009");
            // Moving the firmware file away makes the write fail; the finally block restores it
            // even when an assertion throws.
            string file = Path.Combine(FlashFolder, "dgc175.fware");
            File.Move(file, file + ".away");
            try
            {
                bool upgraded;
                Dialogs dialogs = Upgrade("FX4-0009", null, DeviceType.fx4, UpgradeType.Firmware, out upgraded);

                Assert.False(upgraded);
                Assert.Equal("Failed to upgrade the device: FX4DFU_WriteFile (-1)", dialogs.Messages[1]);
            }
            finally
            {
                File.Move(file + ".away", file);
            }
        }

        [Fact]
        public void AnFX4WaitingInItsBootloaderIsOfferedTheUpgradeAndReturns()
        {
            // Set before the form starts so its scan finds a device in its bootloader.
            Environment.SetEnvironmentVariable("WD_FX4_BOOTLOADER", "FX4-0003");
            bool back = false;
            // "Yes" accepts the bootloader question, so Messages[1] is that question and
            // Messages[2] the upgrade result; back records whether the serial reappears in the
            // device list.
            Dialogs dialogs = Dialogs.RunMainForm(
                form => back = Dialogs.WaitFor(() => ScriptInterface.Instance.GetDeviceList().Contains("FX4-0003")),
                text => text.Contains("bootloader") ? "Yes" : "OK",
                form => Dialogs.Press(form, "Start"));

            Assert.Equal("The device with serial number FX4-0003 is waiting in its bootloader. Do you want to upgrade its firmware now?", dialogs.Messages[1]);
            Assert.Equal("The upgrade was successful.", dialogs.Messages[2]);
            Assert.True(back);
        }

        [Fact]
        public void ADeclinedBootloaderDeviceIsNotOfferedAgain()
        {
            Environment.SetEnvironmentVariable("WD_FX4_BOOTLOADER", "FX4-0004");
            Dialogs dialogs = Dialogs.RunMainForm(form =>
            {
                // Waits out the first scan and its declined question before sending the device
                // change.
                Dialogs.WaitFor(() => false, 2);
                // A USB change makes the program scan again.
                Message change = Message.Create(form.Handle, 0x0219, IntPtr.Zero, IntPtr.Zero);
                // WndProc is protected, so it is found with NonPublic | Instance and invoked with
                // 0x0219, the Windows WM_DEVICECHANGE message, to start a second scan.
                typeof(MainForm).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { change });
                Dialogs.WaitFor(() => false, 2);
            }, text => text.Contains("bootloader") ? "No" : "OK");

            // A second bootloader question after the rescan would make this three.
            Assert.Equal(2, dialogs.Messages.Count);
            Assert.Contains("FX4-0004 is waiting in its bootloader", dialogs.Messages[1]);
        }

        static int FlashTool(string serial, DeviceType type, UpgradeType upgradeType, out bool upgraded)
        {
            // Stays -1 when the onForm callback never reads the process, so the test's check for 0
            // then fails.
            int exitCode = -1;
            bool result = false;
            Dialogs.RunMainForm(
                form => result = ScriptInterface.Instance.UpgradeDevice(serial, null, type, upgradeType, null),
                onForm: form =>
                {
                    Dialogs.Press(form, "Start");
                    // Read before the dialog closes, which releases the tool's process.
                    System.Diagnostics.Process tool = (System.Diagnostics.Process)typeof(UpgradeFlashForm)
                        .GetField("flashProcess", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
                    // ExitCode can only be read after the process has exited, hence the wait
                    // first.
                    tool.WaitForExit();
                    exitCode = tool.ExitCode;
                });
            upgraded = result;
            return exitCode;
        }

        [Theory]
        [InlineData("X4-0001", DeviceType.x4, UpgradeType.Flash)]
        [InlineData("X4-0001", DeviceType.x4, UpgradeType.Firmware)]
        [InlineData("DL8-0001", DeviceType.dl8, UpgradeType.Firmware)]
        public void AnX4OrDL8IsUpgradedByTheFlashTool(string serial, DeviceType type, UpgradeType upgradeType)
        {
            bool upgraded;
            // The tool exits with 0 once it found the flash file and the attached device.
            Assert.Equal(0, FlashTool(serial, type, upgradeType, out upgraded));
            Assert.True(upgraded);
        }

        [Fact]
        public void AnX4UpgradeFailsWithoutTheFlashTool()
        {
            // The flash tool is moved away so UpgradeDevice cannot start it; the finally block
            // restores it.
            string tool = Path.Combine(Environment.CurrentDirectory, "Flash\\Flash147.exe");
            File.Move(tool, tool + ".away");
            try
            {
                // Starts as true so the assertion only passes when UpgradeDevice actually returns
                // false.
                bool upgraded = true;
                Dialogs dialogs = Dialogs.RunMainForm(
                    form => upgraded = ScriptInterface.Instance.UpgradeDevice("X4-0001", null, DeviceType.x4, UpgradeType.Flash, null),
                    onForm: form => Dialogs.Press(form, "Start"));

                Assert.False(upgraded);
                // Only the prefix is checked, since the rest of the message carries the error that
                // was caught.
                Assert.StartsWith("Failed to upgrade the device: ", dialogs.Messages[1]);
            }
            finally
            {
                File.Move(tool + ".away", tool);
            }
        }
    }
}
