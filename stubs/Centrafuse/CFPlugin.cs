/*
 * Stand-in for the car-PC front end's plug-in SDK (namespace centrafuse.Plugins): the host program
 * can't be had here, so this holds only what the plug-in calls, on plain WinForms. Files are opened
 * under the program's folder, with '\' turned into the platform's separator. A plug-in's config is
 * plugins\<name>\config.xml, its language plugins\<name>\Languages\english.xml, its skin
 * plugins\<name>\Skins\skin.xml: SECTION and DIALOG elements holding BUTTON (action), LABEL and
 * LIST (columns, link, rows) elements, each with an id and bounds "x,y,width,height".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using centrafuse.Plugins.CFControls;

namespace centrafuse.Plugins
{
    public enum CF_ButtonState { RELEASED }
    public enum CF_Actions { STATUS, SOURCE }
    public enum CF_Dialogs { OKONLY, CFDialog_Input }
    public delegate void CFSetupHandler(ref object value);

    /// <summary>The host's main window.</summary>
    public interface ICFMain
    {
        /// <summary>STATUS shows its text on the status line; SOURCE leaves the plug-in.</summary>
        void CF_systemCommand(CF_Actions action, params string[] args);
    }

    public class CFParams { public string displayName = ""; }
    public class CFDisplayHooks { public int displayNumber; public bool rearScreen; }

    /// <summary>An XML file of the plug-in's; a path names one element.</summary>
    public class ConfigReader
    {
        private readonly string path;
        private readonly XmlDocument document = new XmlDocument();

        public ConfigReader(string path)
        {
            this.path = CFTools.HostPath(path);
            document.Load(this.path);
        }

        public string ReadField(string xpath)
        {
            XmlNode node = document.SelectSingleNode(xpath);
            return node == null ? "" : node.InnerText;
        }

        public void WriteField(string xpath, string value)
        {
            document.SelectSingleNode(xpath).InnerText = value;
            document.Save(path);
        }
    }

    public class LanguageReader : ConfigReader
    {
        public LanguageReader(string path) : base(path) { }
    }

    public static class CFTools
    {
        public static string AppDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData");

        public static void writeError(string message, string stackTrace = "")
        {
            writeModuleLog(message + " " + stackTrace, AppDataPath + "\\error.log");
        }

        public static void writeLog(string module, params string[] text)
        {
            writeModuleLog(module + ": " + string.Join(" ", text), AppDataPath + "\\host.log");
        }

        public static void writeModuleLog(string message, string file)
        {
            file = HostPath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.AppendAllText(file, DateTime.Now + " " + message + Environment.NewLine);
        }

        internal static string HostPath(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>What plug-ins, dialogs and setup pages share: their files, skin and host calls.</summary>
    public class CFBase : Form
    {
        public ICFMain MainForm { get; set; }
        public ConfigReader pluginConfig;
        public LanguageReader pluginLang;
        public CFParams CF_params = new CFParams();
        public CFDisplayHooks CF_displayHooks = new CFDisplayHooks();
        public CFAdvancedList[] advancedlistArray = new CFAdvancedList[0];
        private string pluginPath;

        public virtual void CF_pluginInit() { }
        public virtual void CF_localskinsetup() { }

        public void CF3_initPlugin(string name, bool startup)
        {
            pluginPath = "plugins\\" + name + "\\";
            pluginConfig = new ConfigReader(pluginPath + "config.xml");
            pluginLang = new LanguageReader(pluginPath + "Languages\\english.xml");
            if (this is CFPlugin) CFPlugin.Owners[name.ToUpper()] = (CFPlugin)this;
        }

        public void CF3_initSection(string name) { BuildSkin("SECTION", name); }
        public void CF3_initDialog(string name) { BuildSkin("DIALOG", name); }

        /// <summary>Builds the skin's buttons (lit when checked), labels and lists.</summary>
        private void BuildSkin(string kind, string name)
        {
            XmlDocument skin = new XmlDocument();
            skin.Load(CFTools.HostPath(pluginPath + "Skins\\skin.xml"));
            XmlElement section = (XmlElement)skin.SelectSingleNode("/SKIN/" + kind + "[@id='" + name + "']");
            Controls.Clear();
            ClientSize = Bounds(section).Size;
            List<CFAdvancedList> lists = new List<CFAdvancedList>();
            foreach (XmlElement element in section.ChildNodes.OfType<XmlElement>())
            {
                Control control = new Label();
                if (element.Name == "LIST")
                {
                    CFAdvancedList list = new CFAdvancedList(element.GetAttribute("columns").Split(','),
                        element.GetAttribute("link"), int.Parse(element.GetAttribute("rows")));
                    lists.Add(list);
                    control = list;
                }
                else if (element.Name == "BUTTON")
                {
                    string action = element.GetAttribute("action");
                    control = new CheckBox { Appearance = Appearance.Button, AutoCheck = false, TextAlign = ContentAlignment.MiddleCenter };
                    control.Click += delegate { CFPlugin.Route(action); };
                }
                control.Name = element.GetAttribute("id");
                control.Text = element.GetAttribute("text");
                control.Bounds = Bounds(element);
                Controls.Add(control);
            }
            advancedlistArray = lists.ToArray();
        }

        private static Rectangle Bounds(XmlElement element)
        {
            int[] b = element.GetAttribute("bounds").Split(',').Select(int.Parse).ToArray();
            return new Rectangle(b[0], b[1], b[2], b[3]);
        }

        public int CF_getAdvancedListID(string name)
        {
            return Array.FindIndex(advancedlistArray, list => list.Name == name);
        }

        public void CF_updateText(string name, string text)
        {
            Control control = Controls[name];
            if (control != null) control.Text = text;
        }

        public void CF_setButtonOn(string name) { ((CheckBox)Controls[name]).Checked = true; }
        public void CF_setButtonOff(string name) { ((CheckBox)Controls[name]).Checked = false; }

        public void CF_systemCommand(CF_Actions action, params string[] args)
        {
            MainForm.CF_systemCommand(action, args);
        }

        public DialogResult CF_systemDisplayDialog(CF_Dialogs type, string text)
        {
            string result, result2;
            object resultObject;
            return CF_systemDisplayDialog(type, text, "", null, out result, out result2, out resultObject, null,
                false, false, false, false, false, false, 0);
        }

        /// <summary>A message box; CFDialog_Input asks for one line of text, given back in result.</summary>
        public DialogResult CF_systemDisplayDialog(CF_Dialogs type, string text, string value, string param,
            out string result, out string result2, out object resultObject, CFListViewItem[] items,
            bool option1, bool option2, bool option3, bool option4, bool option5, bool option6, int number)
        {
            using (Form box = new Form { Name = "CFDialogBox", Text = text, ClientSize = new Size(360, 130) })
            {
                TextBox input = new TextBox { Name = "Input", Text = value, Bounds = new Rectangle(10, 60, 340, 20), Visible = type == CF_Dialogs.CFDialog_Input };
                Button ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(190, 95, 75, 25) };
                Button cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(275, 95, 75, 25), Visible = input.Visible };
                box.Controls.AddRange(new Control[] { new Label { Text = text, Bounds = new Rectangle(10, 10, 340, 45) }, input, ok, cancel });
                box.AcceptButton = ok;
                DialogResult answer = box.ShowDialog();
                result = input.Text;
                result2 = "";
                resultObject = null;
                return answer;
            }
        }
    }

    public class CFDialog : CFBase { }

    public class CFPlugin : CFBase
    {
        /// <summary>The plug-ins by the prefix of their CML actions.</summary>
        internal static Dictionary<string, CFPlugin> Owners = new Dictionary<string, CFPlugin>();

        /// <summary>A skin button's action goes, released, to the plug-in that owns its prefix.</summary>
        internal static void Route(string action)
        {
            CFPlugin owner;
            if (Owners.TryGetValue(action.ToUpper().Replace("CENTRAFUSE.", "").Split('.')[0], out owner))
                owner.CF_pluginCMLCommand(action, new string[0], CF_ButtonState.RELEASED, false);
        }

        public virtual void CF_pluginShow() { Show(); }
        public virtual void CF_pluginHide() { Hide(); }
        public virtual void CF_pluginClose() { Close(); }
        public virtual DialogResult CF_pluginShowSetup() { return DialogResult.Cancel; }
        public virtual void CF_pluginCommand(string command, string param1, string param2) { }
        public virtual string CF_pluginData(string command, string param) { return ""; }
        public virtual bool CF_pluginCMLCommand(string command, string[] strparams, CF_ButtonState state, bool rear) { return false; }
    }

    public static class CFSetupButton { public const int One = 1; }

    /// <summary>Setup pages: slots 1 to 8 filled by CF_setupReadSettings, an Advanced switch, OK and Cancel.</summary>
    public class CFSetup : CFBase
    {
        public CFSetupHandler[] ButtonHandler = new CFSetupHandler[9];
        public string[] ButtonText = new string[9];
        public string[] ButtonValue = new string[9];
        private readonly CheckBox advanced = new CheckBox { Name = "Advanced", Text = "Advanced", Bounds = new Rectangle(10, 370, 100, 25) };

        public virtual void CF_setupReadSettings(int currentpage, bool advanced) { }

        public void CF_initSetup(int pages, int advancedPages)
        {
            ClientSize = new Size(400, 410);
            Controls.Add(new Label { Name = "TITLE", Bounds = new Rectangle(10, 10, 380, 25) });
            for (int slot = 1; slot <= 8; slot++)
            {
                int index = slot;
                Button button = new Button { Name = "Slot" + slot, Bounds = new Rectangle(10, 5 + slot * 40, 380, 35) };
                button.Click += delegate { OnSlotClick(index); };
                Controls.Add(button);
            }
            Controls.Add(new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(230, 370, 75, 25) });
            Controls.Add(new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(315, 370, 75, 25) });
            advanced.CheckedChanged += delegate { ReadPage(); };
            Controls.Add(advanced);
            ReadPage();
        }

        private void ReadPage()
        {
            ButtonHandler = new CFSetupHandler[9];
            ButtonText = new string[9];
            ButtonValue = new string[9];
            CF_setupReadSettings(1, advanced.Checked);
            ShowSlots();
        }

        private void ShowSlots()
        {
            for (int slot = 1; slot <= 8; slot++)
            {
                Controls["Slot" + slot].Visible = ButtonText[slot] != null;
                Controls["Slot" + slot].Text = ButtonText[slot] + ": " + ButtonValue[slot];
            }
        }

        /// <summary>The handler gets the slot's index, or a True/False value flipped.</summary>
        private void OnSlotClick(int slot)
        {
            object value = slot;
            bool flag;
            if (bool.TryParse(ButtonValue[slot], out flag)) value = ButtonValue[slot] = (!flag).ToString();
            if (ButtonHandler[slot] != null) ButtonHandler[slot](ref value);
            ShowSlots();
        }
    }
}
