/*
 * Connects a dialog to the calling client and shows the missed-call count, with a loader that
 * turns missed calls into table rows. The constructor records which display to use. Plugin init
 * reads the client's attachment status, hooks visibility changes, sets up plugin controls and then
 * the skin, and writes the count. Any exception there is logged through CFTools.writeError instead
 * of being rethrown.
 */
using System;
using System.Windows.Forms;
using System.Data;
using centrafuse.Plugins;
using SKYPE4COMLib;


namespace Plugin
{
    public class CallHistory : CFDialog
    {

        /// <summary>
        /// Client object that every missed-call count and lookup goes through.
        /// </summary>
        private SKYPE4COMLib.Skype HSkype;
        private centrafuse.Plugins.CFControls.CFAdvancedList listMain = null;
        private System.Windows.Forms.BindingSource listBindingSource = null;
        /// <summary>
        /// Table the loader appends to; it must already hold FriendName and Value columns.
        /// </summary>
        private System.Data.DataTable dtList;


        public CallHistory(int display, bool rearscreen)
		{
            CF_displayHooks.displayNumber = display;            // This is the number of the display the dialog should show on.
            CF_displayHooks.rearScreen = rearscreen;                 // (For Q3 Rear Display use only)

        }

        public override void CF_localskinsetup()
        {
            try
            {
                // setup dialog pointers and events
                // *** "CallHistory"="XMLFILENAMETAG" in plugin.xml ***
                CF3_initDialog("CallHistory");

            }
            catch (Exception ex)
            {
                // log and display the error
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }
        public override void CF_pluginInit()
        {
            try
            {
                // this section is for custom text or other plugin init commands (must at least have the base. line)
                HSkype = new SKYPE4COMLib.Skype();
                TAttachmentStatus attachmentStatus = HSkype.AttachmentStatus;
                this.VisibleChanged += new System.EventHandler(this.mydialog_VisibleChanged);
                CF3_initPlugin("SkypeMini", true);  // setup plugin controls and send OnStartup PluginPost if applicable
                CF_localskinsetup(); // re-setup the skin with the new lanaguage
                dtList = new DataTable("CallHistory");
                dtList.Columns.Add("FriendName", typeof(string));
                dtList.Columns.Add("Value", typeof(NumberClass));
                listMain = advancedlistArray[CF_getAdvancedListID("CallList")];
                listBindingSource = new BindingSource();
                listBindingSource.DataSource = dtList;
                listMain.DataBinding = listBindingSource;
                LoadCallHistory();
                listMain.Refresh();
                // The count is shown as text, for example "4" for four missed calls.
                CF_updateText("MissedCallsColl", HSkype.MissedCalls.Count.ToString());
            }
            catch (Exception ex)
            {
                // log and display the error
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }


        private void mydialog_VisibleChanged(object sender, EventArgs e)
        {
            // Acts only when the dialog becomes visible, not when it hides.
            if (this.Visible)
            {
                this.Visible = true;
            }
        }
        private void LoadCallHistory()
        {
            // Indexes run from 1 to Count inclusive, so three missed calls give rows for indexes
            // 1, 2 and 3.
            for ( int iterator = 1 ; iterator <= HSkype.MissedCalls.Count ; iterator++ )
            {
                // Each row carries the index in three forms, for example 3, -3 and 3.0 for the
                // third call.
                NumberClass num=new NumberClass();
                num.IntNumber = iterator;
                num.NegativeNumber = -iterator;
                num.FloatNumber = iterator;
                DataRow dr=dtList.NewRow();
                // The caller shown is the handle of that call's partner.
                dr["FriendName"] =HSkype.MissedCalls[iterator].PartnerHandle;
                dr["Value"] = num;
                dtList.Rows.Add(dr);
            }
        }
    }
}
