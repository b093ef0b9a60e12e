/*
 * Starts the plug-in as the example host does, on a client data file of its own, and gives the
 * tests clicks, a message pump, the status lines posted and answers for modal dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using centrafuse.Plugins.CFControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Session : IDisposable
    {
        public const string Friends = "running=true\nstatus=offline\n" +
            "friend=echo123|Echo Sound Service|online|Test your sound here\n" +
            "friend=anna.petrova|Anna Petrova|away|Back at six\n" +
            "friend=ivan_k||dnd|In a meeting\n" +
            "friend=olga.s|Olga Smirnova|offline|On holiday\n" +
            "friend=pavel.busy|Pavel Orlov|online|Always on the phone|busy\n" +
            "missed=anna.petrova\nmissed=olga.s\nvoicemail=ivan_k\n";

        public readonly string DataFile = Path.GetTempFileName();
        public readonly Example.Host Host;
        public readonly List<string> Status = new List<string>();

        public Session(string data)
        {
            File.WriteAllText(DataFile, data);
            Host = new Example.Host(DataFile);
            Host.StatusLine.TextChanged += delegate { Status.Add(Host.StatusLine.Text); };
        }

        public Plugin.Plugin Plugin { get { return Host.Plugin; } }
        public CFAdvancedList List { get { return (CFAdvancedList)Plugin.Controls["ListPanel"]; } }
        public string[] Names { get { return List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); } }
        public string Text(string control) { return Plugin.Controls[control].Text; }
        public bool Lit(string button) { return ((CheckBox)Plugin.Controls[button]).Checked; }

        public Session Show()
        {
            Host.Show();
            Assert.True(Until(() => Plugin.Visible && List.Items.Count > 0), "plug-in not shown");
            return this;
        }

        /// <summary>A click on a skin button, sent as the host does.</summary>
        public void Press(string button) { Click(Plugin.Controls[button]); }

        public void Select(string name)
        {
            List.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
        }

        public static void Click(Control control) { Invoke(control, "OnClick", EventArgs.Empty); }

        public static void Invoke(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>Runs the message loop until the condition holds or the time is up.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Waits for the condition; a failure tells the status lines seen.</summary>
        public void Expect(Func<bool> condition, int milliseconds = 5000)
        {
            Assert.True(Until(condition, milliseconds), "status lines: " + string.Join(" | ", Status));
        }

        public static void Pump(int milliseconds) { Until(() => false, milliseconds); }

        /// <summary>Acts on open forms in turn, each step once its form (by name or type) is shown.</summary>
        public static void Answer(params Tuple<string, Action<Form>>[] steps)
        {
            int step = 0;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                if (step == steps.Length) { timer.Dispose(); return; }
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible &&
                    (f.Name == steps[step].Item1 || f.GetType().Name == steps[step].Item1));
                // Posted, so that a step which opens a dialog doesn't hold the timer's tick.
                if (form != null) form.BeginInvoke(steps[step++].Item2, form);
            };
            timer.Start();
        }

        public static Tuple<string, Action<Form>> On(string form, Action<Form> act) { return Tuple.Create(form, act); }

        public void Dispose()
        {
            Plugin.CheckFriendsStatus.Enabled = false;
            Plugin.CallTimer.Enabled = false;
            Host.Dispose();
            File.Delete(DataFile);
        }
    }
}
