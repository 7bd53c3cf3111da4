/*
 * Checks what the page asks of ScriptInterface apart from the devices, with every file dialog and
 * message box answered through Dialogs. Each test gets a fresh temporary folder, created by the
 * constructor and deleted with everything in it by Dispose. Ask starts the main window, makes one
 * request on its UI thread, answers each file dialog that request opens with the next queued path,
 * and returns the request's text. Other tests drive the main window directly, reading private
 * fields through Field, or change settings and the registry before the window starts. The last
 * test checks SerializableStringDictionary's XML form on its own, both as the root element and as
 * a field of Holder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace WallDesigner.Tests
{
    /// <summary>
    /// What the page asks of ScriptInterface besides the devices, called as the page's script
    /// would, with the program's dialogs answered as a user would.
    /// </summary>
    public class PageTests : IDisposable
    {
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        /// <summary>
        /// The Guid makes the name unique, and xUnit builds one instance per test, so no two tests
        /// share a folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "wd-" + Guid.NewGuid().ToString("N"));

        public PageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string Write(string name, string contents)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, contents);
            return path;
        }

        /// <summary>
        /// Reads a private MainForm field by name; a wrong name makes GetField return null, and the
        /// call on it then throws a NullReferenceException.
        /// </summary>
        static object Field(MainForm form, string name)
        {
            return typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Calls the page's request on the main window, answering each file dialog with the next
        /// path (null cancels).
        /// </summary>
        static string Ask(Func<ScriptInterface, string> request, params string[] paths)
        {
            string result = null;
            // Each dialog takes the next path in order; if more dialogs open than paths were
            // given, Dequeue throws.
            Queue<string> answers = new Queue<string>(paths);
            // The request runs while the main window is open; its result is returned once the
            // window has closed.
            Dialogs.RunMainForm(form => result = request(ScriptInterface.Instance),
                onForm: dialog => Dialogs.ChooseFile(dialog, answers.Dequeue()));
            return result;
        }

        [Fact]
        public void ALayoutNamedOnTheCommandLineWaitsForThePage()
        {
            string layout = Write("start.wdl", "{}");
            string waiting = null, afterPage = "";
            Dialogs.RunMainForm(form =>
            {
                // Before the page reports that it has started, the command-line path waits in
                // autoLoadLayoutFile; after OnJavaScriptInitialised the field is null and
                // LayoutDirectory is the file's folder.
                waiting = (string)Field(form, "autoLoadLayoutFile");
                ScriptInterface.Instance.OnJavaScriptInitialised("OEM_WALLDESIGNER_VER_TAG");
                afterPage = (string)Field(form, "autoLoadLayoutFile");
                Assert.Equal(folder, form.LayoutDirectory);
            }, args: layout);

            Assert.Equal(layout, waiting);
            Assert.Null(afterPage);
        }

        [Fact]
        public void AMissingLayoutOnTheCommandLineIsReportedBeforeTheWindow()
        {
            string missing = Path.Combine(folder, "missing.wdl");
            // The body does nothing: the missing file is expected in the first message box
            // recorded.
            Dialogs dialogs = Dialogs.RunMainForm(form => { }, args: missing);

            Assert.Equal("Layout file not found: " + missing, dialogs.Messages[0]);
        }

        [Fact]
        public void ALayoutIsSavedAndOpenedWithTheDialogs()
        {
            // The page passes a suggested name and the dialog is answered with the full path; the
            // request returns only the file name.
            string saved = Ask(page => page.SaveLayoutFile("wall.wdl", "{\"screens\":4}"), Path.Combine(folder, "wall.wdl"));
            string opened = Ask(page => page.LoadLayoutFile(), Path.Combine(folder, "wall.wdl"));
            // A null answer presses Cancel, and the request then returns the text "null".
            string cancelled = Ask(page => page.LoadLayoutFile(), (string)null);

            Assert.Equal("wall.wdl", saved);
            // The file gets a line end after the contents, and loading returns both the name and
            // those contents.
            Assert.Equal("{\"screens\":4}" + Environment.NewLine, File.ReadAllText(Path.Combine(folder, "wall.wdl")));
            Assert.Equal("{\"Name\":\"wall.wdl\",\"Contents\":\"{\\\"screens\\\":4}\\n\"}", opened);
            Assert.Equal("null", cancelled);
            // Using the dialogs stores their folder in the settings.
            Assert.Equal(folder, Properties.Settings.Default.LayoutDirectory);
        }

        [Fact]
        public void ALayoutPastOneMebibyteOpensEmpty()
        {
            // 1048576 bytes, exactly one mebibyte, still load in full; one byte more gives an
            // empty Contents but keeps the Name.
            string largest = Write("largest.wdl", new string('a', 1048576));
            string tooLarge = Write("large.wdl", new string('a', 1048577));

            Assert.Equal(1048576, Json.Deserialize<Dictionary<string, string>>(Ask(page => page.LoadLayoutFile(), largest))["Contents"].Length);
            Assert.Equal("{\"Name\":\"large.wdl\",\"Contents\":\"\"}", Ask(page => page.LoadLayoutFile(), tooLarge));
        }

        [Fact]
        public void DeviceStatusIsExportedAndImported()
        {
            string exported = Ask(page => page.SaveStatusFile("status.xml", "<status/>"), Path.Combine(folder, "status.xml"));
            string imported = Ask(page => page.LoadStatusFile(), Path.Combine(folder, "status.xml"));

            Assert.Equal("status.xml", exported);
            Assert.Equal("{\"Name\":\"status.xml\",\"Contents\":\"\\u003cstatus/\\u003e\\n\"}", imported);
            Assert.Equal(folder, Properties.Settings.Default.StatusDirectory);
        }

        [Fact]
        public void BinaryFilesAreReadAndWrittenAsByteArrays()
        {
            string path = Path.Combine(folder, "edid.bin");
            // Bytes travel as JSON arrays; unlike layouts, the read returns the full path as its
            // Name.
            File.WriteAllBytes(path, new byte[] { 0, 7, 255 });

            string read = Ask(page => page.ReadBinaryFile(), path);
            string written = Ask(page => page.WriteBinaryFile("copy.bin", "[1,2,254]"), Path.Combine(folder, "copy.bin"));

            Assert.Equal("{\"Name\":" + Json.Serialize(path) + ",\"Contents\":[0,7,255]}", read);
            Assert.Equal("copy.bin", written);
            Assert.Equal(new byte[] { 1, 2, 254 }, File.ReadAllBytes(Path.Combine(folder, "copy.bin")));
        }

        [Fact]
        public void ReadFileReadsOnlyUnderTheHTMLFolder()
        {
            string html = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HTML");
            // HTML2 starts with the same name as HTML, so reading ../HTML2/beside.txt must still
            // give null even though its path begins the same way.
            Directory.CreateDirectory(html + "2");
            File.WriteAllText(Path.Combine(html + "2", "beside.txt"), "beside");
            string[] read = null;
            Dialogs.RunMainForm(form =>
            {
                ScriptInterface page = ScriptInterface.Instance;
                // A name relative to HTML and an absolute path inside it are read; going up a
                // level, into the sibling folder or to an absolute path elsewhere gives null.
                read = new[] { page.ReadFile("index.html"), page.ReadFile(Path.Combine(html, "preview.html")),
                    page.ReadFile("../WallDesigner.exe.config"), page.ReadFile("../HTML2/beside.txt"), page.ReadFile("/etc/hostname") };
            });

            // Each file is recognised by a word found in it.
            Assert.Contains("nativeLoadLayout", read[0]);
            Assert.Contains("layoutrect", read[1]);
            Assert.Equal(new string[] { null, null, null }, new[] { read[2], read[3], read[4] });
        }

        [Fact]
        public void LocalSettingsAreSavedAtExitAndReadAtTheNextStart()
        {
            // The first run sets a value and exits; Reload drops the in-memory settings, so the
            // second run can only find the value if it was saved at that exit.
            Dialogs.RunMainForm(form => ScriptInterface.Instance.SetLocalSetting("wall", "4x4"));
            Properties.Settings.Default.Reload();
            string read = null;
            Dialogs.RunMainForm(form => read = ScriptInterface.Instance.GetLocalSetting("wall"));

            Assert.Equal("4x4", read);
        }

        [Fact]
        public void AMessageBoxGivesBackTheButtonPressed()
        {
            string[] answers = null;
            Dialogs dialogs = Dialogs.RunMainForm(form =>
            {
                ScriptInterface page = ScriptInterface.Instance;
                // The reply function picks each answer by the box's text; an unknown button set
                // and icon still show a box, which is answered OK.
                answers = new[] { page.ShowMessageBox("One", "OK", "Information"), page.ShowMessageBox("Two", "OKCancel", "Question"),
                    page.ShowMessageBox("Three", "YesNo", "Exclamation"), page.ShowMessageBox("Four", "YesNoCancel", "Error"),
                    page.ShowMessageBox("Five", "Unknown", "Unknown") };
            }, text => text == "Two" || text == "Four" ? "Cancel" : text == "Three" ? "No" : "OK");

            Assert.Equal(new[] { "OK", "Cancel", "No", "Cancel", "OK" }, answers);
            // GetRange(1, 5) skips the first message recorded in the run, so the five boxes are
            // checked in order.
            Assert.Equal(new[] { "One", "Two", "Three", "Four", "Five" }, dialogs.Messages.GetRange(1, 5));
        }

        [Fact]
        public void TheMediaAndBackgroundListsHoldTheProgramsFiles()
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HTML");
            // The files are created in the program's own HTML folder, and both lists are expected
            // to hold them as full paths.
            Directory.CreateDirectory(Path.Combine(root, "Media"));
            Directory.CreateDirectory(Path.Combine(root, "Backgrounds"));
            File.WriteAllText(Path.Combine(root, "Media", "clip.mp4"), "");
            File.WriteAllText(Path.Combine(root, "Backgrounds", "sky.png"), "");
            List<string> media = null, backgrounds = null;
            Dialogs.RunMainForm(form =>
            {
                media = Json.Deserialize<List<string>>(ScriptInterface.Instance.GetMediaList());
                backgrounds = Json.Deserialize<List<string>>(ScriptInterface.Instance.GetBackgroundImages());
            });

            Assert.Contains(Path.Combine(root, "Media", "clip.mp4"), media);
            Assert.Contains(Path.Combine(root, "Backgrounds", "sky.png"), backgrounds);
        }

        [Fact]
        public void TheBridgeBasicsAnswerThePage()
        {
            bool host = false;
            string title = null;
            Dialogs.RunMainForm(form =>
            {
                host = ScriptInterface.Instance.IsWinAppHost();
                ScriptInterface.Instance.SetLayoutFileNameInTitle("wall.wdl");
                title = form.Text;
            });

            Assert.True(host);
            Assert.Equal("wall.wdl", title);
        }

        [Fact]
        public void TheLanguageFollowsTheOEMInstallersRegistryValue()
        {
            string language = null;
            // The test expects the value 1036 under HKLM\Software\WallDesigner to select fr-FR.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\WallDesigner"))
            {
                key.SetValue("Language", "1036");
            }
            try
            {
                // The entry point is invoked so that Program.Main itself reads the language; the
                // first form opened records it and is closed, and the key is deleted even if this
                // fails.
                Dialogs.Run(d => typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }),
                    onForm: form => { language = ScriptInterface.Instance.GetLanguage(); form.Close(); });
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"Software\WallDesigner");
            }

            Assert.Equal("fr-FR", language);
        }

        [Fact]
        public void LayoutAndStatusFoldersFallBackToDocuments()
        {
            // A folder that does not exist and an empty string must both give the Documents
            // folder.
            Properties.Settings.Default.LayoutDirectory = Path.Combine(folder, "gone");
            Properties.Settings.Default.StatusDirectory = "";
            string layouts = null, status = null;
            Dialogs.RunMainForm(form => { layouts = form.LayoutDirectory; status = form.StatusDirectory; });

            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal(documents, layouts);
            Assert.Equal(documents, status);
        }

        [Fact]
        public void LocalSettingsUseTheirOwnXmlForm()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableStringDictionary));
            SerializableStringDictionary settings = new SerializableStringDictionary { { "a", "1" }, { "b", "<2>" } };
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, settings);

            // Each entry is an Item element whose Key attribute holds the key and whose text holds
            // the value, escaped as XML.
            Assert.Contains("<Item Key=\"b\">&lt;2&gt;</Item>", xml.ToString());
            Assert.Equal(settings, (SerializableStringDictionary)serializer.Deserialize(System.Xml.XmlReader.Create(new StringReader(xml.ToString()))));
            // A missing Key, a wrong element name and a child element inside the value each fail;
            // XmlSerializer wraps the error in an InvalidOperationException whose inner exception
            // must be a FormatException.
            foreach (string bad in new[] { "<Item>1</Item>", "<Other Key=\"a\">1</Other>", "<Item Key=\"a\">1<x/></Item>" })
            {
                Exception error = Record.Exception(() => serializer.Deserialize(new StringReader("<SerializableStringDictionary>" + bad + "</SerializableStringDictionary>")));
                Assert.IsType<FormatException>(error.InnerException);
            }

            // As a field of another class: the wrapper takes the field's name, an empty dictionary
            // is a self-closing wrapper, and the next field follows the wrapper's end tag.
            XmlSerializer holderSerializer = new XmlSerializer(typeof(Holder));
            // The entry with an empty value and the empty dictionary cover the cases where an
            // element has no text.
            Holder holder = new Holder { Storage = new SerializableStringDictionary { { "a", "" }, { "b", "2" } }, Empty = new SerializableStringDictionary(), After = "end" };
            StringWriter holderXml = new StringWriter();
            holderSerializer.Serialize(holderXml, holder);
            Holder read = (Holder)holderSerializer.Deserialize(new StringReader(holderXml.ToString()));
            Assert.Equal(holder.Storage, read.Storage);
            Assert.Empty(read.Empty);
            Assert.Equal("end", read.After);
        }

        /// <summary>
        /// XmlSerializer needs a public type with a parameterless constructor and serializes its
        /// public fields in declared order.
        /// </summary>
        public class Holder
        {
            public SerializableStringDictionary Storage;
            public SerializableStringDictionary Empty;
            public string After;
        }
    }
}
