/*
 * The host's part, as the front end does it, and no more: a window with the plug-in's display name,
 * a Setup button, the plug-in's screen and the status line. Start it with the path of a client data
 * file for the telephony client stand-in (a sample: stubs/SKYPE4COMLib/client.txt).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using centrafuse.Plugins;

namespace Example
{
    public class Host : Form, ICFMain
    {
        public readonly Label DisplayName = new Label { Name = "DisplayName", Bounds = new Rectangle(10, 10, 400, 25) };
        public readonly Label StatusLine = new Label { Name = "StatusLine", Bounds = new Rectangle(10, 485, 780, 25) };
        public readonly Plugin.Plugin Plugin = new Plugin.Plugin { TopLevel = false, FormBorderStyle = FormBorderStyle.None, Location = new Point(0, 40) };

        public Host(string clientData)
        {
            Text = "Host";
            ClientSize = new Size(800, 515);
            SKYPE4COMLib.Skype.DataFile = clientData;
            Button setup = new Button { Name = "Setup", Text = "Setup", Bounds = new Rectangle(690, 5, 100, 30) };
            setup.Click += delegate { Plugin.CF_pluginShowSetup(); DisplayName.Text = Plugin.CF_params.displayName; };
            Controls.AddRange(new Control[] { DisplayName, setup, Plugin, StatusLine });
            Plugin.MainForm = this;
            Plugin.CF_pluginInit();
            Shown += delegate { Plugin.CF_pluginShow(); DisplayName.Text = Plugin.CF_params.displayName; };
        }

        public void CF_systemCommand(CF_Actions action, params string[] args)
        {
            if (action == CF_Actions.STATUS) StatusLine.Text = args[0];
            else Plugin.CF_pluginHide();
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Host(args[0]));
        }
    }
}
