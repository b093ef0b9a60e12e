/*
 * Stand-in for the telephony client's COM library SKYPE4COMLib: no client can be had here, so this
 * keeps one client in memory, read from a data file (Skype.DataFile), and only the members that the
 * plug-in calls. Collections are 1-based. Status events are raised through the message loop after
 * the call that caused them returns, as COM events are. Data file, one entry a line:
 *   running=true|false, status=online|offline, friend=handle|full name|online|away|dnd|offline|mood
 *   text[|busy|refuse], missed=handle, voicemail=handle, and, arriving after Attach,
 *   incoming=handle (rings, nobody answers, becomes missed) and newvoicemail=handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SKYPE4COMLib
{
    public enum TAttachmentStatus { apiAttachUnknown, apiAttachSuccess }
    public enum TConnectionStatus { }
    public enum TUserStatus { cusOffline, cusOnline }
    public enum TOnlineStatus { olsOffline, olsOnline, olsAway, olsDoNotDisturb }
    public enum TCallStatus { clsRouting, clsRinging, clsInProgress, clsOnHold, clsFinished, clsCancelled, clsFailed, clsBusy, clsRefused, clsMissed }
    public enum TVoicemailStatus { vmsDownloading }
    public enum TCallIoDeviceType { callIoDeviceTypeFile }

    public delegate void CallStatusHandler(Call call, TCallStatus status);
    public delegate void VoicemailStatusHandler(Call call, TVoicemailStatus status);

    /// <summary>A 1-based collection, as the COM library's are.</summary>
    public class Collection<T>
    {
        private readonly List<T> items;
        public Collection(IEnumerable<T> items) { this.items = items.ToList(); }
        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index - 1]; } }
    }

    public class User
    {
        public string Handle, FullName, MoodText, Answer;
        public TOnlineStatus OnlineStatus;
    }

    /// <summary>The client's window: there is none here.</summary>
    public class Client
    {
        public void Minimize() { }
    }

    public class Call
    {
        public int Id { get; internal set; }
        public string PartnerHandle { get; internal set; }
        public string PartnerDisplayName { get; internal set; }
        public TCallStatus Status { get; internal set; }
        public DateTime Timestamp { get; internal set; }
        /// <summary>Recording goes to a device that isn't here: the file names are only kept.</summary>
        private string micFile, outputFile;

        public void Hold() { Skype.Raise(this, TCallStatus.clsOnHold, 1); }
        public void Resume() { Skype.Raise(this, TCallStatus.clsInProgress, 1); }
        public void Finish() { Skype.Raise(this, TCallStatus.clsFinished, 1); }
        public void set_CaptureMicDevice(TCallIoDeviceType type, string file) { micFile = file; }
        public void set_OutputDevice(TCallIoDeviceType type, string file) { outputFile = file; }
    }

    public class Skype
    {
        private static string dataFile;
        private static DateTime friendsRead;
        private static List<User> friends;
        private static List<Call> calls, missedCalls, voicemails;
        private static bool running;
        private static int lastId;
        private static TUserStatus userStatus;
        private static event CallStatusHandler callStatus;
        private static event VoicemailStatusHandler voicemailStatus;
        private TAttachmentStatus attachmentStatus = TAttachmentStatus.apiAttachUnknown;

        /// <summary>Loads a new client from the data file; objects made before it hear no more events.</summary>
        public static string DataFile
        {
            get { return dataFile; }
            set
            {
                dataFile = value;
                callStatus = null;
                voicemailStatus = null;
                calls = new List<Call>();
                running = Entries("running").Contains("true");
                userStatus = Entries("status").Contains("online") ? TUserStatus.cusOnline : TUserStatus.cusOffline;
                missedCalls = Entries("missed").Select(h => NewCall(h, TCallStatus.clsMissed)).ToList();
                voicemails = Entries("voicemail").Select(h => NewCall(h, TCallStatus.clsFinished)).ToList();
                friends = null;
            }
        }

        public event CallStatusHandler CallStatus { add { callStatus += value; } remove { callStatus -= value; } }
        public event VoicemailStatusHandler VoicemailStatus { add { voicemailStatus += value; } remove { voicemailStatus -= value; } }

        public int Protocol { get { return 8; } }
        public bool SilentMode { get; set; }
        public TAttachmentStatus AttachmentStatus { get { return attachmentStatus; } }
        public TUserStatus CurrentUserStatus { get { return userStatus; } }
        public Client Client { get { return new Client(); } }
        public Collection<Call> MissedCalls { get { return new Collection<Call>(missedCalls); } }
        public Collection<Call> MissedVoicemails { get { return new Collection<Call>(voicemails); } }
        public Collection<Call> ActiveCalls
        {
            get { return new Collection<Call>(calls.Where(c => c.Status <= TCallStatus.clsOnHold)); }
        }

        /// <summary>Friends are read again whenever the data file changes, as presence changes in a client.</summary>
        public Collection<User> Friends { get { return new Collection<User>(LoadFriends()); } }

        private static List<User> LoadFriends()
        {
            if (friends == null || File.GetLastWriteTimeUtc(dataFile) != friendsRead)
            {
                friendsRead = File.GetLastWriteTimeUtc(dataFile);
                friends = Entries("friend").Select(f => f.Split('|')).Select(f => new User
                {
                    Handle = f[0],
                    FullName = f[1],
                    OnlineStatus = f[2] == "online" ? TOnlineStatus.olsOnline : f[2] == "away" ? TOnlineStatus.olsAway
                        : f[2] == "dnd" ? TOnlineStatus.olsDoNotDisturb : TOnlineStatus.olsOffline,
                    MoodText = f[3],
                    Answer = f.Length > 4 ? f[4] : ""
                }).ToList();
            }
            return friends;
        }

        /// <summary>Succeeds only while the client runs; then the calls and voicemails the data
        /// lists as arriving come in.</summary>
        public void Attach(int protocol, bool wait)
        {
            if (!running) return;
            attachmentStatus = TAttachmentStatus.apiAttachSuccess;
            foreach (string handle in Entries("incoming"))
            {
                Call call = NewCall(handle, TCallStatus.clsRinging);
                calls.Add(call);
                Raise(call, TCallStatus.clsRinging, 1000);
                Later(5000, () => { missedCalls.Add(call); Raise(call, TCallStatus.clsMissed, 1); });
            }
            foreach (string handle in Entries("newvoicemail"))
            {
                Later(2000, () =>
                {
                    Call mail = NewCall(handle, TCallStatus.clsFinished);
                    voicemails.Add(mail);
                    if (voicemailStatus != null) voicemailStatus(mail, TVoicemailStatus.vmsDownloading);
                });
            }
        }

        public void ChangeUserStatus(TUserStatus status) { userStatus = status; }

        public Call get_Call(int id) { return calls.First(c => c.Id == id); }

        /// <summary>Routing, then in progress; a partner who is offline or unknown fails, and one
        /// whose data says busy or refuse answers so.</summary>
        public Call PlaceCall(string target, string target2, string target3, string target4)
        {
            Call call = NewCall(target, TCallStatus.clsRouting);
            calls.Add(call);
            Raise(call, TCallStatus.clsRouting, 1);
            User friend = LoadFriends().FirstOrDefault(f => f.Handle == target);
            TCallStatus answer = friend == null || friend.OnlineStatus == TOnlineStatus.olsOffline ? TCallStatus.clsFailed
                : friend.Answer == "busy" ? TCallStatus.clsBusy : friend.Answer == "refuse" ? TCallStatus.clsRefused : TCallStatus.clsInProgress;
            Later(1000, () => { if (call.Status == TCallStatus.clsRouting) Raise(call, answer, 1); });
            return call;
        }

        private static Call NewCall(string handle, TCallStatus status)
        {
            User friend = LoadFriends().FirstOrDefault(f => f.Handle == handle);
            return new Call
            {
                Id = ++lastId,
                PartnerHandle = handle,
                PartnerDisplayName = friend != null && friend.FullName != "" ? friend.FullName : handle,
                Status = status,
                Timestamp = DateTime.Now
            };
        }

        /// <summary>Sets the call's status now and tells the listeners through the message loop.</summary>
        internal static void Raise(Call call, TCallStatus status, int delay)
        {
            call.Status = status;
            Later(delay, () => { if (callStatus != null) callStatus(call, status); });
        }

        private static void Later(int milliseconds, Action action)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = milliseconds };
            timer.Tick += delegate { timer.Dispose(); action(); };
            timer.Start();
        }

        private static IEnumerable<string> Entries(string key)
        {
            return File.ReadAllLines(dataFile).Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1));
        }
    }
}
