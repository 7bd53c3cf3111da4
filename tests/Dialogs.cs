using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WallDesigner.Tests
{
    /// <summary>
    /// Runs a test's forms on a UI thread of its own and answers the dialogs they open, as a user
    /// would: each message box by the button reply names, each other new form by onForm.
    /// </summary>
    public sealed class Dialogs
    {
        public readonly List<string> Messages = new List<string>();
        readonly HashSet<Form> seen = new HashSet<Form>();
        readonly Func<string, string> reply;
        readonly Action<Form> onForm;

        Dialogs(Func<string, string> reply, Action<Form> onForm)
        {
            this.reply = reply;
            this.onForm = onForm;
        }

        /// <summary>
        /// The one UI thread that runs every test's forms in turn: Mono's WinForms posts
        /// asynchronous completions to the first thread that ran a message loop.
        /// </summary>
        static readonly BlockingCollection<Action> uiWork = StartUiThread();

        static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>
        /// Runs body on the UI thread while dialogs are answered; fails after 40 seconds rather
        /// than hang the run.
        /// </summary>
        public static Dialogs Run(Action<Dialogs> body, Func<string, string> reply = null, Action<Form> onForm = null)
        {
            Dialogs dialogs = new Dialogs(reply ?? (text => "OK"), onForm ?? (form => { }));
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            uiWork.Add(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => dialogs.Answer();
                timer.Start();
                try { body(dialogs); }
                catch (Exception ex) { error = ex; }
                finally { timer.Dispose(); done.Set(); }
            });
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(40)), "the forms did not finish within 40 seconds");
            if (error != null)
            {
                throw new Exception("on the UI thread: " + error.Message, error);
            }
            return dialogs;
        }

        /// <summary>
        /// Starts the program's main window as Program.Main does and, once it has loaded, runs
        /// body on it as the page would, then closes it. Other forms go to onForm.
        /// </summary>
        public static Dialogs RunMainForm(Action<MainForm> body, Func<string, string> reply = null, Action<Form> onForm = null, params string[] args)
        {
            Exception error = null;
            Dialogs dialogs = Run(d =>
            {
                Application.Run(new MainForm(args));
                if (error != null)
                {
                    throw error;
                }
            }, reply, form =>
            {
                if (form is MainForm)
                {
                    try { body((MainForm)form); }
                    catch (Exception ex) { error = ex; }
                    finally { form.Close(); }
                }
                else if (onForm != null)
                {
                    onForm(form);
                }
            });
            return dialogs;
        }

        /// <summary>
        /// Presses a form's button as a user would.
        /// </summary>
        public static void Press(Form form, string button)
        {
            form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        /// <summary>
        /// Answers a file dialog as a user would: types the path and presses Open or Save, or
        /// presses Cancel when path is null.
        /// </summary>
        public static void ChooseFile(Form dialog, string path)
        {
            if (path == null)
            {
                Press(dialog, "Cancel");
                return;
            }
            dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            Press(dialog, dialog.Controls.OfType<Button>().Any(b => b.Text == "Save") ? "Save" : "Open");
        }

        /// <summary>
        /// Lets the UI thread run, dialogs included, until done holds or the seconds pass.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int seconds = 10)
        {
            DateTime giveUp = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < giveUp)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        void Answer()
        {
            List<Form> forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible && !seen.Contains(f)).ToList();
            Form box = forms.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box != null)
            {
                // A form that opened the box waits for the answer before it is handed on.
                seen.Add(box);
                Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                string answer = reply(Messages[Messages.Count - 1]);
                box.BeginInvoke(new Action(() => Press(box, answer)));
                return;
            }
            foreach (Form form in forms)
            {
                // The main window is handed on once the dialogs it opened by itself are gone.
                if (form is MainForm && Application.OpenForms.Count > 1)
                {
                    continue;
                }
                seen.Add(form);
                // Posted, so that the timer goes on answering the dialogs that this opens.
                form.BeginInvoke(new Action(() => onForm(form)));
            }
        }
    }
}
