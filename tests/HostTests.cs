/*
 * Drives the host window together with the plug-in: the call history form, and the setup page
 * opened through the host's Setup button. The Setup helper hands Session.Answer the steps for each
 * window before clicking, then runs the checks. Afterwards it writes back the language and config
 * files, because setup saves the user's choices into them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using centrafuse.Plugins.CFControls;
using Xunit;

namespace Tests
{
    public class HostTests
    {
        [Fact]
        public void CallHistoryShowsMissedCallsAndHides()
        {
            using (Session s = new Session(Session.Friends).Show())
            {
                s.Press("CallHistory");
                // The history form belongs to the plug-in, so the test reaches it through the
                // plug-in's MyCallHistory field rather than through the host's controls.
                Form history = s.Plugin.MyCallHistory;
                Assert.True(history.Visible);
                Assert.Equal("2", history.Controls["MissedCallsColl"].Text);
                // A CFAdvancedList item's text is its first column, so these are the callers'
                // handles, in list order.
                Assert.Equal(new[] { "anna.petrova", "olga.s" },
                    ((CFAdvancedList)history.Controls["CallList"]).Items.Cast<ListViewItem>().Select(i => i.Text));
                Session.Click(history.Controls["Close"]);
                Assert.True(history.IsDisposed);
            }
        }

        private static readonly string Plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", "SkypeMini");
        private static readonly string Language = Path.Combine(Plugins, "Languages", "english.xml"), Config = Path.Combine(Plugins, "config.xml");

        /// <summary>Runs the host's setup, with the steps given, and puts the files back afterwards.</summary>
        private static void Setup(Session s, Action test, params Tuple<string, Action<Form>>[] steps)
        {
            // Both files are read before the try, so the finally block always has text to put
            // back; if a read fails, nothing has been changed yet.
            string languageText = File.ReadAllText(Language), configText = File.ReadAllText(Config);
            try
            {
                // The steps go in before the click because the click only returns after the
                // windows it opens are closed. CFDialogBox, for example, is shown with ShowDialog.
                Session.Answer(steps);
                Session.Click(s.Host.Controls["Setup"]);
                // The host's click handler copies CF_params.displayName into DisplayName once
                // setup returns, so the checks in test see the outcome of setup.
                test();
            }
            finally
            {
                File.WriteAllText(Language, languageText);
                File.WriteAllText(Config, configText);
            }
        }

        [Fact]
        public void DisplayNameSetInSetupIsSavedAndReloaded()
        {
            using (Session s = new Session(Session.Friends).Show())
            {
                // The first pass types a name but cancels the input dialog and then accepts the
                // page, so the display name must stay the plug-in's own.
                Setup(s, () => Assert.Equal("SkypeMini", s.Host.DisplayName.Text),
                    Session.On("Setup", f => Session.Click(f.Controls["Slot1"])),
                    Session.On("CFDialogBox", f => { f.Controls["Input"].Text = "Not this"; Session.Click(f.Controls["Cancel"]); }),
                    Session.On("Setup", f => Session.Click(f.Controls["OK"])));
                // The second pass accepts the dialog. The slot then reads text, ": " and value, as
                // ShowSlots builds it, and the new name is in the language file.
                Setup(s, () =>
                {
                    Assert.Equal("Car phone", s.Host.DisplayName.Text);
                    Assert.Contains("<DISPLAYNAME>Car phone</DISPLAYNAME>", File.ReadAllText(Language));
                },
                    Session.On("Setup", f => Session.Click(f.Controls["Slot1"])),
                    Session.On("CFDialogBox", f => { f.Controls["Input"].Text = "Car phone"; Session.Click(f.Controls["OK"]); }),
                    Session.On("Setup", f => { Assert.Equal("SkypeMini: Car phone", f.Controls["Slot1"].Text); Session.Click(f.Controls["OK"]); }));
            }
        }

        [Fact]
        public void LogEventsSwitchedInSetupDecideWhatReachesTheLog()
        {
            // The path is written with '\' as the host's paths are, so it is converted for the
            // platform. It is deleted first so only this run's lines are checked.
            string log = Plugin.Plugin.LogFilePath.Replace('\\', Path.DirectorySeparatorChar);
            File.Delete(log);
            using (Session s = new Session(Session.Friends))
            {
                // Checking Advanced fires CheckedChanged, which rereads the page in advanced mode.
                // Clicking Slot4 then flips its True/False value before its handler runs, and OK
                // closes the page.
                Action<Form> flip = f => { ((CheckBox)f.Controls["Advanced"]).Checked = true; Session.Click(f.Controls["Slot4"]); Session.Click(f.Controls["OK"]); };
                // The outer flip turns logging on and the inner one turns it off. The inner Setup
                // restores files that already hold True; the outer one then restores the
                // originals.
                Setup(s, () =>
                {
                    s.Plugin.CF_pluginCommand("ON", "a", "b");
                    Assert.Contains("CF_pluginCommand: ON a, b", File.ReadAllText(log));
                    Assert.Contains("<LOGEVENTS>True</LOGEVENTS>", File.ReadAllText(Config));
                    Setup(s, () => { }, Session.On("Setup", flip));
                    s.Plugin.CF_pluginCommand("OFF", "a", "b");
                    Assert.DoesNotContain("OFF", File.ReadAllText(log));
                    Assert.Equal("", s.Plugin.CF_pluginData("NAME", ""));
                }, Session.On("Setup", flip));
            }
        }
    }
}
