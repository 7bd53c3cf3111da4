/*
 * Flashes a firmware or flash image into an FX4 from a small modal dialog. The constructor fills
 * in the texts and picks the transfer method: USB DFU when no IP address is given, the network
 * method otherwise; SetUpgradeMethod can replace that choice. Start disables both buttons and runs
 * Upgrade on a background thread. Upgrade optionally restarts the device into its bootloader,
 * opens an FX4DFU context, selects the device by serial number, then writes, verifies and jumps,
 * closing the context at the end. Status, progress and the result reach the controls only through
 * Invoke or BeginInvoke, because the worker thread and the DLL's callback thread may not touch
 * them directly.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace WallDesigner
{
    /// <summary>
    /// Upgrades an FX4 through FX4DFU.dll, over USB DFU or over the network. The work runs on its
    /// own thread; the dialog closes with OK on success and with Cancel on any failure.
    /// </summary>
    public partial class FX4UpgradeFlashForm : Form
    {
        /// <summary>
        /// How long Start waits for the device to appear in its bootloader.
        /// </summary>
        const int BootloaderWaitMilliseconds = 30000;

        /// <summary>
        /// Set by the constructor and read later on the upgrade thread.
        /// </summary>
        string serialNumber;
        string ipAddress;
        BaseDevice device;
        UpgradeType upgradeType;
        string password;
        /// <summary>
        /// Decides whether Upgrade adds the device by IP address first, and which kind of device
        /// SelectDevice counts and selects.
        /// </summary>
        FX4DFUInterface.FX4DFU_Method method;
        /// <summary>
        /// Kept in a field so the GC cannot collect it while FX4DFU.dll still calls it.
        /// </summary>
        FX4DFUInterface.CallbackDelegate progressCallback;

        public FX4UpgradeFlashForm(string serialNumber, string ipAddress, BaseDevice device, UpgradeType upgradeType, string password)
        {
            InitializeComponent();
            this.serialNumber = serialNumber;
            this.ipAddress = ipAddress;
            this.device = device;
            this.upgradeType = upgradeType;
            this.password = password;
            // An IP address means the device is upgraded over the network.
            method = string.IsNullOrEmpty(ipAddress) ? FX4DFUInterface.FX4DFU_Method.FX4DFU_METHOD_USB_DFU : FX4DFUInterface.FX4DFU_Method.FX4DFU_METHOD_UDP_BFTP;
            // The same upgradeType also picks the image file in Upgrade.
            if (upgradeType == UpgradeType.Flash)
            {
                this.Text = Strings.UpgradeFlash;
            }
            else
            {
                this.Text = Strings.UpgradeFirmware;
            }
            upgradeLabel.Text = Strings.UpgradeLabel;
            startButton.Text = Strings.Start;
            cancelButton.Text = Strings.Cancel;
            // The delegate is created once here, so the instance registered with the DLL is the
            // one this field keeps alive.
            progressCallback = OnProgress;
        }

        /// <summary>
        /// Upgrade reads method on the worker thread, so a call made after Start may come too late
        /// for the steps already taken.
        /// </summary>
        public void SetUpgradeMethod(FX4DFUInterface.FX4DFU_Method method)
        {
            this.method = method;
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // With both buttons off and no control box, the dialog can end only through Finish,
            // which sets DialogResult; nothing here turns the buttons back on.
            startButton.Enabled = false;
            cancelButton.Enabled = false;

            Thread upgradeThread = new Thread(Upgrade);
            // A background thread does not keep the process alive if the application exits while a
            // transfer is still running.
            upgradeThread.IsBackground = true;
            upgradeThread.Start();
        }

        private void Upgrade()
        {
            // The image path is relative to the program's folder: Flash picks the .flash file, any
            // other type the .fware file.
            string flashFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, upgradeType == UpgradeType.Flash ? "Flash\\dgc175.flash" : "Flash\\dgc175.fware");
            // Starting at zero lets the finally block tell whether Init set a handle that must be
            // closed.
            IntPtr ctx = IntPtr.Zero;
            try
            {
                // With no device object, or one that is not valid, no restart is sent and
                // SelectDevice has to find the device already in its bootloader.
                if (device != null && device.IsValid)
                {
                    ShowStatus(Strings.RestartingDevice);
                    device.SetPassword(password);
                    device.EnterBootloader();
                }

                // Each Check turns a non-zero return into an exception that names the step, so the
                // first failing step skips all later ones and lands in the catch.
                Check(FX4DFUInterface.FX4DFU_Init(out ctx, 0), "FX4DFU_Init");
                Check(FX4DFUInterface.FX4DFU_RegisterProgressCallback(ctx, progressCallback, IntPtr.Zero), "FX4DFU_RegisterProgressCallback");
                // Over the network the device is registered by IP address and serial number before
                // it can be counted; USB DFU devices are found by enumeration alone.
                if (method == FX4DFUInterface.FX4DFU_Method.FX4DFU_METHOD_UDP_BFTP)
                {
                    Check(FX4DFUInterface.FX4DFU_AddDevice(ctx, ipAddress, serialNumber), "FX4DFU_AddDevice");
                }
                // The bool is mapped to a code so that a timeout reports as "FX4DFU_SelectDevice
                // (1)".
                Check(SelectDevice(ctx) ? 0 : 1, "FX4DFU_SelectDevice");

                ShowStatus(Strings.WritingToDevice);
                Check(FX4DFUInterface.FX4DFU_WriteFile(ctx, flashFile), "FX4DFU_WriteFile");

                ShowStatus(Strings.VerifyingData);
                Check(FX4DFUInterface.FX4DFU_VerifyFile(ctx, flashFile), "FX4DFU_VerifyFile");

                // Jump is reached only after the write and the verify have both returned zero.
                Check(FX4DFUInterface.FX4DFU_Jump(ctx, 0), "FX4DFU_Jump");

                Finish(Strings.UpgradeSuccessful, MessageBoxIcon.Information, DialogResult.OK);
            }
            catch (Exception ex)
            {
                // Any exception reaches this point, both a failed Check and one thrown by the
                // device calls, and its message is shown after the failure text.
                Finish(Strings.FailedToUpgrade + ": " + ex.Message, MessageBoxIcon.Error, DialogResult.Cancel);
            }
            finally
            {
                // Runs after Finish returns, which is after the user has dismissed the message
                // box, on both success and failure.
                if (ctx != IntPtr.Zero)
                {
                    FX4DFUInterface.FX4DFU_Close(ctx);
                }
            }
        }

        /// <summary>
        /// Selects the device whose serial number matches, waiting for it to appear in the
        /// bootloader.
        /// </summary>
        private bool SelectDevice(IntPtr ctx)
        {
            // The builder's capacity is passed as the buffer length, so GetSerialNumber is limited
            // to 64 characters.
            StringBuilder found = new StringBuilder(64);
            // The loop runs at least once and polls every 500 ms until 30 seconds have passed,
            // which gives about 60 scans.
            DateTime giveUp = DateTime.Now.AddMilliseconds(BootloaderWaitMilliseconds);
            do
            {
                uint count;
                // A failed count is not fatal; the loop waits and scans again.
                if (FX4DFUInterface.FX4DFU_DeviceCount(ctx, method, out count) == 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // The && order matters: the serial number read belongs to the device just
                        // selected, and returning at once leaves that device selected for the
                        // write.
                        if (FX4DFUInterface.FX4DFU_SelectDevice(ctx, method, i) == 0 &&
                            FX4DFUInterface.FX4DFU_GetSerialNumber(ctx, found, (uint)found.Capacity) == 0 &&
                            found.ToString() == serialNumber)
                        {
                            return true;
                        }
                    }
                }
                Thread.Sleep(500);
            } while (DateTime.Now < giveUp);
            return false;
        }

        /// <summary>
        /// Zero is the only result taken as success.
        /// </summary>
        private static void Check(int result, string step)
        {
            if (result != 0)
            {
                throw new Exception(step + " (" + result + ")");
            }
        }

        /// <summary>
        /// Called by the DLL while it works. BeginInvoke queues the update without blocking the
        /// DLL, and the value is clamped because setting a ProgressBar Value above its Maximum (100
        /// here) throws; a report of 130 shows as 100.
        /// </summary>
        private void OnProgress(IntPtr arg, UInt32 percent)
        {
            BeginInvoke(new Action(() => progressBar.Value = (int)Math.Min(percent, 100u)));
        }

        /// <summary>
        /// Invoke blocks until the label has changed, so each status appears before the step it
        /// names starts.
        /// </summary>
        private void ShowStatus(string text)
        {
            Invoke(new Action(() => upgradeLabel.Text = text));
        }

        /// <summary>
        /// Invoke keeps the worker waiting until the box is dismissed and DialogResult is set,
        /// which closes the modal dialog.
        /// </summary>
        private void Finish(string text, MessageBoxIcon icon, DialogResult result)
        {
            Invoke(new Action(() =>
            {
                upgradeLabel.Text = text;
                MessageBox.Show(this, text, Strings.WallDesigner, MessageBoxButtons.OK, icon);
                DialogResult = result;
            }));
        }
    }
}
