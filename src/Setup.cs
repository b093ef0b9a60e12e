/*
 * Builds this add-on's setup pages. The constructor stores the main form and the config and
 * language readers, initialises the setup, and sets the title and refresh-interval text.
 * CF_setupReadSettings fills the ButtonHandler, ButtonText and ButtonValue slots for page 1, with
 * different entries in advanced and normal mode. A handler receives the clicked button's slot
 * index as value. SetDisplayName edits the name through an input dialog and saves it to the
 * language file, and SetLogEvents writes to the config.
 */
using System;
using System.Windows.Forms;
using centrafuse.Plugins;


namespace Plugin
{
    public class Setup : CFSetup
    {
        private string PluginPathLanguages = Plugin.PluginPath + @"Languages\";
        private string LanguageControlSection = "/APPLANG/" + Plugin.PluginXmlElement + "/";

        /// <summary>
        /// Setup application constructor
        /// </summary>
        public Setup(ICFMain mForm, ConfigReader config, LanguageReader lang)
        {
            // These are assigned before the ReadField calls below, because those calls read
            // through pluginLang.
            MainForm = mForm;
            pluginConfig = config;
            pluginLang = lang;
            CF_initSetup(1, 1);

            CF_updateText("TITLE", pluginLang.ReadField("/APPLANG/SETUP/TITLE"));
            CF_updateText("TIMEPAGEREFRESH", pluginLang.ReadField("/APPCONFIG/TIMEPAGEREFRESH"));

        }

        /// <summary>
        /// Fills the setup buttons for the current page
        /// </summary>
        /// <param name="currentpage"></param>
        /// <param name="advanced"></param>
        public override void CF_setupReadSettings(int currentpage, bool advanced)
        {
            try
            {
                // Each post-increment on ButtonValue moves to the next slot, so one button's
                // handler, text and value share an index.
                int buttonCounter = CFSetupButton.One;
                if (advanced)
                {
                    //General Advanced Options - Page 1
                    if (currentpage == 1)
                    {
                        ButtonHandler[buttonCounter] = new CFSetupHandler(SetDisplayName);
                        ButtonText[buttonCounter] = pluginLang.ReadField("APPLANG/SKYPEMINI/DISPLAYNAME");
                        ButtonValue[buttonCounter++] = pluginLang.ReadField("APPLANG/" + Plugin.PluginXmlElement + "/DISPLAYNAME");

                        // Jumps to slot 4, so log events sits at a fixed position instead of the
                        // next free slot.
                        buttonCounter = 4;
                        ButtonHandler[buttonCounter] = new CFSetupHandler(SetLogEvents);
                        ButtonText[buttonCounter] = pluginLang.ReadField("/APPLANG/SETUP/LOGEVENTS");
                        ButtonValue[buttonCounter++] = pluginConfig.ReadField("/APPCONFIG/LOGEVENTS");

                    }
                }
                else
                {
                    //General Options - Page 1
                    if (currentpage == 1)
                    {
                        ButtonHandler[buttonCounter] = new CFSetupHandler(SetDisplayName);
                        ButtonText[buttonCounter] = pluginLang.ReadField("APPLANG/SETUP/TITLE");
                        ButtonValue[buttonCounter++] = pluginLang.ReadField("APPLANG/SKYPEMINI/DISPLAYNAME");

                        // This slot gets text and a value but no handler, so the refresh interval
                        // is shown for viewing only.
                        ButtonText[buttonCounter] = pluginLang.ReadField("APPLANG/SETUP/TIMEPAGEREFRESH"); ;
                        ButtonValue[buttonCounter++] = pluginConfig.ReadField("APPCONFIG/TIMEPAGEREFRESH");
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its message and stack trace instead of being
                // rethrown, so slots filled before the failure stay on the page.
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Set display name to use
        /// </summary>
        /// <param name="value"></param>
        private void SetDisplayName(ref object value)
        {
            try
            {
                object returnLang;
                string lName;
                string lAuthor;

                // Casting value to int assumes it holds the clicked slot's index. The dialog opens
                // with that slot's current value, and only OK commits the text returned in lName.
                if (CF_systemDisplayDialog(CF_Dialogs.CFDialog_Input, pluginLang.ReadField("/APPLANG/SKYPEMINI/DISPLAYNAME"), ButtonValue[(int)value], (string)null, out lName, out lAuthor, out returnLang, (centrafuse.Plugins.CFControls.CFListViewItem[])null, true, true, true, true, false, false, 1) == DialogResult.OK)
                {
                    // Writes under the add-on's own language element, so the new name persists.
                    // Updating the slot shows it without re-reading settings.
                    string LanguageField = "/APPLANG/" + Plugin.PluginXmlElement + "/DISPLAYNAME";
                    pluginLang.WriteField(LanguageField, lName);
                    ButtonValue[(int)value] = lName;
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        private void SetLogEvents(ref object value)
        {
            // Stores the value's text under LOGEVENTS. Unlike SetDisplayName, it leaves
            // ButtonValue unchanged.
            pluginConfig.WriteField("/APPCONFIG/LOGEVENTS", value.ToString());
        }


    }
}
