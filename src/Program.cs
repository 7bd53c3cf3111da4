using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using System.Globalization;

namespace WallDesigner
{
	static class Program
	{
		[DllImport("urlmon.dll")]
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Error)]
		public static extern int CoInternetSetFeatureEnabled(uint FeatureEntry, [MarshalAs(UnmanagedType.U4)] uint dwFlags, bool fEnable);

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string processFilename = Process.GetCurrentProcess().MainModule.ModuleName;

			// Use the latest possible version to ensure that the native IE 11 browser is used.
			RegistryKey regFeatureKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");
			if (regFeatureKey != null)
			{
				regFeatureKey.SetValue(processFilename, 11000 /* 0x2AF8, IE 11 */, RegistryValueKind.DWord);
				regFeatureKey.Close();
			}

			regFeatureKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_GPU_RENDERING");
			if (regFeatureKey != null)
			{
				regFeatureKey.SetValue(processFilename, 1 /* enabled */, RegistryValueKind.DWord);
				regFeatureKey.Close();
			}

			// Javascript would cause script errors message boxes to appear at times.
			SaveRegistryDword(@"Software\Microsoft\Internet Explorer\Styles", "MaxScriptStatements", 0, 5000000);

			// Zoom is controlled outside the web content so we disable the context menu option.
			SaveRegistryDword(@"Software\Microsoft\Internet Explorer\Zoom", "ZoomDisabled", 1, 0);

			CoInternetSetFeatureEnabled(8, 2, false);

			// Check for a custom language override in the registry (by the OEM installer).
			RegistryKey cultureKey = Registry.LocalMachine.OpenSubKey(@"Software\" + Strings.WallDesigner);
			if(cultureKey != null)
			{
				string language = cultureKey.GetValue("Language") as string;

				int culture;
				if (language != null && int.TryParse(language, out culture))
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
				}
				cultureKey.Close();
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(args));

			// Runs only when Application.Run returns. After a crash, the next start's
			// SaveRegistryDword keeps the earlier backup.
			RestoreRegistryDword(@"Software\Microsoft\Internet Explorer\Styles", "MaxScriptStatements", 0, 5000000);
			RestoreRegistryDword(@"Software\Microsoft\Internet Explorer\Zoom", "ZoomDisabled", 1, 0);
		}

		/// <summary>
		/// Backs up the current value to "&lt;name&gt;_WD" and writes newValue. A missing value is
		/// backed up as defaultValue. Example: MaxScriptStatements 10000000 is backed up and set to
		/// 0. After a crash it still reads 0, so the existing backup of 10000000 is kept rather
		/// than overwritten with 0.
		/// </summary>
		private static void SaveRegistryDword(string keyName, string valName, int newValue, int defaultValue)
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(keyName);
			if (regKey != null)
			{
				Object previousBackupValue = regKey.GetValue(valName + "_WD", null);

				Object previousValue = regKey.GetValue(valName, defaultValue);

				if ((int)previousValue == newValue && previousBackupValue != null)
				{
					previousValue = previousBackupValue;
				}

				regKey.SetValue(valName + "_WD", previousValue, RegistryValueKind.DWord);
				regKey.SetValue(valName, newValue, RegistryValueKind.DWord);
				regKey.Close();
			}
		}

		/// <summary>
		/// If the value still equals what was set, the backup is put back, or defaultValue when no
		/// backup exists. A value the user changed meanwhile is kept. A result equal to the default
		/// is deleted, so an absent value ends up absent again. Example: backup 5000000 with
		/// current 0 restores to 5000000, which is then deleted.
		/// </summary>
		private static void RestoreRegistryDword(string keyName, string valName, int expectedValue, int defaultValue)
		{
			RegistryKey regKey = Registry.CurrentUser.OpenSubKey(keyName, true);
			if (regKey != null)
			{
				object backup = regKey.GetValue(valName + "_WD", defaultValue);
				object current = regKey.GetValue(valName, backup);

				// Has the application changed it after a crash?
				if ((int)current == expectedValue)
				{
					current = backup;
				}

				regKey.DeleteValue(valName + "_WD", false);

				if ((int)current == defaultValue)
				{
					regKey.DeleteValue(valName, false);
				}
				else
				{
					regKey.SetValue(valName, current);
				}
				regKey.Close();
			}
		}
	}
}
