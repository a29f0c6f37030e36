using Xunit;

namespace CynapBase.Tests
{
    // Connect and log in
    public class ConnectionTests
    {
        [Fact]
        public void InitConnectsLogsInAndPollsPower()
        {
            Rig rig = new Rig();
            // Power feedback is the first sign that login succeeded and polling began.
            Rig.WaitFor(() => rig.Main.gnPowerStatus == 1 && rig.Count("EventPowerUpdate") > 0);
            Assert.True(rig.Count("CustomSocketStatus") > 0 && rig.Count("EventLoginUpdate") > 0);
            // The login request is always the first thing a host sends, with the password as hex
            // text.
            Assert.Equal("09CB42080106" + Rig.Hex(Rig.Password), rig.Sent()[0]);
        }

        [Fact]
        public void WrongPasswordOnlyRetriesLogin()
        {
            Rig rig = new Rig(password: "wrong");
            Rig.WaitFor(() => rig.Sent().Count >= 2);
            // A refused login is followed by another login and nothing else: no polls and no login
            // event.
            Assert.All(rig.Sent(), r => Assert.Equal("09CB42070105" + Rig.Hex("wrong"), r));
            Assert.Equal(0, rig.Count("EventLoginUpdate"));
        }

        [Fact]
        public void DroppedLinkReconnectsAndLogsInAgain()
        {
            Rig rig = new Rig();
            rig.WaitForLogin();
            string login = rig.Sent()[0];
            // Dropping the host's links must bring the same login request back.
            rig.Expect(login, rig.DropLinks);
            int power = rig.Count("EventPowerUpdate");
            // Polling resumes only after that new login.
            Rig.WaitFor(() => rig.Count("EventPowerUpdate") > power);
        }

        [Fact]
        public void RefusedConnectionIsRetried()
        {
            // Refusing is static on the shared device and must be reset, or every later test would
            // fail to connect.
            Rig.Device.Refusing = true;
            Rig rig = new Rig();
            // The socket status event fires while connections are refused.
            Rig.WaitFor(() => rig.Count("CustomSocketStatus") > 0);
            Rig.Device.Refusing = false;
            rig.WaitForLogin();
        }

        [Fact]
        public void ConnectionTypeOneLogsInOverWss()
        {
            Rig rig = new Rig(connectionType: 1);
            Rig.WaitFor(() => rig.Main.gnPowerStatus == 1 && rig.Count("EventLoginUpdate") > 0);
        }
    }
}
