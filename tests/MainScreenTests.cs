/*
 * Runs the plug-in's main screen against the in-memory client built from each test's data. It
 * covers the friend list and its counters, placing and handling calls, paging and the online-only
 * filter, client events, the presence timer, and the row link and double-click. The stub delivers
 * client answers through the message loop after a press returns, so those outcomes are checked
 * with Expect. Messages the plug-in writes itself during a press are asserted at once through
 * Status.Last().
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class MainScreenTests
    {
        [Fact]
        public void ShowListsFriendsAndCountersAndHidesWithoutClient()
        {
            using (Session s = new Session(Session.Friends).Show())
            {
                Assert.Equal(new[] { "Echo Sound Service", "Anna Petrova", "ivan_k", "Olga Smirnova", "Pavel Orlov" }, s.Names);
                Assert.Equal(new[] { "Online", "Away", "Do not disturb", "Offline", "Online" },
                    s.List.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                Assert.Equal("Test your sound here", s.List.Items[0].SubItems[2].Text);
                Assert.Equal(new[] { "5", "2", "1" }, new[] { s.Text("FriendCount"), s.Text("CallMissed"), s.Text("VoiceMail") });
                // The stub keeps the user status in a static field, so a new Skype object reads
                // the same value as the plug-in's own object.
                Assert.Equal(SKYPE4COMLib.TUserStatus.cusOnline, new SKYPE4COMLib.Skype().CurrentUserStatus);
                Assert.Equal("SkypeMini", s.Host.DisplayName.Text);
            }
            // With running=false, the stub's Attach returns early and leaves apiAttachUnknown, and
            // the plug-in stays hidden.
            using (Session s = new Session("running=false\n"))
            {
                s.Host.Show();
                s.Expect(() => s.Status.Contains("Ждем полной загрузки SKYPE!"));
                Assert.False(s.Plugin.Visible);
            }
        }

        [Fact]
        public void CallHoldResumeRecordAndEnd()
        {
            using (Session s = new Session(Session.Friends).Show())
            {
                s.Select("Echo Sound Service");
                s.Press("CallTo");
                // PlaceCall sets routing at once and, a second later, in progress, because echo123
                // is online with no busy or refuse answer.
                s.Expect(() => s.Status.Contains("Calling Echo Sound Service."));
                Assert.True(s.Lit("CallTo"));
                s.Expect(() => s.Status.Contains("Call in progress."));
                Assert.Equal("echo123", s.Text("CallFriendName"));
                // The call time starts at 0:0: and must change within the next second and a half,
                // so the call timer is running.
                s.Expect(() => s.Text("CallTime").StartsWith("0:0:"), 3000);
                string first = s.Text("CallTime");
                s.Expect(() => s.Text("CallTime") != first, 1500);

                // While a call is active, a second CallTo only produces the plug-in's own message,
                // written during the press.
                s.Press("CallTo");
                Assert.Equal("Завершите предыдущий звонок!", s.Status.Last());

                s.Press("CallHold");
                Assert.Equal("Звонок удержан!", s.Status.Last());
                Assert.True(s.Lit("CallHold"));
                // Hold raises its client event through a 1 ms timer, so "Call on hold." arrives
                // after the plug-in's immediate message.
                s.Expect(() => s.Status.Last() == "Call on hold.");
                s.Press("CallHold");
                Assert.Equal("Снятие удержания звонка!", s.Status.Last());
                Assert.False(s.Lit("CallHold"));
                s.Expect(() => s.Status.Last() == "Call in progress.");

                s.Press("CallRecord");
                Assert.Equal("Запись звонка вкл.", s.Status.Last());
                Assert.True(s.Lit("CallRecord") && !s.Lit("CallHold"));
                s.Press("CallRecord");
                Assert.Equal("Запись звонка уже идет.", s.Status.Last());

                s.Press("CallEnd");
                s.Expect(() => s.Status.Last() == "Call finished.");
                // Ending the call must turn off all three buttons and stop the timer that drives
                // CallTime.
                Assert.False(s.Lit("CallTo") || s.Lit("CallHold") || s.Lit("CallRecord") || s.Plugin.CallTimer.Enabled);

                // A call placed in the client itself, after the plug-in's own call has ended.
                SKYPE4COMLib.Call outside = new SKYPE4COMLib.Skype().PlaceCall("anna.petrova", "", "", "");
                // The stub keeps its event listeners static, so the plug-in hears a call placed
                // through another Skype object.
                s.Expect(() => s.Status.Contains("Calling Anna Petrova."));
                s.Expect(() => s.Status.Last() == "Call in progress.");
                s.Press("CallRecord");
                // The plug-in's own call is finished, and ActiveCalls only holds statuses up to
                // clsOnHold, so recording goes to the outside call. Its file is named by its Id;
                // micFile is private, hence reflection.
                Assert.Equal("C:\\SkypeRecords\\Microphone" + outside.Id + ".wav", typeof(SKYPE4COMLib.Call)
                    .GetField("micFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(outside));
            }
        }

        [Fact]
        public void PagingOnlineOnlyAndClose()
        {
            // Each friend line ends with '|', so the split gives a fourth, empty mood field.
            // LoadFriends reads f[3], which would be out of range without it. Only Friend 2 is
            // offline.
            string ten = "running=true\nstatus=online\n" + string.Concat(Enumerable.Range(1, 10)
                .Select(i => "friend=f" + i + "|Friend " + i + "|" + (i == 2 ? "offline" : "online") + "|\n"));
            using (Session s = new Session(ten).Show())
            {
                // The first page holds 8 of the 10 friends, so paging down leaves the last two.
                Assert.Equal(8, s.Names.Length);
                s.Press("PageDown");
                Assert.Equal(new[] { "Friend 9", "Friend 10" }, s.Names);
                s.Press("PageUp");
                Assert.Equal("Friend 1", s.Names[0]);

                s.Press("OnlyOnlineUsers");
                Assert.True(s.Lit("OnlyOnlineUsers"));
                // The filter drops the offline Friend 2, so Friend 3 moves up to the second row.
                Assert.Equal("Friend 3", s.Names[1]);
                s.Press("OnlyOnlineUsers");
                Assert.False(s.Lit("OnlyOnlineUsers"));
                Assert.Equal("Friend 2", s.Names[1]);

                s.Press("Close");
                Assert.False(s.Plugin.Visible);
            }
        }

        [Fact]
        public void WithoutACallEndAndHoldSayNoneAndCallWithoutSelectionFails()
        {
            using (Session s = new Session(Session.Friends).Show())
            {
                s.Press("CallEnd");
                Assert.Equal("Активный звонки отсутствуют!", s.Status.Last());
                s.Press("CallHold");
                Assert.Equal("Звонок не активен!", s.Status.Last());
                s.Press("CallTo");
                // "Call failed." comes from the client after the press returns, so it is awaited
                // rather than asserted at once.
                s.Expect(() => s.Status.Last() == "Call failed.");
                Assert.False(s.Lit("CallTo"));
            }
        }

        [Fact]
        public void ClientEventsGiveTheirMessagesAndCounters()
        {
            // The extra friend has an empty mood and "refuse" as its fifth field, its answer. The
            // incoming call and new voicemail arrive only after Attach.
            using (Session s = new Session(Session.Friends + "friend=ref|Rita Ref|online||refuse\nincoming=anna.petrova\nnewvoicemail=echo123\n").Show())
            {
                // The stub delivers the voicemail 2 s after Attach, which takes the counter from 1
                // to 2.
                s.Expect(() => s.Status.Contains("New voicemail."));
                Assert.Equal("2", s.Text("VoiceMail"));
                // The incoming call rings and becomes missed 5 s after Attach, hence the 6000 ms
                // wait.
                s.Expect(() => s.Status.Contains("Call from Anna Petrova missed."), 6000);
                Assert.Equal("3", s.Text("CallMissed"));

                // Pairs of a friend to call and the message the plug-in must show. The stub fails
                // offline friends and answers busy or refuse when a friend's data says so.
                string[] answers = { "Olga Smirnova", "Call failed.", "Pavel Orlov", "The number is busy.", "Rita Ref", "The call was refused." };
                for (int i = 0; i < answers.Length; i += 2)
                {
                    s.Select(answers[i]);
                    s.Press("CallTo");
                    s.Expect(() => s.Status.Last() == answers[i + 1]);
                    Assert.False(s.Lit("CallTo"));
                }
            }
        }

        [Fact]
        public void PresenceTimerRebuildsOnlyWhenTotalsChange()
        {
            using (Session s = new Session(Session.Friends).Show())
            {
                s.Plugin.CheckFriendsStatus.Interval = 200;
                s.Press("OnlyOnlineUsers");
                // Four of the five friends are online, because Olga Smirnova is offline in this
                // data.
                s.Expect(() => s.Names.Length == 4);
                Session.Pump(500);
                Change(s, "Test your sound here", "Sound check");
                Session.Pump(1000);
                // A mood change alone leaves the totals as they were. After a second of 200 ms
                // ticks, the list is still not rebuilt and shows the old mood.
                Assert.Equal("Test your sound here", s.List.Items[0].SubItems[2].Text);

                Change(s, "|Olga Smirnova|offline|", "|Olga Smirnova|online|");
                // Olga coming online changes the totals, so the list is rebuilt from a fresh read,
                // and that read also brings in the new mood.
                s.Expect(() => s.Names.Contains("Olga Smirnova"));
                Assert.Equal("Sound check", s.List.Items[0].SubItems[2].Text);
            }
        }

        private static void Change(Session s, string from, string to)
        {
            System.IO.File.WriteAllText(s.DataFile, System.IO.File.ReadAllText(s.DataFile).Replace(from, to));
            // The stub rereads friends only when the file's write time differs from the one it
            // stored. The time is therefore set Status.Count + 1 minutes ahead of now; with three
            // status messages, that is four minutes.
            System.IO.File.SetLastWriteTimeUtc(s.DataFile, System.DateTime.UtcNow.AddMinutes(s.Status.Count + 1));
        }

        [Fact]
        public void DeleteLinkRemovesTheSelectedRowAfterRebuildAndDoubleClickShowsItsNumbers()
        {
            using (Session s = new Session(Session.Friends).Show())
            {
                s.Press("OnlyOnlineUsers");
                // Turning the filter on and off rebuilds the list with every friend before the
                // link is clicked.
                s.Press("OnlyOnlineUsers");
                s.Select("Anna Petrova");
                // The link is the cell at index 3, after the three data columns. That is the index
                // CFAdvancedList's click test compares with; Anna Petrova is row 1.
                System.Drawing.Rectangle link = s.List.Items[1].SubItems[3].Bounds;
                // OnMouseClick is protected, so it is called by name, with a point 5 px inside the
                // link cell.
                Session.Invoke(s.List, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, link.X + 5, link.Y + 5, 0));
                Assert.Equal(new[] { "Echo Sound Service", "ivan_k", "Olga Smirnova", "Pavel Orlov" }, s.Names);

                string shown = null;
                // The answer step is set before the double-click because the dialog is shown with
                // ShowDialog. The step records the dialog's title, which CF_systemDisplayDialog
                // sets to its text, and presses OK.
                Session.Answer(Session.On("CFDialogBox", f => { shown = f.Text; Session.Click(f.Controls["OK"]); }));
                s.Select("ivan_k");
                Session.Invoke(s.List, "OnDoubleClick", System.EventArgs.Empty);
                Assert.Equal("This value as an int: 3\nThis value as a float: 3.00\nThis value as a negative: -3", shown);
            }
        }
    }
}
