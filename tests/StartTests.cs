/*
 * Runs the program's entry point with an empty argument array and, once the main form shows,
 * records its title and whether its first control, a WebBrowser, has the script interface as its
 * scripting object, then closes it. After Main returns, the test checks the first dialog message
 * and that both MaxScriptStatements registry values are gone.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace WallDesigner.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainOpensTheWindowWithItsScriptInterfaceAndPutsTheBrowserSettingsBack()
        {
            string title = null;
            bool bridged = false;
            Dialogs dialogs = Dialogs.Run(d =>
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }),
                onForm: form =>
                {
                    title = form.Text;
                    // Controls[0] is cast directly, so the test throws rather than fails if the
                    // browser is not the form's first control.
                    bridged = ScriptInterface.Instance != null && ((WebBrowser)form.Controls[0]).ObjectForScripting == ScriptInterface.Instance;
                    form.Close();
                });

            Assert.Equal("WallDesigner", title);
            Assert.True(bridged);
            // The program's own warning: Mono's browser reports version 4.
            Assert.Contains("(4.0.0.0) is too old", dialogs.Messages[0]);
            using (RegistryKey styles = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Styles"))
            {
                Assert.Null(styles.GetValue("MaxScriptStatements"));
                Assert.Null(styles.GetValue("MaxScriptStatements_WD"));
            }
        }
    }
}
