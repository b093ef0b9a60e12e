/*
 * Connects the Centrafuse front end to the telephony client through Skype4COM. When the plugin is
 * shown it attaches to the client, sets the account online and fills a contact list bound to the
 * skin's "ListPanel" list. Released CML buttons go through CF_pluginCMLCommand to the call,
 * hang-up, hold, record, paging and online-only actions. Each list rebuild creates a fresh
 * DataTable and BindingSource, binds them, and fills rows in LoadSkypeContacts from the 1-based
 * Friends collection, so FriendsCount must be set first. Timer callbacks recount presence and
 * refresh the call duration, while CallStatus and VMStatus react to client events by updating
 * buttons, messages and counters.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Timers;

using centrafuse.Plugins;
using centrafuse.Plugins.CFControls;
using CFControlsExtender;
using CFControlsExtender.Listview;

using DialogType = centrafuse.Plugins.CF_Dialogs;

namespace Plugin
{
    public class Plugin : CFPlugin
    {
        //Название плагина
        static public string PluginName = "SkypeMini";

        public static string PluginXmlElement = "SKYPEMINI";
        public static string LogFile = "basicplugin.log";
        /// <summary>
        /// Relative folder such as "plugins\\SkypeMini\\"; the skin, language and icon paths below
        /// are built by appending to it.
        /// </summary>
        public static string PluginPath = "plugins\\" + PluginName + "\\";
        /// <summary>
        /// WriteLog appends here only when the LOGEVENTS config field parses to true.
        /// </summary>
        public static string LogFilePath = CFTools.AppDataPath + "\\Plugins\\" + PluginName + "\\" + LogFile;
        private string PluginPathSkins = PluginPath + "Skins\\";
        private string PluginPathLanguages = PluginPath + "Languages\\";
        private string PluginPathIcons = PluginPath + "Icons\\";

        //Подключение отдельных dll
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hwnd, int cmd);
        //Моё
        public System.Timers.Timer ACTimer;
        public System.Timers.Timer CheckFriendsStatus;
        /// <summary>
        /// CallStatus enables this when a call goes in progress and disables it when a call
        /// finishes or is cancelled; CallStatusTime has the ElapsedEventArgs signature that matches
        /// it.
        /// </summary>
        public System.Timers.Timer CallTimer;
        private SKYPE4COMLib.Skype Skype;
        /// <summary>
        /// Set by PlaceCall in CallTo.
        /// </summary>
        public SKYPE4COMLib.Call Call = null;
        /// <summary>
        /// Last call status that CallStatus received.
        /// </summary>
        public SKYPE4COMLib.TCallStatus MyStatus { get; set; }
        public SKYPE4COMLib.TVoicemailStatus MyVMStatus { get; set; }
        public SKYPE4COMLib.TAttachmentStatus AttachStatus { get; set; }
        public SKYPE4COMLib.TConnectionStatus ConnectStatus { get; set; }
        private System.Collections.ArrayList ActiveCalls = new System.Collections.ArrayList();
        public CFDialog MySettings;
        public CFDialog MyCallHistory;
        public bool IsHold = false;
        /// <summary>
        /// Id of the first active call, captured when a call reaches clsInProgress; CallHold looks
        /// the call up by this id rather than by ActiveCalls[1].
        /// </summary>
        public int CallId = 0;
        /// <summary>
        /// When true, LoadSkypeContacts leaves out friends whose status is olsOffline;
        /// OnlyOnlineUsers toggles it.
        /// </summary>
        public bool ViewOnlyOU = false;
        /// <summary>
        /// Upper bound of the 1-based friend loops in CheckFrdsStatus and LoadSkypeContacts.
        /// </summary>
        public int FriendsCount = 0;
        /// <summary>
        /// The three presence counts hold the last totals seen by CheckFrdsStatus, which compares
        /// new counts against them to decide whether to rebuild the list.
        /// </summary>
        public int FriendsOnline = 0;
        public int FriendsAway = 0;
        public int FriendsWork = 0;
        /// <summary>
        /// Set when recording starts and cleared by CallStatus on finish or cancel; while it is
        /// true, CallRecord refuses to start again.
        /// </summary>
        private bool CallIsRec = false;
        //Должно быть самым последним моим
        #region Мой список.
        // List we are sending to.
        private CFAdvancedList listMain = null;

        // Binding source between the list and the datatable.
        private BindingSource listBindingSource;

        // Datatable being populated and feeding the listbindingsource.
        private DataTable dtList;

        // Used for demo pages.
        private int pagingCount;

        // Used to delay updates
        private CFListView.PagingDirection pagingDirection = CFListView.PagingDirection.forward;
        #endregion

        #region CentrafuseMain.
        #region Обновление статуса контаков.
        /// <summary>
        /// Recounts presence and rebuilds the list only when at least one of the three totals
        /// changes. For example, if one friend goes from online to away, online drops from 5 to 4
        /// and away rises from 2 to 3, so CheckFriends runs. Changes that leave all three totals
        /// equal, such as one friend going online-to-away while another goes away-to-online, or a
        /// changed mood text, do not cause a rebuild.
        /// </summary>
        private void CheckFrdsStatus(object source, ElapsedEventArgs e)
        {
            // Re-reading the count here also sets the bound that LoadSkypeContacts uses when
            // CheckFriends runs below.
            FriendsCount = Skype.Friends.Count;
            int online = 0;
            int away = 0;
            int work = 0;
            // Skype4COM collections are indexed from 1, so the loop runs from 1 to Count
            // inclusive.
            for (int x = 1; x <= FriendsCount; x++)
            {
                // Statuses other than these three, offline among them, are not counted in any
                // total.
                if (Skype.Friends[x].OnlineStatus == SKYPE4COMLib.TOnlineStatus.olsOnline) { ++online; }
                else if (Skype.Friends[x].OnlineStatus == SKYPE4COMLib.TOnlineStatus.olsAway) { ++away; }
                else if (Skype.Friends[x].OnlineStatus == SKYPE4COMLib.TOnlineStatus.olsDoNotDisturb) { ++work; }
            }

            // Stores the new totals before rebuilding, so the next tick compares against what is
            // now shown.
            if (FriendsOnline != online || FriendsAway != away || FriendsWork != work)
            {
                FriendsOnline = online;
                FriendsAway = away;
                FriendsWork = work;
                CheckFriends();
            }
        }
        #endregion
        #region Обновление контаков.
        /// <summary>
        /// Rebuilds the contact table from scratch, binds it to the list, and then updates the
        /// friend, missed-call and voicemail counters. CF_pluginShow and RefreshFriends build the
        /// table the same way.
        /// </summary>
        private void CheckFriends()
        {
            // Create the binding source and datatable
            listBindingSource = new BindingSource();
            // A new table on each rebuild drops the previous rows, so any row indexes held from
            // the old list no longer apply.
            dtList = new DataTable("Demo");

            #region Создаем класс-пример - "NumberClass".
            // Create some column definitions
            //Столбцы для выбора (обязательны).
            dtList.Columns.Add("FriendName", typeof(string));
            // GetSelectedFriendLogin reads this column by name to get the handle to call, so its
            // name must stay in step with that lookup.
            dtList.Columns.Add("FriendLogin", typeof(string));
            // Filled with the friend's mood text; FriendStatus below holds a localized presence
            // label.
            dtList.Columns.Add("FriendText", typeof(string));
            dtList.Columns.Add("FriendStatus", typeof(string));
            //Залезем в класс-пример.
            dtList.Columns.Add("Value", typeof(NumberClass));
            #endregion
            //Имя листа из парафайл.
            listMain = advancedlistArray[CF_getAdvancedListID("ListPanel")];//:)
            // If the skin has no list named ListPanel, nothing is bound or filled, but the
            // counters below are still updated.
            if (listMain != null)
            {
                listMain.LinkedItemClick -= new EventHandler<LinkedItemArgs>(OnLinkedItemClick);
                listMain.LinkedItemClick += new EventHandler<LinkedItemArgs>(OnLinkedItemClick);
                // Attach the binding source to the datatable view and the listcontrol

                listBindingSource.DataSource = dtList.DefaultView.Table;
                // Binding happens before LoadSkypeContacts adds rows, so the rows reach the list
                // through the binding source and Refresh redraws it.
                listMain.DataBinding = listBindingSource;
                LoadSkypeContacts();
                listMain.Refresh();

                CF_updateText("FriendCount", Convert.ToString(FriendsCount));
            }
            CF_updateText("FriendCount", Convert.ToString(FriendsCount));

            // Both branches show the count of missed calls; a count of 0 is shown as "0".
            if (Skype.MissedCalls.Count == 0)
            {
                CF_updateText("CallMissed", Convert.ToString(0));
            }
            else
            {
                CF_updateText("CallMissed", Convert.ToString(Skype.MissedCalls.Count));
            }

            // Same pattern for missed voicemails, showing "0" when there are none.
            if (Skype.MissedVoicemails.Count > 0)
            {
                CF_updateText("VoiceMail", Convert.ToString(Skype.MissedVoicemails.Count));
            }
            else
            {
                CF_updateText("VoiceMail", Convert.ToString(0));
            }
        }
        #endregion
        #region CF skin
        // Запускается при загрузке плагина: подключает клиента, таймеры и события.
        public override void CF_pluginInit()
        {
            CF3_initPlugin(PluginName, true);
            CF_localskinsetup();
            Skype = new SKYPE4COMLib.Skype();
            Skype.CallStatus += CallStatus;
            Skype.VoicemailStatus += VMStatus;
            CheckFriendsStatus = new System.Timers.Timer(Convert.ToDouble(pluginConfig.ReadField("/APPCONFIG/TIMEPAGEREFRESH")));
            CheckFriendsStatus.SynchronizingObject = this;
            CheckFriendsStatus.Elapsed += new ElapsedEventHandler(CheckFrdsStatus);
            CheckFriendsStatus.Enabled = true;
            CallTimer = new System.Timers.Timer(1000);
            CallTimer.SynchronizingObject = this;
            CallTimer.Elapsed += new ElapsedEventHandler(CallStatusTime);
            this.KeyDown += new KeyEventHandler(Plugin_KeyDown);
            listMain = advancedlistArray[CF_getAdvancedListID("ListPanel")];
            listMain.DoubleClick += new EventHandler(OnListDoubleClick);
            listMain.Click += new EventHandler(OnListClick);
            LoadSettings();
        }

        // Запускается при первоначальной загрузке плагина. 
        // Можно определить размеры кнопок, изменить кнопки, 
        // используя активные системные шрифты, и т.д..
        public override void CF_localskinsetup()
        {
            WriteLog("CF_localskinsetup");
            // Loads the skin section named SkypeMini for this plugin.
            base.CF3_initSection("SkypeMini");
        }

        // Запускается при закрытии плагина. 
        public override void CF_pluginClose()
        {
            base.CF_pluginClose();
        }

        // Запускается когда пользователь выбрал плагин для отображения.
        public override void CF_pluginShow()
        {
            // When not attached, it requests attachment and waits one second. If silent mode is
            // off, it switches silent mode on and calls CF_pluginShow again, which repeats this
            // check and does the rest. On that second pass SilentMode is already true, so the
            // nesting goes only one level deep.
            if (Skype.AttachmentStatus != SKYPE4COMLib.TAttachmentStatus.apiAttachSuccess)// Attach skype API
            {
                // The false argument asks Attach not to wait for completion, so the one-second
                // sleep gives the client time before AttachmentStatus is read again.
                Skype.Attach(Skype.Protocol, false);
                System.Threading.Thread.Sleep(1000);
                if (!Skype.SilentMode)
                {
                    Skype.SilentMode = true;
                    CF_pluginShow();
                    return;
                }
            }
            // Only a successful attachment fills the list and shows the plugin; otherwise the else
            // branch posts a status message and hides it.
            if (Skype.AttachmentStatus == SKYPE4COMLib.TAttachmentStatus.apiAttachSuccess)
            {
                if (Skype.CurrentUserStatus == SKYPE4COMLib.TUserStatus.cusOffline)
                {
                    // An offline account is switched online before its friends are listed.
                    Skype.ChangeUserStatus(SKYPE4COMLib.TUserStatus.cusOnline);
                }

                #region Заполнение списка.
                // Must be set before LoadSkypeContacts, which loops from 1 to FriendsCount.
                FriendsCount = Skype.Friends.Count;

                // Создаем класс-свзязь.
                listBindingSource = new BindingSource();

                //Создаем новую таблицу данных.
                dtList = new DataTable("Demo");

                #region Создаем класс-пример - "NumberClass".
                //Столбцы для выбора (обязательны).
                dtList.Columns.Add("FriendName", typeof(string));
                dtList.Columns.Add("FriendLogin", typeof(string));
                dtList.Columns.Add("FriendText", typeof(string));
                dtList.Columns.Add("FriendStatus", typeof(string));
                //Залезем в класс-пример.
                dtList.Columns.Add("Value", typeof(NumberClass));
                #endregion
                //Имя листа из парафайл.
                listMain = advancedlistArray[CF_getAdvancedListID("ListPanel")];//:)
                // If the skin has no ListPanel list, the counters are still updated and the plugin
                // is still shown, but with no contacts.
                if (listMain != null)
                {
                    listMain.LinkedItemClick -= new EventHandler<LinkedItemArgs>(OnLinkedItemClick);
                    listMain.LinkedItemClick += new EventHandler<LinkedItemArgs>(OnLinkedItemClick);
                    // Аналогия с ком-портами.

                    listBindingSource.DataSource = dtList.DefaultView.Table;
                    listMain.DataBinding = listBindingSource;
                    LoadSkypeContacts();
                    listMain.Refresh();
                }
                #endregion

                CF_updateText("FriendCount", Convert.ToString(FriendsCount));

                if (Skype.MissedCalls.Count == 0)
                {
                    CF_updateText("CallMissed", Convert.ToString(0));
                }
                else
                {
                    CF_updateText("CallMissed", Convert.ToString(Skype.MissedCalls.Count));
                }

                if (Skype.MissedVoicemails.Count > 0)
                {
                    CF_updateText("VoiceMail", Convert.ToString(Skype.MissedVoicemails.Count));
                }
                else
                {
                    CF_updateText("VoiceMail", Convert.ToString(0));
                }

                // The base show runs only on the attached path, so the screen never appears when
                // the client could not be reached.
                base.CF_pluginShow();
            }
            else
            {
                // An auto-hiding status message replaces the screen, and the plugin hides itself
                // at once.
                CF_systemCommand(CF_Actions.STATUS, "Ждем полной загрузки SKYPE!", "AUTOHIDE");
                CF_pluginHide();
            }
        }

        // Запускается когда происходит переход на другой источник. 
        // Может быть использовано для паузы или остановки всех 
        // текущих действий/процессов. 
        public override void CF_pluginHide()
        {
            base.CF_pluginHide();
        }


        // Запускается когда в сервисах Центрафуза открывается диалоговое 
        // окошко настроек.
        // Этот код создает окошко настроек, проверяет результат и 
        // производит необходимые операции.
        public override DialogResult CF_pluginShowSetup()
        {
            WriteLog("CF_pluginShowSetup");
            // Stays Cancel if creating or showing the dialog throws, because the catch only logs
            // the error.
            DialogResult result = DialogResult.Cancel;

            try
            {
                Setup setup = new Setup(this.MainForm, pluginConfig, pluginLang);
                result = setup.ShowDialog();

                // Only OK reloads settings; any other result leaves the current display name
                // unchanged.
                if (result == DialogResult.OK)
                {
                    LoadSettings(); // Проверяем, что отправлять какие настройки мы будем.
                }
                // Close and null run only if ShowDialog returned normally; an exception skips them
                // and goes straight to the catch.
                setup.Close();
                setup = null;
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.ToString());
            }
            return result;
        }
        #endregion
        #region Дополнение.
        private void Show_Settings()
        {
            return;
        }
        private void Show_CallHistory()
        {
            MyCallHistory = new CallHistory(CF_displayHooks.displayNumber, CF_displayHooks.rearScreen);
            MyCallHistory.CF_pluginInit();
            MyCallHistory.Show();
        }
        #endregion

        #region Command handling.
        // Запускается, когда плагин получает команду. 
        // Используется редко, но может быть полезно в качестве решения 
        // внутрифреймовых ошибок.
        public override void CF_pluginCommand(string command, string param1, string param2)
        {
            // Commands are only logged; nothing else is done with them.
            WriteLog("CF_pluginCommand: " + command + " " + param1 + ", " + param2);
        }

        // Запускается когда система вызывает плагин для данных.
        // name и path - строки данных. name будет 
        // идентификатором данных, который можно использовать для различения запросов.
        // Этот пример использует его как имя переменной.
        public override string CF_pluginData(string command, string param)
        {
            WriteLog("CF_pluginData: " + command + " " + param);
            // Every data request gets an empty string back.
            return "";
        }

        // Запускается при нажатии кнопок CML. Такие кнопки могут называться так:
        // centrafuse.skypemmini.showlceil или просто skypemmini.showlceil.
        // command содержит рабочую часть из такой цепочки. В приведенных примерах
        // это будет showlceil.
        public override bool CF_pluginCMLCommand(string command, string[] strparams, CF_ButtonState state, bool rear)
        {

            // Pressed and other non-released states return false at once. This means the later
            // state >= RELEASED checks all see RELEASED and always pass.
            if (state != centrafuse.Plugins.CF_ButtonState.RELEASED)
            {
                return false;
            }

            CFTools.writeLog(Plugin.PluginName, "CF_pluginCMLCommand", "action = " + command + ", state = " + state);
            // Upper-cases the command and strips the prefix, so "centrafuse.skypemini.callto" and
            // "skypemini.callto" both become "SKYPEMINI.CALLTO" and reach the same case.
            command = command.ToUpper().Replace("CENTRAFUSE.", "");// Для работы плагина из дефолтной темы.
            bool result = false;
            // Each case sets result after its action, so if the action throws, the empty catch
            // leaves result false and no error is reported.
            try
            {
                // A command matching no case leaves result false, which tells the caller it was
                // not handled.
                switch (command.ToUpper())
                {
                    case "SKYPEMINI.PAGEDOWN":
                        if (state >= CF_ButtonState.RELEASED)
                        { OnPageDownClick(); }
                        result = true;
                        break;
                    case "SKYPEMINI.PAGEUP":
                        if (state >= CF_ButtonState.RELEASED)
                        { OnPageUpClick(); }
                        result = true;
                        break;
                    // Hands control back to the source selection through a system command.
                    case "SKYPEMINI.CLOSE":
                        if (state >= CF_ButtonState.RELEASED)
                        { CF_systemCommand(CF_Actions.SOURCE); }
                        result = true;
                        break;
                    // Calls the friend selected in the list; CallTo refuses while another call is
                    // active.
                    case "SKYPEMINI.CALLTO":
                        if (state >= CF_ButtonState.RELEASED)
                        { CallTo(); }
                        result = true;
                        break;
                    case "SKYPEMINI.CALLEND":
                        if (state >= CF_ButtonState.RELEASED)
                        { EndCall(); }
                        result = true;
                        break;
                    case "SKYPEMINI.CALLHOLD":
                        if (state >= CF_ButtonState.RELEASED)
                        { CallHold(); }
                        result = true;
                        break;
                    // Toggles whether offline friends are listed, then rebuilds the list.
                    case "SKYPEMINI.ONLYONLINEUSERS":
                        if (state >= CF_ButtonState.RELEASED)
                        { OnlyOnlineUsers(); }
                        result = true;
                        break;
                    case "SKYPEMINI.CALLRECORD":
                        if (state >= CF_ButtonState.RELEASED)
                        { CallRecord(); }
                        result = true;
                        break;
                    case "SKYPEMINI.SHOW_CALLHISTORY":
                        if (state >= CF_ButtonState.RELEASED)
                        { Show_CallHistory(); }
                        result = true;
                        break;
                    case "SKYPEMINI.HIDE_CALLHISTORY":
                        if (state >= CF_ButtonState.RELEASED)
                        { MyCallHistory.Close(); }
                        result = true;
                        break;
                }
            }
            catch
            {
            }
            return result;
        }
        #endregion
        #region Доп. функции.
        #region Синхронизация конфига.
        /// <summary>
        /// Reads the plugin's display name from the language file and logs the new value.
        /// </summary>
        private void LoadSettings()
        {

            #region Загрузка имени.
            CF_params.displayName = pluginLang.ReadField("/APPLANG/SKYPEMINI/DISPLAYNAME");
            CFTools.writeLog(Plugin.PluginName, "New display name = " + CF_params.displayName);
            #endregion
        }
        #endregion
        #region Запись в лог.
        /// <summary>
        /// If LOGEVENTS is missing or is neither "true" nor "false", bool.Parse throws and the
        /// empty catch drops the message.
        /// </summary>
        private void WriteLog(string msg)
        {
            try
            {
                bool debug = bool.Parse(pluginConfig.ReadField("/APPCONFIG/LOGEVENTS"));
                if (debug == true)
                {
                    CFTools.writeModuleLog(msg, LogFilePath);
                }
            }
            catch { }
        }
        #endregion
        #region Таймер разговора.
        /// <summary>
        /// Shows how long the first active call has run since its Timestamp. The parts are joined
        /// without padding, so 1 h 5 min 7 s shows as "1:5:7". Because TimeSpan.Hours runs from 0
        /// to 23, whole days are not shown.
        /// </summary>
        private void CallStatusTime(object source, ElapsedEventArgs e)
        {
            if (Skype.ActiveCalls.Count > 0)
            {
                // ActiveCalls[1] is the first call, since the collection is 1-based.
                TimeSpan dif = DateTime.Now - Skype.get_Call(Skype.ActiveCalls[1].Id).Timestamp;
                CF_updateText("CallTime", dif.Hours + ":" + dif.Minutes + ":" + dif.Seconds);
            }
        }
        #endregion
        #region Исходящий звонок.
        /// <summary>
        /// Places a call to the FriendLogin of the selected row only when no call is active;
        /// otherwise it posts an auto-hiding status message instead.
        /// </summary>
        public void CallTo()
        {
            if (Skype.ActiveCalls.Count == 0)
            {
                Call = Skype.PlaceCall(GetSelectedFriendLogin(), "", "", "");
                // Minimizes the client window after dialing, as the status handlers also do after
                // each event.
                Skype.Client.Minimize();
            }
            else
            {
                CF_systemCommand(CF_Actions.STATUS, "Завершите предыдущий звонок!", "AUTOHIDE");
            }
        }
        #endregion
        #region Обновление страницы.
        /// <summary>
        /// Rebuilds the list like CheckFriends but does not touch the counters, and reuses the
        /// current FriendsCount without re-reading it.
        /// </summary>
        private void RefreshFriends()
        {
            listBindingSource = new BindingSource();
            dtList = new DataTable("Demo");

            #region Создаем класс-пример - "NumberClass".
            // Create some column definitions
            //Столбцы для выбора (обязательны).
            dtList.Columns.Add("FriendName", typeof(string));
            dtList.Columns.Add("FriendLogin", typeof(string));
            dtList.Columns.Add("FriendText", typeof(string));
            dtList.Columns.Add("FriendStatus", typeof(string));
            //Залезем в класс-пример.
            dtList.Columns.Add("Value", typeof(NumberClass));
            #endregion
            //Имя листа из парафайл.
            listMain = advancedlistArray[CF_getAdvancedListID("ListPanel")];//:)
            if (listMain != null)
            {
                listMain.LinkedItemClick -= new EventHandler<LinkedItemArgs>(OnLinkedItemClick);
                listMain.LinkedItemClick += new EventHandler<LinkedItemArgs>(OnLinkedItemClick);
                // Attach the binding source to the datatable view and the listcontrol

                listBindingSource.DataSource = dtList.DefaultView.Table;
                listMain.DataBinding = listBindingSource;
                LoadSkypeContacts();
                listMain.Refresh();
            }
        }
        #endregion
        #region Только онлайн контакты.
        /// <summary>
        /// Flips the online-only flag, sets the button to match the new value, and rebuilds the
        /// list so the filter applies at once.
        /// </summary>
        public void OnlyOnlineUsers()
        {
            if (ViewOnlyOU == true)
            {
                ViewOnlyOU = false;
                CF_setButtonOff("OnlyOnlineUsers");
                RefreshFriends();
            }
            else
            {
                ViewOnlyOU = true;
                CF_setButtonOn("OnlyOnlineUsers");
                RefreshFriends();
            }
        }
        #endregion
        #region Завершение вызова.
        /// <summary>
        /// Finishes the first active call; with no active call, it only shows a status message.
        /// </summary>
        public void EndCall()
        {
            if (Skype.ActiveCalls.Count > 0)
            {
                Skype.get_Call(Skype.ActiveCalls[1].Id).Finish();
                Skype.Client.Minimize();
            }
            else
            {
                CF_systemCommand(CF_Actions.STATUS, "Активный звонки отсутствуют!", "AUTOHIDE");
            }
        }
        #endregion
        #region Удержание вызова.
        /// <summary>
        /// Toggles the call found by CallId: a held call is resumed, and an in-progress call is put
        /// on hold, each with its button and message updated. Any other status changes nothing.
        /// CallId comes from the last clsInProgress event, so it is only meaningful once a call has
        /// reached that state.
        /// </summary>
        public void CallHold()
        {
            if (Skype.ActiveCalls.Count > 0)
            {
                if (Skype.get_Call(CallId).Status == SKYPE4COMLib.TCallStatus.clsOnHold)
                {
                    Skype.get_Call(CallId).Resume();
                    CF_setButtonOff("CallHold");
                    CF_systemCommand(CF_Actions.STATUS, "Снятие удержания звонка!", "AUTOHIDE");
                }
                else if (Skype.get_Call(CallId).Status == SKYPE4COMLib.TCallStatus.clsInProgress)
                {
                    Skype.get_Call(CallId).Hold();
                    CF_setButtonOn("CallHold");
                    CF_systemCommand(CF_Actions.STATUS, "Звонок удержан!", "AUTOHIDE");
                }
            }
            else
            {
                CF_systemCommand(CF_Actions.STATUS, "Звонок не активен!", "AUTOHIDE");
            }
            return;
        }
        #endregion
        #region Запись телефонного звонка.
        /// <summary>
        /// Starts recording by sending the first active call's microphone capture and its output to
        /// WAV files. The file names use that call's Id, so id 42 gives C:\SkypeRecords\Microphone42.wav
        /// and Output42.wav. Any exception is swallowed without a message.
        /// </summary>
        private void CallRecord()
        {
            try
            {
                // A second request during a recording only shows a message; the flag clears when
                // CallStatus sees the call finish or be cancelled.
                if (CallIsRec == true)
                {
                    CF_systemCommand(CF_Actions.STATUS, "Запись звонка уже идет.", "AUTOHIDE");
                    return;
                }
                // Recording is only set up while the call is in progress; held or ringing calls
                // get a status message instead.
                if (Skype.get_Call(Skype.ActiveCalls[1].Id).Status == SKYPE4COMLib.TCallStatus.clsInProgress)
                {
                    CF_systemCommand(CF_Actions.STATUS, "Запись звонка вкл.", "AUTOHIDE");
                    Skype.get_Call(Skype.ActiveCalls[1].Id).set_CaptureMicDevice(SKYPE4COMLib.TCallIoDeviceType.callIoDeviceTypeFile, "C:\\SkypeRecords\\Microphone" + Skype.ActiveCalls[1].Id.ToString() + ".wav");
                    Skype.get_Call(Skype.ActiveCalls[1].Id).set_OutputDevice(SKYPE4COMLib.TCallIoDeviceType.callIoDeviceTypeFile, "C:\\SkypeRecords\\Output" + Skype.ActiveCalls[1].Id.ToString() + ".wav");
                    CF_setButtonOn("CallRecord");
                    CallIsRec = true;
                }
                else
                {
                    CF_systemCommand(CF_Actions.STATUS, "Звонок не активен.", "AUTOHIDE");
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Page up - страница вверх.
        /// <summary>
        /// Pages the contact list back by one page.
        /// </summary>
        private void OnPageUpClick()
        {
            listMain.PageUp();
        }
        #endregion
        #region Page down - страница вниз.
        /// <summary>
        /// Pages the contact list forward by one page.
        /// </summary>
        private void OnPageDownClick()
        {
            listMain.PageDown();
        }
        #endregion
        #region Статус Skype.
        /// <summary>
        /// Reacts to each call status change by updating the button states, an auto-hiding status
        /// message read from the language file, and the counters. Finished or cancelled calls clear
        /// the recording flag and stop the duration timer. In-progress calls store CallId, start
        /// the timer and show the partner handle. Whatever the status, the client window is
        /// minimized at the end.
        /// </summary>
        public void CallStatus(SKYPE4COMLib.Call cl, SKYPE4COMLib.TCallStatus status)
        {
            // Мой телефон звонит...
            MyStatus = status;
            if (status == SKYPE4COMLib.TCallStatus.clsFailed)
            {
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/CALLFAILED"), "AUTOHIDE");

                CF_setButtonOff("CallTo");
            }
            else if ((status == SKYPE4COMLib.TCallStatus.clsFinished) || (status == SKYPE4COMLib.TCallStatus.clsCancelled))
            {
                // Finish and cancel both reset the call, hold and record buttons, so a held or
                // recorded call that ends does not leave its button lit.
                CF_setButtonOff("CallTo");// = true;
                CF_setButtonOff("CallHold");
                CF_setButtonOff("CallRecord");
                CallIsRec = false;
                CallTimer.Enabled = false;
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/CALLISFINISHED"), "AUTOHIDE");
            }
            //Занято
            else if (status == SKYPE4COMLib.TCallStatus.clsBusy)
            {
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/NUMBERISBUSY"), "AUTOHIDE");

                CF_setButtonOff("CallTo");// = true;
            }
            //отказ
            else if (status == SKYPE4COMLib.TCallStatus.clsRefused)
            {
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/CALLISREFUSED"), "AUTOHIDE");

                CF_setButtonOff("CallTo");// = true;
            }
            else if (status == SKYPE4COMLib.TCallStatus.clsRouting)
            {
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/CALLTO") + cl.PartnerDisplayName + ".", "AUTOHIDE");
                CF_setButtonOn("CallTo");
            }
            else if (status == SKYPE4COMLib.TCallStatus.clsMissed)
            {
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/CALLFROM") + cl.PartnerDisplayName + pluginLang.ReadField("/APPLANG/SKYPEMINI/MISSED"), "AUTOHIDE");
                CF_setButtonOn("CallTo");
                // Missed calls refresh the missed-call counter straight away instead of waiting
                // for the next list rebuild.
                CF_updateText("CallMissed", Convert.ToString(Skype.MissedCalls.Count));
            }
            else if (status == SKYPE4COMLib.TCallStatus.clsInProgress)
            {
                // The id is taken from the first active call, not from cl; CallHold later uses it
                // to find the call.
                CallId = Skype.ActiveCalls[1].Id;
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/CALLISPROGRESS"), "AUTOHIDE");
                CallTimer.Enabled = true;
                CF_updateText("CallFriendName", Skype.get_Call(Skype.ActiveCalls[1].Id).PartnerHandle);
            }
            else if (status == SKYPE4COMLib.TCallStatus.clsOnHold)
            {
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/CALLISHOLD"), "AUTOHIDE");
            }
            Skype.Client.Minimize();
        }
        #endregion
        /// <summary>
        /// Only the downloading state refreshes the voicemail counter and announces new voicemail;
        /// other states just minimize the client.
        /// </summary>
        public void VMStatus(SKYPE4COMLib.Call cl, SKYPE4COMLib.TVoicemailStatus status)
        {
            //Тут статус для VM
            if (status == SKYPE4COMLib.TVoicemailStatus.vmsDownloading)
            {
                CF_updateText("VoiceMail", Convert.ToString(Skype.MissedVoicemails.Count));
                CF_systemCommand(CF_Actions.STATUS, pluginLang.ReadField("/APPLANG/SKYPEMINI/NEWVM"), "AUTOHIDE");
            }
            Skype.Client.Minimize();
        }
        #region Обход MouseWheel.
        private void Plugin_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Marks every key event handled; Left, Right and Enter get the same treatment as any
            // other key.
            e.Handled = true;

            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Enter) { return; }
        }
        #endregion
        #region Обработчики событий.
        /// <summary>
        /// A link named "Delete" removes the selected row from the table only. The friend stays in
        /// the client and reappears on the next rebuild.
        /// </summary>
        private void OnLinkedItemClick(object sender, LinkedItemArgs e)
        {
            //Если кнопка имеет идентификатор удаления.
            if (e.LinkId == "Delete")
            {
                //Обращение к свойству listmain (sender) для получения выбора.
                int iSelected = listMain.SelectedItems[0];
                // A negative index means nothing is selected, so no row is deleted.
                if (iSelected < 0) return;

                //Удаляем выбранные данные
                dtList.Rows[iSelected].Delete();
                //Обновляем список.
                listMain.Refresh();
            }
        }

        /// <summary>
        /// Shows the NumberClass stored with the selected row. These numbers come from the friend
        /// index, not the row index. With the online-only filter on, row 0 may hold friend 4, and
        /// the dialog then shows 4, 4.00 and -4.
        /// </summary>
        private void OnListDoubleClick(object sender, EventArgs e)
        {
            NumberClass selectedValue = GetSelectedValue();
            if (selectedValue == null) return;

            string strToDisplay = String.Format("This value as an int: {0}\nThis value as a float: {1:0.00}\nThis value as a negative: {2}",
                                            selectedValue.IntNumber,
                                            selectedValue.FloatNumber,
                                            selectedValue.NegativeNumber);
            CF_systemDisplayDialog(DialogType.OKONLY, strToDisplay);
        }

        private void OnListClick(object sender, EventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Returns the FriendLogin handle of the first selected row, or "" when nothing is selected
        /// or the index is negative.
        /// </summary>
        private string GetSelectedFriendLogin()
        {
            if (listMain.SelectedItems.Count > 0)
            {
                int iSelected = listMain.SelectedItems[0];
                if (iSelected < 0) { return ""; }
                return dtList.Rows[iSelected]["FriendLogin"].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the NumberClass of the first selected row, or null when there is no selection.
        /// </summary>
        private NumberClass GetSelectedValue()
        {
            if (listMain.SelectedItems.Count > 0)
            {
                int iSelected = listMain.SelectedItems[0];
                if (iSelected < 0) return null;
                return (dtList.Rows[iSelected]["Value"] as NumberClass);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Adds one row per friend from 1 to FriendsCount, unless the online-only filter is on and
        /// the friend is offline. Because filtered friends are skipped, row indexes and friend
        /// indexes can differ. The list is refreshed once, after all rows are added.
        /// </summary>
        private void LoadSkypeContacts()
        {
            for (int i = 1; i <= FriendsCount; i++)
            {
                // Create some new row data
                NumberClass number = new NumberClass();
                number.IntNumber = i;
                number.NegativeNumber = -i;
                number.FloatNumber = i;

                // Create a new datatable row.
                DataRow row = dtList.NewRow();

                //some code for friends list
                if (Skype.Friends[i].OnlineStatus != SKYPE4COMLib.TOnlineStatus.olsOffline || ViewOnlyOU == false)
                {
                    // An empty full name falls back to the handle, so every row has a visible
                    // name.
                    if (Skype.Friends[i].FullName != "")
                    {
                        row["FriendName"] = Skype.Friends[i].FullName;
                    }
                    else
                    {
                        row["FriendName"] = Skype.Friends[i].Handle;
                    }

                    row["FriendLogin"] = Skype.Friends[i].Handle;
                    row["FriendText"] = Skype.Friends[i].MoodText;

                    // Any status other than online, away or do-not-disturb, including unknown
                    // ones, gets the offline label.
                    if (Skype.Friends[i].OnlineStatus == SKYPE4COMLib.TOnlineStatus.olsOnline)
                    {
                        row["FriendStatus"] = pluginLang.ReadField("/APPLANG/SKYPEMINI/FRIENDISONLINE");
                    }
                    else if (Skype.Friends[i].OnlineStatus == SKYPE4COMLib.TOnlineStatus.olsAway)
                    {
                        row["FriendStatus"] = pluginLang.ReadField("/APPLANG/SKYPEMINI/FRIENDISAWAY");
                    }
                    else if (Skype.Friends[i].OnlineStatus == SKYPE4COMLib.TOnlineStatus.olsDoNotDisturb)
                    {
                        row["FriendStatus"] = pluginLang.ReadField("/APPLANG/SKYPEMINI/FRIENDISDONOTDISTRUB");
                    }
                    else
                    {
                        row["FriendStatus"] = pluginLang.ReadField("/APPLANG/SKYPEMINI/FRIENDISOFFLINE");
                    }
                    //Конвертер
                    row["Value"] = number;
                    dtList.Rows.Add(row);
                }
            }
            listMain.Refresh();
        }
        #endregion
        #region Служебное.
        /// <summary>
        /// Pages the list once per tick in pagingDirection and counts the ticks in pagingCount.
        /// Errors are written to the error log rather than thrown.
        /// </summary>
        private void pagingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                pagingCount++;

                if (pagingDirection == CFListView.PagingDirection.forward)
                {
                    listMain.PageDown();
                }
                else
                {
                    listMain.PageUp();
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }
        #endregion
        #endregion
    }
}
