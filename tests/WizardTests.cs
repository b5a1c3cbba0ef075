/*
 * Drives SetupWizardForm through its pages in this process, reading private fields by reflection,
 * while a timer closes every other open form and records its title in boxes. It checks that
 * dismissing the Cancel prompt leaves the wizard open, that the licence and folder pages hold back
 * bad input, that closing is refused during the install, and that the finish page closes the
 * wizard and starts the app.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WelvoZa;
using Xunit;

namespace MiveLor.Tests
{
    public class WizardTests
    {
        SetupWizardForm wizard;
        readonly List<string> boxes = new List<string>();

        /// <summary>
        /// GetField returns null for a renamed field, so the test then fails with a
        /// NullReferenceException.
        /// </summary>
        T Field<T>(string name)
        {
            return (T)typeof(SetupWizardForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
        }

        int Step { get { return Field<int>("step"); } }

        /// <summary>Runs the form's messages until the condition holds or ten seconds pass.</summary>
        void Pump(Func<bool> until)
        {
            var watch = Stopwatch.StartNew();
            // DoEvents lets the timer ticks and queued form messages run on this thread; after ten
            // seconds it gives up and leaves the asserts that follow to fail.
            while (!until() && watch.ElapsedMilliseconds < 10000) { Application.DoEvents(); Thread.Sleep(20); }
        }

        [Fact]
        public void WizardGuardsEachPageAndInstalls()
        {
            string dir = Path.Combine(Run.TempDir(), "MiveLor_Restoran");
            // Message boxes are forms of their own here: note and dismiss each one, as a click on
            // its close box would.
            var closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += (s, e) => {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f != wizard) { boxes.Add(f.Text); f.Close(); }
            };
            closer.Start();
            using (wizard = new SetupWizardForm(dir)) {
                wizard.Show();
                var next = Field<Button>("btnNext");
                Field<Button>("btnCancel").PerformClick();
                // The box shown by Cancel is closed by the timer while it is open, so the click
                // returns with one title recorded and the wizard still shown.
                Assert.Single(boxes);
                Assert.True(wizard.Visible);

                next.PerformClick();
                Assert.Equal(1, Step);
                Assert.False(next.Enabled);
                // A click on the disabled Next does nothing until the licence box is ticked.
                next.PerformClick();
                Assert.Equal(1, Step);
                Field<CheckBox>("chkAccept").Checked = true;
                next.PerformClick();
                Assert.Equal(2, Step);

                var txtDir = Field<TextBox>("txtDir");
                txtDir.Text = "  ";
                next.PerformClick();
                Assert.Equal(2, Step);
                Assert.Equal(2, boxes.Count);

                var log = Field<ListBox>("lstLog");
                string file = Path.Combine(Run.TempDir(), "taken");
                File.WriteAllText(file, "");
                txtDir.Text = file;
                next.PerformClick();
                // A file as the target folder fails only after the click returns, so the test
                // waits for the second log line, an error, and a third box.
                Pump(() => Step == 2 && log.Items.Count == 2);
                Assert.StartsWith("[HATA] ", (string)log.Items[1]);
                Assert.Equal(3, boxes.Count);

                txtDir.Text = dir;
                next.PerformClick();
                // The title-bar close box is refused while files are installed.
                wizard.Close();
                Assert.True(wizard.Visible);
                Pump(() => Step == 4);
                Assert.Equal(4, Step);
                Assert.Equal(5, log.Items.Count);
                Assert.StartsWith("[5/5]", (string)log.Items[4]);
                Assert.True(File.Exists(Path.Combine(dir, "MiveLor_Restoran_Kapat.exe")));

                next.PerformClick();
                Assert.False(wizard.Visible);
            }
            closer.Stop();
            // The finish page started the installed app: it answers on its port.
            var watch = Stopwatch.StartNew();
            bool answered = false;
            // Polls port 3000 for up to fifteen seconds; a successful reply also shuts the
            // launched app down, so it does not hold the port for later tests.
            while (!answered && watch.ElapsedMilliseconds < 15000) { answered = Run.Shutdown(3000); Thread.Sleep(200); }
            Assert.True(answered, "the installed app was not launched");
        }
    }
}
