/*
 * Acts as the object the hosted JavaScript calls into, bridging it to the main window, local
 * settings, files on disk and attached display hardware. The constructor checks the USB library's
 * version and only then loads the X4 and DL8 native libraries, whose handles later gate
 * enumeration and are freed in Dispose. RefreshDeviceList rebuilds the serial-number-keyed device
 * dictionary from the X4, DL8 and FX4 interfaces, reusing existing objects so script keeps getting
 * the same references, and GetDeviceList and GetDeviceObject refresh before reading it. Results
 * for script come back as JSON text from the shared serializer, with the literal "null" meaning a
 * file dialog produced nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using WallDesigner.Properties;
using System.Globalization;

namespace WallDesigner
{
    /// <summary>
    /// COM visibility lets script reach the public members; the FullTrust demand requires every
    /// caller on the stack to hold full trust.
    /// </summary>
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class ScriptInterface : IDisposable
    {
        /// <summary>
        /// Set by the most recent constructor call and never cleared, not even by Dispose; it stays
        /// null until a constructor runs.
        /// </summary>
        private static ScriptInterface instance;
        private MainForm mainWindow;
        /// <summary>
        /// Module handle of the X4 native library; it stays IntPtr.Zero when the library is not
        /// loaded, which skips X4 enumeration and is what HasAccessToHardware and Dispose test.
        /// </summary>
        private IntPtr hX4DLL;
        private IntPtr hDL8DLL;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first refresh is never throttled.
        /// </summary>
        private DateTime lastRefreshTime;
        /// <summary>
        /// Set while an upgrade dialog is open; RefreshDeviceList does nothing while it is true.
        /// </summary>
        private bool flashUpgrading;
        private JavaScriptSerializer serializer = new JavaScriptSerializer();
        /// <summary>
        /// Keyed by serial number, and may also hold handle-less placeholders and devices whose
        /// hardware has gone, so readers must check IsValid.
        /// </summary>
        private Dictionary<string, BaseDevice> devices = new Dictionary<string, BaseDevice>();

        public static ScriptInterface Instance
        {
            get
            {
                return instance;
            }
        }

        public JavaScriptSerializer Serializer
        {
            get
            {
                return serializer;
            }
        }

        public bool FlashUpgrading
        {
            get
            {
                return flashUpgrading;
            }
            set
            {
                flashUpgrading = value;
            }
        }

        /*
         * 
         * 
         *  Public methods
         *
         * 
         * 
         */

        public ScriptInterface(MainForm mainWindow)
        {
            this.mainWindow = mainWindow;
            // Assigned before any DLL work, so Instance is available even when loading fails.
            instance = this;

            // Load device DLLs if not loaded
            bool loaded = false;
            // Any exception from the version query, such as the DLL being absent, leaves loaded
            // false with no message, so neither device library is loaded.
            try
            {
                uint verMaj, verMin;
                int res = USBXpressInterface.SI_GetDLLVersion(out verMaj, out verMin);
                // A nonzero result or a major version below the minimum shows an error with both
                // parts in hex; for example major 0x20001 and minor 0x5 display as "20001.5".
                if ((res == 0) && (verMaj >= 0x00030009))
                {
                    loaded = true;
                }
                else
                {
                    MessageBox.Show(string.Format(Strings.SiliconLabsDllTooOld, verMaj.ToString("X")+"."+verMin.ToString("X")), Strings.WallDesigner,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex) { }

            // Each library loads on its own; a failure of one leaves its handle zero and does not
            // stop the other.
            if (loaded)
            {
                try
                {
                    X4Interface.Load(out hX4DLL);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    DL8Interface.Load(out hDL8DLL);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Runs Dispose only if it was never called explicitly, since Dispose suppresses
        /// finalization.
        /// </summary>
        ~ScriptInterface()
        {
            Dispose();
        }

        /// <summary>
        /// Devices are closed first, while the libraries they were opened through are still loaded;
        /// zeroing each handle stops a second call from freeing a library again.
        /// </summary>
        public void Dispose()
        {
            ClearDeviceList();
            if (hX4DLL != IntPtr.Zero)
            {
                X4Interface.Free(hX4DLL);
                hX4DLL = IntPtr.Zero;
            }
            if (hDL8DLL != IntPtr.Zero)
            {
                DL8Interface.Free(hDL8DLL);
                hDL8DLL = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes every tracked entry, including placeholders and devices kept after removal, then
        /// empties the dictionary.
        /// </summary>
        private void ClearDeviceList()
        {
            foreach (KeyValuePair<string, BaseDevice> kvp in devices)
            {
                kvp.Value.CloseDevice();
            }
            devices.Clear();
        }

        /// <summary>
        /// Builds a new dictionary from the X4, DL8 and FX4 passes in that order, then swaps it in.
        /// A serial already tracked with a valid object reuses it without reopening; an unknown or
        /// invalid one is opened, attaching the new handle to the old object or creating a new one.
        /// If one serial shows up in two families, the later pass's object wins.
        /// </summary>
        public void RefreshDeviceList()
        {
            // Duration takes the absolute value, so a call 0.4 s after the last refresh returns
            // without change, and so does one made after the clock moved back by less than a
            // second.
            TimeSpan diff = DateTime.Now - lastRefreshTime;
            if ((diff.Duration().TotalSeconds < 1) || flashUpgrading)
            {
                // Don't do it more than once a second
                return;
            }

            Dictionary<string, BaseDevice> newDevices = new Dictionary<string, BaseDevice>();

            // Check if the X4 library is loaded
            uint numDevs;
            if (hX4DLL != IntPtr.Zero)
            {
                // Get the list of attached devices
                if (X4Interface.DeviceGetCount(hX4DLL, out numDevs) == 0)
                {
                    for (uint i=0; i<numDevs; i++)
                    {
                        // 512-character buffer that the native call fills with the serial number.
                        StringBuilder sb = new StringBuilder(512);
                        if (X4Interface.DeviceGetSerialNumber(hX4DLL, i, sb) == 0)
                        {
                            BaseDevice device = null;
                            // When the serial is unknown, short-circuiting keeps IsValid from
                            // being read on null; when it is known but invalid, device keeps the
                            // old object so its handle can be replaced.
                            if (!devices.TryGetValue(sb.ToString(), out device) || !device.IsValid)
                            {
                                // New device
                                IntPtr hDev = IntPtr.Zero;
                                // On failure an unknown serial gets no entry, while a known
                                // invalid object is still carried over below without a new handle.
                                if (X4Interface.DeviceOpen(hX4DLL, i, out hDev) != 0 || hDev == IntPtr.Zero)
                                {
                                    MessageBox.Show(string.Format(Strings.UnableToOpenDeviceLegacy, Strings.X4, sb.ToString()), Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    if (device == null)
                                    {
                                        device = new X4Device(hDev);
                                    }
                                    else
                                    {
                                        device.SetDeviceHandle(hDev);
                                    }
                                }
                            }
                            // Null only when an unknown serial failed to open.
                            if (device != null)
                            {
                                newDevices[sb.ToString()] = device;
                            }
                        }
                    }
                }
            }
            // Same pattern as the X4 pass, against the DL8 library handle.
            if (hDL8DLL != IntPtr.Zero)
            {
                // Get the list of attached devices
                if (DL8Interface.DeviceGetCount(hDL8DLL, out numDevs) == 0)
                {
                    for (uint i = 0; i < numDevs; i++)
                    {
                        StringBuilder sb = new StringBuilder(512);
                        if (DL8Interface.DeviceGetSerialNumber(hDL8DLL, i, sb) == 0)
                        {
                            BaseDevice device = null;
                            if (!devices.TryGetValue(sb.ToString(), out device) || !device.IsValid)
                            {
                                // New device
                                IntPtr hDev = IntPtr.Zero;
                                if (DL8Interface.DeviceOpen(hDL8DLL, i, out hDev) != 0 || hDev == IntPtr.Zero)
                                {
                                    MessageBox.Show(string.Format(Strings.UnableToOpenDeviceLegacy, Strings.DL8, sb.ToString()), Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    if (device == null)
                                    {
                                        device = new DL8Device(hDev);
                                    }
                                    else
                                    {
                                        device.SetDeviceHandle(hDev);
                                    }
                                }
                            }
                            if (device != null)
                            {
                                newDevices[sb.ToString()] = device;
                            }
                        }
                    }
                }
            }

            // Get the Active FX list of attached devices
            if (FX4Interface.DeviceGetCount(out numDevs) == 0)
            {
                // The FX4 pass needs no loaded handle, so it runs even when the version check
                // failed.
                for (uint i = 0; i < numDevs; i++)
                {
                    StringBuilder sb = new StringBuilder(512);
                    // Unlike the X4 and DL8 calls, this one is also given the buffer capacity.
                    if (FX4Interface.DeviceGetSerialNumber(i, sb, (uint)sb.Capacity) == 0)
                    {
                        BaseDevice device = null;
                        if (!devices.TryGetValue(sb.ToString(), out device) || !device.IsValid)
                        {
                            // New device
                            IntPtr hDev = IntPtr.Zero;
                            if (FX4Interface.DeviceOpen(i, out hDev) != 0 || hDev == IntPtr.Zero)
                            {
                                // Uses the non-legacy message, unlike the X4 and DL8 passes.
                                MessageBox.Show(string.Format(Strings.UnableToOpenDevice, Strings.FX4, sb.ToString()), Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                if (device == null)
                                {
                                    device = new FX4Device(hDev);
                                }
                                else
                                {
                                    device.SetDeviceHandle(hDev);
                                }
                            }
                        }
                        if (device != null)
                        {
                            newDevices[sb.ToString()] = device;
                        }
                    }
                }
            }

            // Close any removed devices
            foreach (KeyValuePair<string, BaseDevice> kvp in devices)
            {
                // If the current device is not in the new list, assign it just
                // to make sure it gets closed properly
                if (!newDevices.ContainsKey(kvp.Key))
                {
                    // Vanished devices, placeholders included, are closed but kept under their
                    // serial, so script asking again gets the same object and a reconnection
                    // reuses it through SetDeviceHandle.
                    kvp.Value.CloseDevice();
                    newDevices[kvp.Key] = kvp.Value;
                }
            }
            // Each pass looks up the old dictionary, so the swap must come after all three.
            devices = newDevices;

            // Updated only by a completed refresh; throttled or upgrade-blocked calls leave it
            // unchanged.
            lastRefreshTime = DateTime.Now;
        }

        /*
         * 
         * 
         *  Called from Javascript
         *
         * 
         * 
         */

        public bool IsWinAppHost()
        {
            return true;
        }
        
        public bool HasAccessToHardware()
        {
            // FX4 devices are not counted; true when either native library is loaded.
            return hX4DLL != IntPtr.Zero || hDL8DLL != IntPtr.Zero;
        }

        /// <summary>
        /// Returns the file's text only when the normalised path stays under the root directory,
        /// otherwise null; for example "..\x.txt" resolves above the root and yields null. A rooted
        /// filename replaces the root in Path.Combine, so it passes only if it already lies under
        /// the root, and any path or read error also gives null.
        /// </summary>
        public string ReadFile(string filename)
        {
            string fullPath = Path.Combine(mainWindow.RootDirectory, filename);
            try
            {
                fullPath = Path.GetFullPath(fullPath);
                if (!IsUnderDirectory(mainWindow.RootDirectory, fullPath))
                {
                    return null;
                }
                return File.ReadAllText(fullPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Compares case-insensitively against the root plus a trailing separator, so under root
        /// C:\App\Data the path C:\App\Data\x matches, while C:\App\Data2\x and the root itself do
        /// not. An empty base means the current directory.
        /// </summary>
        private static bool IsUnderDirectory(string baseDir, string fullPath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Serialized for GetDeviceList as objects with SerialNumber and Type fields.
        /// </summary>
        private struct DeviceInfo
        {
            public string SerialNumber;
            public DeviceType Type;

            public DeviceInfo(string serialNumber, DeviceType type)
            {
                this.SerialNumber = serialNumber;
                this.Type = type;
            }
        }

        /// <summary>
        /// Lists only entries whose IsValid holds, hiding placeholders and disconnected devices
        /// that the dictionary keeps.
        /// </summary>
        public string GetDeviceList()
        {
            RefreshDeviceList();

            List<DeviceInfo> deviceList = new List<DeviceInfo>();
            foreach (KeyValuePair<string, BaseDevice> kvp in devices)
            {
                if (kvp.Value.IsValid)
                {
                    deviceList.Add(new DeviceInfo(kvp.Key, kvp.Value.Type));
                }
            }

            return serializer.Serialize(deviceList);
        }

        /// <summary>
        /// Returns whatever object is tracked for the serial, whatever its type or validity; the
        /// requested type matters only when the serial is unknown.
        /// </summary>
        public BaseDevice GetDeviceObject(string serialNumber, DeviceType type)
        {
            RefreshDeviceList();

            BaseDevice dev = null;

            // A placeholder has handle 0. If hardware with that serial appears later,
            // RefreshDeviceList reuses the placeholder and attaches a handle when it reports not
            // valid. Any type other than the three below yields null, which is not kept.
            if (!devices.TryGetValue(serialNumber, out dev))
            {
                // Try a device type just to get a list of commands / responses
                // when an invalid serial number is specified
                switch (type)
                {
                    case DeviceType.x4: dev = new X4Device(IntPtr.Zero); break;
                    case DeviceType.dl8: dev = new DL8Device(IntPtr.Zero); break;
                    case DeviceType.fx4: dev = new FX4Device(IntPtr.Zero); break;
                }

                // Make sure we return the same object next time (whether
                // valid or not)
                if (dev != null)
                {
                    devices[serialNumber] = dev;
                }
            }

            return dev;
        }

        public void SetLocalSetting(string key, string value)
        {
            // Overwrites any existing value for the key.
            Settings.Default.LocalStorage[key] = value;
        }

        public string GetLocalSetting(string key)
        {
            String s = null;
            // Leaves s null when the key is absent, so script gets null.
            Settings.Default.LocalStorage.TryGetValue(key, out s);
            return s;
        }

        public bool PrintPreview()
        {
            return mainWindow.PrintPreview();
        }

        /// <summary>
        /// Unknown button or icon names fall back to OK and no icon; any dialog result other than
        /// OK, Cancel, Yes or No is reported as "Failed".
        /// </summary>
        public string ShowMessageBox(string text, string buttonsStr, string iconStr)
        {
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            switch (buttonsStr)
            {
                case "OK": buttons = MessageBoxButtons.OK; break;
                case "OKCancel": buttons = MessageBoxButtons.OKCancel; break;
                case "YesNo": buttons = MessageBoxButtons.YesNo; break;
                case "YesNoCancel": buttons = MessageBoxButtons.YesNoCancel; break;
            }
            MessageBoxIcon icon = MessageBoxIcon.None;
            switch (iconStr)
            {
                case "Information": icon = MessageBoxIcon.Information; break;
                case "Question": icon = MessageBoxIcon.Question; break;
                case "Exclamation": icon = MessageBoxIcon.Exclamation; break;
                case "Error": icon = MessageBoxIcon.Error; break;
            }
            DialogResult res = MessageBox.Show(text, Strings.WallDesigner, buttons, icon);
            switch (res)
            {
                case DialogResult.OK: return "OK";
                case DialogResult.Cancel: return "Cancel";
                case DialogResult.Yes: return "Yes";
                case DialogResult.No: return "No";
            }
            return "Failed";
        }

        public void OnJavaScriptInitialised(string version)
        {
            mainWindow.OnJavaScriptInitialised(version);
        }

        public void SetLayoutFileNameInTitle(string name)
        {
            mainWindow.SetLayoutFileNameInTitle(name);
        }

        /// <summary>
        /// Returns "null" when the main window reports no file, else JSON with Name and Contents;
        /// if serializing fails, for example over the serializer's maximum length, it retries with
        /// empty contents so the name still reaches script.
        /// </summary>
        public string LoadLayoutFile()
        {
            string res = "null";
            string contents;
            string name;
            if (mainWindow.LoadLayoutFile(out name, out contents))
            {
                try
                {
                    res = serializer.Serialize(new FileContainer(name, contents));
                }
                catch
                {
                    res = serializer.Serialize(new FileContainer(name, ""));
                }
            }
            return res;
        }

        struct FileContainer
        {
            public string Name;
            public string Contents;

            public FileContainer(string name, string contents)
            {
                this.Name = name; 
                this.Contents = contents;
            }
        }

        public string SaveLayoutFile(string filename, string layout)
        {
            return mainWindow.SaveLayoutFile(filename, layout);
        }

        /// <summary>
        /// Serialized by ReadBinaryFile with Contents as a JSON array of byte values.
        /// </summary>
        public struct BinFileContainer
        {
            public string Name;
            public byte[] Contents;

            public BinFileContainer(string name, byte[] contents)
            {
                this.Name = name;
                this.Contents = contents;
            }

        }

        public string ReadBinaryFile()
        {
            string res = "null";
            string name;
            byte[] contents;
            if (mainWindow.ReadBinaryFile(out name, out contents))
            {
                try
                {
                    res = serializer.Serialize(new BinFileContainer(name, contents));
                }
                catch
                {
                    // The fallback uses the text container with empty contents, keeping the same
                    // Name and Contents keys.
                    res = serializer.Serialize(new FileContainer(name, ""));
                }
            }
            return res;
        }

        /// <summary>
        /// Expects contents as a JSON array of byte values, e.g. "[72,105]"; malformed JSON makes
        /// the deserializer throw before the main window is called.
        /// </summary>
        public string WriteBinaryFile(string filename, string contents)
        {
            return mainWindow.WriteBinaryFile(filename, serializer.Deserialize<byte[]>(contents));
        }

        /// <summary>
        /// Collects full file paths, top level only, from the application's Media folder, a Media
        /// folder under the documents folder named by Strings.WallDesigner, My Videos and the
        /// public Videos folder, in that order. A missing or unreadable folder is skipped silently,
        /// and duplicates are kept.
        /// </summary>
        public string GetMediaList()
        {
            List<string> mediaList = new List<string>();
            try
            {
                string path = Path.Combine(mainWindow.RootDirectory, "Media");
                mediaList.AddRange(Directory.GetFiles(path));
            }
            catch (Exception ex)
            {
            }
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Strings.WallDesigner + "\\Media");
                mediaList.AddRange(Directory.GetFiles(path));
            }
            catch (Exception ex)
            {
            }
            try
            {
                mediaList.AddRange(Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)));
            }
            catch (Exception ex)
            {
            }
            try
            {
                mediaList.AddRange(Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos)));
            }
            catch (Exception ex)
            {
            }
            return serializer.Serialize(mediaList);
        }

        /// <summary>
        /// Same approach as GetMediaList, over the two Backgrounds folders.
        /// </summary>
        public string GetBackgroundImages()
        {
            List<string> bkgList = new List<string>();
            try
            {
                string path = Path.Combine(mainWindow.RootDirectory, "Backgrounds");
                bkgList.AddRange(Directory.GetFiles(path));
            }
            catch (Exception ex)
            {
            }
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Strings.WallDesigner + "\\Backgrounds");
                bkgList.AddRange(Directory.GetFiles(path));
            }
            catch (Exception ex)
            {
            }
            return serializer.Serialize(bkgList);
        }

        /// <summary>
        /// Millimetres is 0 and inches 1.
        /// </summary>
        public enum UNITS { UNITS_MILLIMETRES = 0, UNITS_INCHES };

        public UNITS GetMeasurementUnits()
        {
            if (RegionInfo.CurrentRegion.IsMetric) return UNITS.UNITS_MILLIMETRES;
            else return UNITS.UNITS_INCHES;
        }

        public string GetLanguage()
        {
            // The current UI culture name, e.g. "en-GB"; the invariant culture gives an empty
            // string.
            return System.Globalization.CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// FX4 gets its own form with the device object, address and password; every other type
        /// uses UpgradeFlashForm, which takes neither. GetDeviceObject runs before the flag is set,
        /// so it still refreshes the list.
        /// </summary>
        public bool UpgradeDevice(string serialNumber, string ipAddress, DeviceType deviceType, UpgradeType upgradeType, string password)
        {
            Form form;
            if (deviceType == DeviceType.fx4)
            {
                form = new FX4UpgradeFlashForm(serialNumber, ipAddress, GetDeviceObject(serialNumber, deviceType), upgradeType, password);
            }
            else
            {
                form = new UpgradeFlashForm(serialNumber, deviceType, upgradeType);
            }
            using (form)
            {
                // The flag blocks device refreshes for as long as the modal dialog is open; any
                // result other than Cancel counts as success.
                this.flashUpgrading = true;
                DialogResult res = form.ShowDialog(mainWindow);
                this.flashUpgrading = false;
                return res != DialogResult.Cancel;
            }
        }

        public string SaveStatusFile(string filename, string status)
        {
            return mainWindow.SaveStatusFile(filename, status);
        }

        public string LoadStatusFile()
        {
            string res = "null";
            string contents;
            string name;
            if (mainWindow.LoadStatusFile(out name, out contents))
            {
                try
                {
                    res = serializer.Serialize(new FileContainer(name, contents));
                }
                catch
                {
                    res = serializer.Serialize(new FileContainer(name, ""));
                }
            }
            return res;
        }
    }
}
