/*
 * Shows a modal dialog that runs an external flashing program for a device and closes itself when
 * that program exits. The start button disables both buttons and launches the tool with the serial
 * number and a firmware file picked by device and upgrade type. The Exited event is marshalled to
 * the UI thread, where setting DialogResult to OK ends ShowDialog; a failed launch shows the error
 * and ends it with Cancel. While the tool runs, reactivating this form brings the tool's windows
 * to the front.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace WallDesigner
{
    public partial class UpgradeFlashForm : Form
    {
        /// <summary>
        /// Null until a launch succeeds; the designer's Dispose disposes it.
        /// </summary>
        Process flashProcess;
        string serialNumber;
        DeviceType deviceType;
        UpgradeType upgradeType;

        public UpgradeFlashForm(string serialNumber, DeviceType deviceType, UpgradeType upgradeType)
        {
            InitializeComponent();
            this.serialNumber = serialNumber;
            this.deviceType = deviceType;
            this.upgradeType = upgradeType;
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
        }

        private void LaunchUpgradeTool()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();

            // Any type other than X4 uses the 156 tool and its single file, whatever the upgrade
            // type.
            string flashFile;
            if (deviceType == DeviceType.x4)
            {
                startInfo.FileName = "Flash\\Flash147.exe";
                if (upgradeType == UpgradeType.Flash)
                {
                    flashFile = "Flash\\dgc147.flash";
                }
                else
                {
                    flashFile = "Flash\\dgc147.fware";
                }
            }
            else
            {
                startInfo.FileName = "Flash\\Flash156.exe";
                flashFile = "Flash\\dgc156.usbfw";
            }
            // Quotes are removed from the serial so it cannot end the quoted argument early, and
            // null becomes empty; serial AB"12 gives serialnumber="AB12".
            startInfo.Arguments = string.Format("autostart serialnumber=\"{0}\" flashfile=\"{1}\"", (serialNumber ?? "").Replace("\"", ""), flashFile);
            startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            startInfo.UseShellExecute = false;

            Process process = new Process();
            // Exited fires only with this set, and the handler is attached before Start so a quick
            // exit is not missed.
            process.EnableRaisingEvents = true;
            process.Exited += flashProcess_Exited;
            process.StartInfo = startInfo;
            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.FailedToUpgrade+": "+ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                process.Dispose();
                // Setting DialogResult closes the modal form, so the caller sees Cancel.
                DialogResult = DialogResult.Cancel;
                return;
            }

            // Stored only after a successful start, so OnActivated ignores a failed launch.
            flashProcess = process;
        }

        /// <summary>
        /// Exited is raised off the UI thread, so Invoke moves the close onto it.
        /// </summary>
        private void flashProcess_Exited(object sender, EventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                OnFlashExited();
            }));
        }

        [DllImport("USER32.DLL")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string strClassName, string strWindowName);

        [DllImport("USER32.DLL")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out Int32 ProcessId);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Walks every top-level window and raises each one owned by the tool's process; the loop
        /// ends when FindWindowEx returns zero after the last window.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // We do this as the flash programs "stay on top" causing focus issues
            if ((flashProcess != null) && (!flashProcess.HasExited))
            {
                IntPtr found = IntPtr.Zero;
                do
                {
                    int procId = 0;
                    found = FindWindowEx(IntPtr.Zero, found, null, null);
                    GetWindowThreadProcessId(found, out procId);
                    if (procId == flashProcess.Id)
                    {
                        SetForegroundWindow(found);
                    }
                } while (found != IntPtr.Zero);
            }
        }

        private void OnFlashExited()
        {
            DialogResult = DialogResult.OK;
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled, so the dialog can only end by the tool exiting or a
            // failed launch.
            startButton.Enabled = false;
            cancelButton.Enabled = false;

            LaunchUpgradeTool();
        }
    }
}
