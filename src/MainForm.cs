/*
 * Hosts an HTML user interface from the HTML folder beside the executable inside a WebBrowser
 * control, and acts as that page's native side. A ScriptInterface built with a reference to this
 * form is exposed as ObjectForScripting, and the form calls page functions such as
 * nativeLoadLayout and nativeOnDeviceAdded through InvokeScript. Devices are found two ways: UPnP
 * callbacks report matching network units by IP address, and a background thread asks a DFU
 * library for USB units in bootloader, woken by WM_DEVICECHANGE through an AutoResetEvent. A
 * layout requested before the page reports itself ready is held and loaded from
 * OnJavaScriptInitialised. Folders, window state and the last announced update version persist in
 * application settings.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using UPNPLib;
using Microsoft.Win32;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using mshtml;
using System.Collections.Generic;
using System.Text;

namespace WallDesigner
{
	/// <summary>
	/// Implementing IUPnPDeviceFinderCallback lets the UPnP finder deliver DeviceAdded,
	/// DeviceRemoved and SearchComplete to this form.
	/// </summary>
	public class MainForm : Form, IUPnPDeviceFinderCallback
	{
		/// <summary>
		/// Used both as the page to load and as the only folder whose .html files
		/// webBrowser_Navigating lets the browser open.
		/// </summary>
		private readonly string rootDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HTML");

		/// <summary>
		/// Holds a path asked for before script is ready; OnJavaScriptInitialised loads it once and
		/// clears it.
		/// </summary>
		private string autoLoadLayoutFile;
		/// <summary>
		/// Set from script; the update check falls back to it when no later version has been saved.
		/// </summary>
		private string wallDesignerVersion;
		private bool javaScriptInitialised = false;
		private ScriptInterface scriptInterface;

		private UPnPDeviceFinder uPnPFinder;
		private int uPnPFindHandle = 0;
		/// <summary>
		/// Maps UPnP unique device name to IP host, because DeviceRemoved receives only the name
		/// but the page knows devices by IP.
		/// </summary>
		private Dictionary<string, string> uPnPDevices = new Dictionary<string, string>();
		/// <summary>
		/// Created unsignalled; each Set releases one pass of the bootloader scan loop, then it
		/// resets itself.
		/// </summary>
		private AutoResetEvent checkBootloaderEvent = new AutoResetEvent(false);
		/// <summary>
		/// Serials whose upgrade prompt was declined; kept in memory only, so the prompt returns on
		/// the next launch.
		/// </summary>
		private HashSet<string> blacklistedSerialNumbers = new HashSet<string>();

		/// <summary>
		/// Read by the bootloader loop after each wake-up; OnClosed sets it before signalling so
		/// the loop exits.
		/// </summary>
		private bool shutdownThread = false;

		private IContainer components = null;
		private WebBrowser webBrowser;

		public MainForm(string[] args)
		{
			InitializeComponent();

			Text = Strings.WallDesigner;

			// Script cannot be ready during construction, so an existing file is only stored in
			// autoLoadLayoutFile here; a missing one shows an error.
			if (args.Length >= 1)
			{
				LoadLayoutFile(args[0]);
			}

			try
			{
				// On ArgumentException the icon set by InitializeComponent stays.
				Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
			}
			catch (ArgumentException) { }

			try
			{
				// If the UPnP COM object cannot be created the field stays null and OnLoad and
				// OnClosed skip discovery.
				uPnPFinder = new UPnPDeviceFinder();
			}
			catch (Exception) { }
		}

		public string RootDirectory
		{
			get { return rootDirectory; }
		}

		public string LayoutDirectory
		{
			get
			{
				// Falls back in order: saved folder if it exists, then
				// Documents\<WallDesigner>\Layouts, then Documents itself.
				string layoutDir = Properties.Settings.Default.LayoutDirectory;

				if (layoutDir == "" || !Directory.Exists(layoutDir))
				{
					string personalDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

					layoutDir = Path.Combine(personalDir, Strings.WallDesigner + @"\Layouts");

					if (!Directory.Exists(layoutDir))
					{
						layoutDir = personalDir;
					}
				}

				return layoutDir;
			}

			// Only changes the in-memory setting; it reaches disk through Settings.Save in
			// OnClosed.
			set { Properties.Settings.Default.LayoutDirectory = value; }
		}

		public string StatusDirectory
		{
			get
			{
				string statusDir = Properties.Settings.Default.StatusDirectory;

				// Same fallback as LayoutDirectory but without the Layouts subfolder.
				if (statusDir == "" || !Directory.Exists(statusDir))
				{
					string personalDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

					statusDir = Path.Combine(personalDir, Strings.WallDesigner);

					if (!Directory.Exists(statusDir))
					{
						statusDir = personalDir;
					}
				}

				return statusDir;
			}

			set { Properties.Settings.Default.StatusDirectory = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Properties.Settings.Default.Maximised)
			{
				WindowState = FormWindowState.Maximized;
			}

			// Only warns; the application keeps running with the older engine.
			if (webBrowser.Version.Major < 10)
			{
				MessageBox.Show(string.Format(Strings.InternetExplorerVersionTooLow, webBrowser.Version), Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Guarantees a non-null dictionary before the ScriptInterface is constructed.
			if (Properties.Settings.Default.LocalStorage == null)
			{
				Properties.Settings.Default.LocalStorage = new SerializableStringDictionary();
			}

			// Assigned before Navigate so the object is in place when the page starts running
			// script.
			scriptInterface = new ScriptInterface(this);
			webBrowser.ObjectForScripting = scriptInterface;

			webBrowser.ScriptErrorsSuppressed = true;
			webBrowser.Navigate(Path.Combine(rootDirectory, "index.html"));

			// Start UPNP discovery
			if (uPnPFinder != null)
			{
				// A zero handle means the search could not be created, so it is neither started
				// nor later cancelled.
				uPnPFindHandle = uPnPFinder.CreateAsyncFind(@"upnp:rootdevice", 0, this);
				if (uPnPFindHandle != 0)
				{
					uPnPFinder.StartAsyncFind(uPnPFindHandle);
				}
			}

			// A foreground thread, so the process stays alive until OnClosed wakes it with
			// shutdownThread set.
			Thread checkBootloaderThread = new Thread(CheckForDevicesInBootloader);
			checkBootloaderThread.Start();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			object result = null;
			try
			{
				// Only an explicit boolean false from the page cancels closing; a missing
				// function, exception or other value lets the window close.
				result = webBrowser.Document.InvokeScript("canWinAppQuit");
			}
			catch (Exception) { }

			if (result is bool && (bool)result == false)
			{
				e.Cancel = true;
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			if (uPnPFinder != null && uPnPFindHandle != 0)
			{
				uPnPFinder.CancelAsyncFind(uPnPFindHandle);
				uPnPFindHandle = 0;
			}

			// Detached before disposal so the page can no longer reach a disposed object.
			webBrowser.ObjectForScripting = null;
			scriptInterface.Dispose();

			Properties.Settings.Default.Maximised = (WindowState == FormWindowState.Maximized);
			Properties.Settings.Default.Save();

			// The flag must be set before the event, otherwise the woken loop would scan and wait
			// again instead of closing the DFU context.
			shutdownThread = true;
			checkBootloaderEvent.Set();
		}

		public bool PrintPreview()
		{
			// Runs the browser's own print preview command on preview.html through the underlying
			// ActiveX control; the method always reports true.
			SHDocVw.WebBrowser axWebBrowser = (webBrowser.ActiveXInstance as SHDocVw.WebBrowser);
			object arg1 = Path.Combine(rootDirectory, "preview.html");
			object arg2 = null;
			axWebBrowser.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINTPREVIEW, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref arg1, ref arg2);

			return true;
		}

		private void ReadLayoutContents(Stream stream, out string contents)
		{
			// Protect against overly large files being read into memory.
			if (stream.Length > 1048576)
			{
				contents = String.Empty;
				stream.Close();
				return;
			}

			StreamReader sr = new StreamReader(stream);

			// Disposing the reader also closes the stream passed in.
			using (sr)
			{
				contents = sr.ReadToEnd();
			}
		}

		public void OnJavaScriptInitialised(string version)
		{
			javaScriptInitialised = true;
			wallDesignerVersion = version;
			// javaScriptInitialised is already true, so this call takes the script branch instead
			// of deferring again.
			if (autoLoadLayoutFile != null)
			{
				LoadLayoutFile(autoLoadLayoutFile);
				autoLoadLayoutFile = null;
			}

			if (wallDesignerVersion != "OEM_" + "WALLDESIGNER_VER" + "_TAG")
			{
				// Start the update check asynchronously so as not to delay launch.
				CheckForUpdates();
			}
		}

		/// <summary>
		/// Returns true with the short file name and text, or false with both nulls on cancel or a
		/// read error; a successful open remembers the folder.
		/// </summary>
		public bool LoadLayoutFile(out string name, out string contents)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = Strings.WallDesignerLayout + " (*.wdl)|*.wdl|" + Strings.AllFiles + " (*.*)|*.*";
			openFileDialog.FilterIndex = 0;
			openFileDialog.RestoreDirectory = true;
			openFileDialog.InitialDirectory = LayoutDirectory;

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					name = openFileDialog.SafeFileName;
					ReadLayoutContents(openFileDialog.OpenFile(), out contents);

					LayoutDirectory = Path.GetDirectoryName(openFileDialog.FileName);

					return true;
				}
				catch (Exception ex)
				{
					MessageBox.Show(Strings.FailedToOpenLayout + ": " + ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			name = null;
			contents = null;
			return false;
		}

		/// <summary>
		/// Returns the saved short file name, or null on cancel or failure; WriteLine adds a
		/// trailing newline to the layout text.
		/// </summary>
		public string SaveLayoutFile(string filename, string layout)
		{
			string name = null;

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = Strings.WallDesignerLayout + " (*.wdl)|*.wdl|" + Strings.AllFiles + " (*.*)|*.*";
			saveFileDialog.FilterIndex = 0;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.FileName = filename;
			saveFileDialog.InitialDirectory = LayoutDirectory;

			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					StreamWriter sw = new StreamWriter(saveFileDialog.OpenFile());
					using (sw)
					{
						sw.WriteLine(layout);
					}

					// Take the short filename.
					name = Path.GetFileName(saveFileDialog.FileName);

					LayoutDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(Strings.FailedToSaveLayout + ": " + ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			return name;
		}

		/// <summary>
		/// Unlike the layout methods, name receives the full path, the dialog always starts in
		/// Documents, no folder is remembered and no size limit applies.
		/// </summary>
		public bool ReadBinaryFile(out string name, out byte[] contents)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = @"(*.bin)|*.bin|" + Strings.AllFiles + " (*.*)|*.*";
			openFileDialog.FilterIndex = 0;
			openFileDialog.RestoreDirectory = true;
			openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					name = openFileDialog.FileName;
					contents = File.ReadAllBytes(name);
					return true;
				}
				catch (Exception ex)
				{
					MessageBox.Show(Strings.FailedToOpenFile + ": " + ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			name = null;
			contents = null;
			return false;
		}

		/// <summary>
		/// Returns the short file name written, or null on cancel or error.
		/// </summary>
		public string WriteBinaryFile(string filename, byte[] contents)
		{
			string name = null;

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = @"(*.bin)|*.bin|" + Strings.AllFiles + " (*.*)|*.*";
			saveFileDialog.FilterIndex = 0;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.FileName = filename;
			saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					File.WriteAllBytes(saveFileDialog.FileName, contents);

					// Take the short filename.
					name = Path.GetFileName(saveFileDialog.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(Strings.FailedToOpenFile + ": " + ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			return name;
		}

		/// <summary>
		/// Does two jobs: re-raises Delete, Ctrl and Alt keys as an onkeydown event on the page
		/// body, then maps edit shortcuts to browser commands, e.g. Shift+Delete to cut and
		/// Ctrl+Insert to copy.
		/// </summary>
		private void webBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			string command = null;
			if (e.KeyCode == Keys.Delete || e.Control || e.Alt)
			{
				// Fire a JavaScript version of the same event.
				IHTMLDocument4 doc = (IHTMLDocument4)webBrowser.Document.DomDocument;
				// Type.Missing asks for a fresh event object with no template.
				object s = Type.Missing;
				IHTMLEventObj eventObj = doc.CreateEventObject(ref s);
				eventObj.keyCode = (int)e.KeyCode;
				((IHTMLEventObj2)eventObj).altKey = e.Alt;
				((IHTMLEventObj2)eventObj).ctrlKey = e.Control;
				((IHTMLEventObj2)eventObj).shiftKey = e.Shift;

				if (webBrowser.Document.Body != null)	// Not necessarily loaded yet?
				{
					IHTMLElement3 body = (IHTMLElement3)webBrowser.Document.Body.DomElement;
					s = eventObj;
					body.FireEvent("onkeydown", ref s);
				}
			}

			// C#'s WebBrowser control swallows editing-related WinForm shortcut keys so we must handle them here instead.
			// Whether or not the user was trying to use edit-box functionality is harder to detect, it may be better
			// to suppress this behaviour unless a HTML edit control is in use... but such functionality isn't exposed
			// by the Internet Explorer COM interface.

			if (!e.Control && !e.Alt && !e.Shift && e.KeyCode == Keys.Delete)
			{
				command = "delete";
			}
			else if (e.Control && !e.Alt && !e.Shift)
			{
				switch (e.KeyCode)
				{
					case Keys.A: command = "selectAll"; break;
					case Keys.X: command = "cut"; break;
					case Keys.C: command = "copy"; break;
					case Keys.V: command = "paste"; break;
					case Keys.Insert: command = "copy"; break;
				}
			}
			else if (e.Shift && !e.Control && !e.Alt)
			{
				switch (e.KeyCode)
				{
					case Keys.Insert: command = "paste"; break;
					case Keys.Delete: command = "cut"; break;
				}
			}

			if (command != null)
			{
				try
				{
					// Command failures, such as nothing to paste, are ignored.
					webBrowser.Document.ExecCommand(command, false, null);
				}
				catch (Exception) { }
			}

			// F4 and Alt is the default close shortcut when having an active tool window.
			if (e.Alt && !e.Control && !e.Shift)
			{
				// Close still passes through OnClosing, so the page can veto it.
				if (e.KeyCode == Keys.F4)
				{
					Close();
				}
			}
		}

		/// <summary>
		/// Records the folder even while deferring; once script is ready it reads at most 1 MiB and
		/// hands file name and text to nativeLoadLayout.
		/// </summary>
		private void LoadLayoutFile(string filepath)
		{
			if (File.Exists(filepath))
			{
				LayoutDirectory = Path.GetDirectoryName(filepath);

				if (javaScriptInitialised)
				{
					string filename = Path.GetFileName(filepath);
					string contents = String.Empty;

					try
					{
						FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);

						ReadLayoutContents(fs, out contents);
					}
					catch (Exception ex)
					{
						MessageBox.Show(Strings.FailedToOpenLayout + ": " + ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					// Stays empty after a read error, an oversized file or an empty file, so none
					// of these reach the page.
					if (contents != String.Empty)
					{
						try
						{
							webBrowser.Document.InvokeScript("nativeLoadLayout", new object[] { filename, contents });
						}
						catch (Exception) { }
					}
				}
				else
				{
					autoLoadLayoutFile = filepath;
				}
			}
			else
			{
				MessageBox.Show(Strings.LayoutFileNotFound + ": " + filepath, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void CheckForUpdates()
		{
			// The update URL is provided in the resource file.
			string url = Strings.UpdateUrl;
			
			// We'll skip the check if the unique URL is missing.
			if (!string.IsNullOrEmpty(url))
			{
				using (WebClient client = new WebClient())
				{
					client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);
					client.DownloadStringAsync(new Uri(url));
				}
			}
		}

		/// <summary>
		/// Expects a JSON object of string pairs; e.g. no saved version, running 2.1.0, server
		/// 2.2.0 gives one prompt and stores 2.2.0, so the same reply later prompts nothing.
		/// </summary>
		private void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				string result = e.Result;
				if (result != String.Empty)
				{
					Dictionary<string, string> resultParameters = null;

					try
					{
						// Malformed replies leave resultParameters null and the check ends
						// silently.
						resultParameters = scriptInterface.Serializer.Deserialize<Dictionary<string, string>>(result);
					}
					catch (Exception) { }

					string version;
					if (resultParameters != null && resultParameters.TryGetValue("version", out version))
					{
						string latestKnownVersionText = Properties.Settings.Default.LatestKnownVersion;

						Version latestKnownVersion;
						if (!String.IsNullOrWhiteSpace(latestKnownVersionText))
						{
							latestKnownVersion = new Version(latestKnownVersionText);
						}
						else
						{
							latestKnownVersion = new Version(wallDesignerVersion);
						}

						Version newVersion = new Version(version);
						if (newVersion > latestKnownVersion)
						{
							// Whatever the answer, the new version is recorded below, so declining
							// also stops further prompts for it.
							if (MessageBox.Show(string.Format(Strings.NewVersionAvailable, newVersion), Strings.WallDesigner, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
							{
								string downloadUrl = Strings.CompanyDownloadUrl;
								string urlPath;
								if (resultParameters.TryGetValue("urlpath", out urlPath))
								{
									downloadUrl += urlPath;
								}
								System.Diagnostics.Process.Start(downloadUrl);
							}

							// Save the latest known version to avoid displaying the prompt every time.
							Properties.Settings.Default.LatestKnownVersion = newVersion.ToString();
						}
					}
				}
			}
		}

		private void MainForm_DragEnter(object sender, DragEventArgs e)
		{
			// Only allow clicked files to be dragged into the window.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Other data leaves the effect at None, so DragDrop is not raised for it.
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void MainForm_DragDrop(object sender, DragEventArgs e)
		{
			string[] dropped = (string[])e.Data.GetData(DataFormats.FileDrop);
			// Only the first of several dropped files is loaded.
			if (dropped.Length > 0)
			{
				LoadLayoutFile(dropped[0]);
			}
		}

		private static bool CheckIPValid(string strIP)
		{
			// If the IP is empty, address it is not a valid local host.
			IPAddress ipAddress = null;
			return (!String.IsNullOrEmpty(strIP) && IPAddress.TryParse(strIP, out ipAddress));
		}
		
		/// <summary>
		/// Allows the blank page, numeric IP hosts and .html files under rootDirectory; any other
		/// target is cancelled and its local path loaded as a layout, e.g. a clicked
		/// C:\Walls\a.wdl.
		/// </summary>
		private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			// This prevents HTTP error pages from being displayed in the app.
			if (e.Url.LocalPath == "/dnserrordiagoff.htm" || e.Url.LocalPath == "/navcancl.htm")
			{
				e.Cancel = true;
				return;
			}

			// Check to see if the desination domain is a valid IP address.
			bool validUrl = (e.Url.LocalPath == "blank" || CheckIPValid(e.Url.Host));
			
			// Check if it is an already existing layout file within the applications root directory.
			bool validLayout = (e.Url.LocalPath.ToLower().StartsWith(rootDirectory.ToLower()) && Path.GetExtension(e.Url.LocalPath) == ".html");

			// Check it is a file link otherwise disallow it as we might be navigating to an external malicious web page.
			if (!validUrl && !validLayout)
			{
				// Prevent the file browser from being popped out.
				e.Cancel = true;

				// Load the clicked on file.
				LoadLayoutFile(e.Url.LocalPath);
			}
		}

		/// <summary>
		/// Intercepts window messages.
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			// Detect when a USB device has become connected.
			if (m.Msg == NativeMethods.WM_DEVICECHANGE)
			{
				// Every WM_DEVICECHANGE triggers this, without checking which change occurred.
				scriptInterface.RefreshDeviceList();

				// Poke the thread that checks for bootloaded devices to do a scan.
				checkBootloaderEvent.Set();
			}

			base.WndProc(ref m);
		}

		/// <summary>
		/// Accepts a device only when its model name matches one of the checks below and its model
		/// number is one of five listed values.
		/// </summary>
		public void DeviceAdded(int lFindData, UPnPDevice device)
		{
			// Add an Fx4 device to the list, map the UPnP device ID to its IP address so it can
			// be removed by the same ID later.

			string modelName = device.ModelName;
			string modelNumber = device.ModelNumber;

			// When the FX4 resource string equals the last literal in this condition, every model
			// name passes.
			if ((modelName == "FX4" && Strings.FX4 == "Fx4") ||
				(modelName == Strings.FX4 || modelName == Strings.FX4SDI || modelName == Strings.HX4 || modelName == Strings.FX4HDR ||
				 modelName == "OEM_FX4" + "_TAG" ||
				 modelName == "OEM_FX4SDI" + "_TAG" ||
				 modelName == "OEM_HX4" + "_TAG" ||
				 modelName == "OEM_FX4HDR" + "_TAG" ||
				 Strings.FX4 == "OEM_FX4" + "_TAG"))
			{
				if (modelNumber == "DGC175" || modelNumber == "DGC177" ||
					modelNumber == "DGC208" || modelNumber == "DGC216" || modelNumber == "DGC218")
				{
					Uri serverLocation = new Uri((device as IUPnPDeviceDocumentAccess).GetDocumentURL());
					string ipAddress = serverLocation.Host;

					// A repeated name overwrites its entry and the page is notified again.
					uPnPDevices[device.UniqueDeviceName] = ipAddress;

					webBrowser.Document.InvokeScript("nativeOnDeviceAdded", new object[] { ipAddress });
				}
			}
		}

		public void DeviceRemoved(int lFindData, string bstrUDN)
		{
			// Remove the FX4 device from the list that has that unique UPnP device ID.
			string ipAddress;
			// Names never stored, because DeviceAdded filtered them out, are ignored.
			if (uPnPDevices.TryGetValue(bstrUDN, out ipAddress))
			{
				webBrowser.Document.InvokeScript("nativeOnDeviceRemoved", new object[] { ipAddress });
				uPnPDevices.Remove(bstrUDN);
			}
		}

		/// <summary>
		/// Nothing happens at the end of the initial search; callbacks keep arriving until OnClosed
		/// cancels it.
		/// </summary>
		public void SearchComplete(int lFindData)
		{
		}

		/// <summary>
		/// Runs on the UI thread through Invoke; FlashUpgrading prevents a second prompt while the
		/// modal upgrade dialog is open.
		/// </summary>
		private void FoundBootloaderDevice(string serialNumber)
		{
			if (!scriptInterface.FlashUpgrading && !blacklistedSerialNumbers.Contains(serialNumber))
			{
				if (MessageBox.Show(string.Format(Strings.UpgradeDevicePrompt, serialNumber), Strings.WallDesigner, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
				{
					scriptInterface.FlashUpgrading = true;

					BaseDevice deviceObject = scriptInterface.GetDeviceObject(serialNumber, DeviceType.fx4);

					using (FX4UpgradeFlashForm fx4UpgradeFlash = new FX4UpgradeFlashForm(serialNumber, null, deviceObject, UpgradeType.Firmware, null))
					{
						// The device will already be booted into DFU.
						fx4UpgradeFlash.SetUpgradeMethod(FX4DFUInterface.FX4DFU_Method.FX4DFU_METHOD_USB_DFU);

						fx4UpgradeFlash.ShowDialog(this);
					}

					scriptInterface.FlashUpgrading = false;
				}
				else
				{
					// Declining suppresses the prompt for this serial for the rest of the session.
					blacklistedSerialNumbers.Add(serialNumber);
				}
			}
		}

		/// <summary>
		/// Returns without scanning if the DFU context cannot be initialised or initialisation
		/// throws; otherwise scans once at start, then once per event signal.
		/// </summary>
		private void CheckForDevicesInBootloader()
		{
			StringBuilder serialNumber = new StringBuilder(64);

			IntPtr ctx;

			try
			{
				if (FX4DFUInterface.FX4DFU_Init(out ctx, 0) != 0)
				{
					return;
				}
			}
			catch
			{
				return;
			}

			do
			{
				uint deviceCount;
				if (FX4DFUInterface.FX4DFU_DeviceCount(ctx, FX4DFUInterface.FX4DFU_Method.FX4DFU_METHOD_USB_DFU, out deviceCount) == 0)
				{
					// The loop index is int while deviceCount is uint, so counts above
					// int.MaxValue are not expected.
					for (int j = 0; j < deviceCount; j++)
					{
						FX4DFUInterface.FX4DFU_SelectDevice(ctx, FX4DFUInterface.FX4DFU_Method.FX4DFU_METHOD_USB_DFU, j);
						if (FX4DFUInterface.FX4DFU_GetSerialNumber(ctx, serialNumber, (uint)serialNumber.Capacity) == 0)
						{
							// Invoke blocks until the UI call returns, so ToString reads the
							// shared buffer before the next device overwrites it.
							this.Invoke(new Action(() => FoundBootloaderDevice(serialNumber.ToString())));
						}
					}
				}

				// Check again when the USB devices change (using the WM_DEVICECHANGE event).
				checkBootloaderEvent.WaitOne();

			} while (!shutdownThread);

			// Reached only after shutdownThread ends the loop.
			FX4DFUInterface.FX4DFU_Close(ctx);
		}

		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// Gives the page keyboard focus once loaded, so key events reach it.
			if(webBrowser.Document.Body != null)
				webBrowser.Document.Body.Focus();
		}

		public void SetLayoutFileNameInTitle(string name)
		{
			// Replaces the whole title, including the application name set in the constructor.
			Text = name;
		}

		/// <summary>
		/// Same flow as SaveLayoutFile but for XML status files and StatusDirectory.
		/// </summary>
		public string SaveStatusFile(string filename, string status)
		{
			string name = null;

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = Strings.DeviceStatus + " (*.xml)|*.xml|" + Strings.AllFiles + " (*.*)|*.*";
			saveFileDialog.FilterIndex = 0;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.FileName = filename;
			saveFileDialog.InitialDirectory = StatusDirectory;

			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					StreamWriter sw = new StreamWriter(saveFileDialog.OpenFile());
					using (sw)
					{
						sw.WriteLine(status);
					}

					// Take the short filename.
					name = Path.GetFileName(saveFileDialog.FileName);

					StatusDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(Strings.FailedToExportStatus + ": " + ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			return name;
		}

		public bool LoadStatusFile(out string name, out string contents)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = Strings.DeviceStatus + " (*.xml)|*.xml|" + Strings.AllFiles + " (*.*)|*.*";
			openFileDialog.FilterIndex = 0;
			openFileDialog.RestoreDirectory = true;
			openFileDialog.InitialDirectory = StatusDirectory;

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					name = openFileDialog.SafeFileName;
					// Shares the 1 MiB limit used for layouts.
					ReadLayoutContents(openFileDialog.OpenFile(), out contents);

					StatusDirectory = Path.GetDirectoryName(openFileDialog.FileName);

					return true;
				}
				catch (Exception ex)
				{
					MessageBox.Show(Strings.FailedToOpenStatus + ": " + ex.Message, Strings.WallDesigner, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			name = null;
			contents = null;
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Disables the browser's context menu and shortcuts, which is why PreviewKeyDown restores
		/// edit keys itself; the constructor later replaces the icon set here.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			this.webBrowser = new WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser
			// 
			this.webBrowser.Dock = DockStyle.Fill;
			this.webBrowser.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser.Location = new Point(0, 0);
			this.webBrowser.MinimumSize = new Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.ScrollBarsEnabled = false;
			this.webBrowser.Size = new Size(1415, 833);
			this.webBrowser.TabIndex = 0;
			this.webBrowser.WebBrowserShortcutsEnabled = false;
			this.webBrowser.Navigating += new WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
			this.webBrowser.PreviewKeyDown += new PreviewKeyDownEventHandler(this.webBrowser_PreviewKeyDown);
			this.webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
			// 
			// MainForm
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1415, 833);
			this.Controls.Add(this.webBrowser);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.DragDrop += new DragEventHandler(this.MainForm_DragDrop);
			this.DragEnter += new DragEventHandler(this.MainForm_DragEnter);
			this.ResumeLayout(false);
		}
	}
}
