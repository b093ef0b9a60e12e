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
                Assert.Equal(SKYPE4COMLib.TUserStatus.cusOnline, new SKYPE4COMLib.Skype().CurrentUserStatus);
                Assert.Equal("SkypeMini", s.Host.DisplayName.Text);
            }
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
                s.Expect(() => s.Status.Contains("Calling Echo Sound Service."));
                Assert.True(s.Lit("CallTo"));
                s.Expect(() => s.Status.Contains("Call in progress."));
                Assert.Equal("echo123", s.Text("CallFriendName"));
                s.Expect(() => s.Text("CallTime").StartsWith("0:0:"), 3000);
                string first = s.Text("CallTime");
                s.Expect(() => s.Text("CallTime") != first, 1500);

                s.Press("CallTo");
                Assert.Equal("Завершите предыдущий звонок!", s.Status.Last());

                s.Press("CallHold");
                Assert.Equal("Звонок удержан!", s.Status.Last());
                Assert.True(s.Lit("CallHold"));
                s.Expect(() => s.Status.Last() == "Call on hold.");
                s.Press("CallHold");
                Assert.Equal("Снятие удержания звонка!", s.Status.Last());
                Assert.False(s.Lit("CallHold"));
                s.Expect(() => s.Status.Last() == "Call in progress.");

                s.Press("CallRecord");
                Assert.Equal("Запись звонка вкл.", s.Status.Last());
                s.Press("CallRecord");
                Assert.Equal("Запись звонка уже идет.", s.Status.Last());

                s.Press("CallEnd");
                s.Expect(() => s.Status.Last() == "Call finished.");
                Assert.False(s.Lit("CallTo") || s.Lit("CallHold") || s.Plugin.CallTimer.Enabled);
            }
        }
    }
}
