/*
 * Tests the update check by writing a version.json into a fresh temporary folder, serving it with
 * the stubs/update-server script, and calling OnJavaScriptInitialised as the page would. The
 * constructor clears LatestKnownVersion and Dispose kills the server and deletes the folder, so
 * each test starts with no known version and no running server. Answers to the offer dialogs come
 * from the callback given to RunMainForm.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WallDesigner.Tests
{
    /// <summary>
    /// The update check once the page has initialised, against the update server's stand-in.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives each test instance its own folder, so runs never share a
        /// version.json.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "wd-update-" + Guid.NewGuid().ToString("N"));
        Process server;

        public UpdateTests()
        {
            Directory.CreateDirectory(folder);
            // Cleared so a version offered in an earlier test does not become the baseline for
            // this one.
            Properties.Settings.Default.LatestKnownVersion = "";
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each call rewrites the file, but the server starts only on the first call, so later
        /// calls just change what the running server returns; the one-second sleep gives the new
        /// process time before the first check.
        /// </summary>
        void Serve(string version)
        {
            File.WriteAllText(Path.Combine(folder, "version.json"), "{\"version\":\"" + version + "\",\"urlpath\":\"wd.zip\"}");
            if (server == null)
            {
                // Climbs four folders up from the test binaries to the repository's stubs folder,
                // so it depends on the build output layout.
                string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "update-server");
                server = Process.Start(new ProcessStartInfo(script, folder) { UseShellExecute = false });
                System.Threading.Thread.Sleep(1000);
            }
        }

        void Stop()
        {
            // Does nothing when Serve was never called.
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
                server = null;
            }
        }

        /// <summary>
        /// Tells the program the page has initialised with a version, as the page does, and gives
        /// the check time to finish.
        /// </summary>
        static void PageInitialised(string version)
        {
            ScriptInterface.Instance.OnJavaScriptInitialised(version);
            // The condition never holds, so WaitFor runs its full limit of 2 and the check has
            // time to show its dialog.
            Dialogs.WaitFor(() => false, 2);
        }

        static string Offer(string version)
        {
            return "A new version (" + version + ") is available. Do you want to download it now?";
        }

        [Fact]
        public void ANewerVersionIsOfferedOnce()
        {
            // With 2.0.0 served, the first call offers it and the answer "No" declines; the second
            // call finds the same version and stays silent; once 2.1.0 is served the next call
            // offers again.
            Dialogs dialogs = Dialogs.RunMainForm(form =>
            {
                Serve("2.0.0");
                PageInitialised("1.0.0");
                PageInitialised("1.0.0");
                Serve("2.1.0");
                PageInitialised("1.0.0");
            }, text => text.StartsWith("A new version") ? "No" : "OK");

            // Index 0 is skipped here as in the other RunMainForm tests, leaving only the two
            // offers.
            Assert.Equal(new[] { Offer("2.0.0"), Offer("2.1.0") }, dialogs.Messages.GetRange(1, dialogs.Messages.Count - 1));
            Assert.Equal("2.1.0", Properties.Settings.Default.LatestKnownVersion);
        }

        [Fact]
        public void NoOfferForAnOlderVersionTheOEMTagOrAServerThatIsDown()
        {
            // Four silent cases in turn: no server yet, 0.9.0 below 1.0.0, the OEM tag as the
            // running version, and 2.0.0 below the stored 3.0.
            Dialogs dialogs = Dialogs.RunMainForm(form =>
            {
                PageInitialised("1.0.0");
                Serve("0.9.0");
                PageInitialised("1.0.0");
                Serve("2.0.0");
                PageInitialised("OEM_WALLDESIGNER_VER_TAG");
                // The baseline is the last version offered, when there is one.
                Properties.Settings.Default.LatestKnownVersion = "3.0";
                PageInitialised("1.0.0");
            });

            // Only the message at index 0 appears, and the stored 3.0 is not overwritten by the
            // 2.0.0 the server returns.
            Assert.Single(dialogs.Messages);
            Assert.Equal("3.0", Properties.Settings.Default.LatestKnownVersion);
        }
    }
}
