using Xunit;

namespace CynapBase.Tests
{
    // Power, user data settings and display commands
    public class CommandTests
    {
        [Fact]
        public void PowerCommandsReachTheDeviceAndStatusFollows()
        {
            // power: 0 starts the device off, so the first on command is a real change of
            // gnPowerStatus.
            Rig rig = new Rig(power: 0);
            rig.WaitForLogin();
            rig.Expect("09CB0C0101", rig.Main.sendPowerOn);
            Rig.WaitFor(() => rig.Main.gnPowerStatus == 1);
            rig.Expect("09CB0C0100", rig.Main.sendPowerOff);
            Rig.WaitFor(() => rig.Main.gnPowerStatus == 0);
            // Toggle sends whichever request flips the polled status, so each toggle must wait for
            // the previous status to land.
            rig.Expect("09CB0C0101", rig.Main.sendPowerToggle);
            Rig.WaitFor(() => rig.Main.gnPowerStatus == 1);
            rig.Expect("09CB0C0100", rig.Main.sendPowerToggle);
            Rig.WaitFor(() => rig.Main.gnPowerStatus == 0);
        }

        [Fact]
        public void UserSettingsLoadCancelSaveReachTheDevice()
        {
            // Source 6 reports Office365 as on; the loads below are only sent once that status has
            // been polled.
            SystemTests.SeedUserData(6, 1, 0);
            Rig rig = new Rig();
            Rig.WaitFor(() => rig.Main.gnUserDataOffice365 == 1);
            // Load(1) and Load(0) differ in their first request; each is followed by the same two
            // requests, in that order.
            rig.Expect("09CC540100,09CB8B0101,08CB8B00", () => rig.Main.sendUserSettingsLoad(1));
            rig.Expect("09CC540101,09CB8B0101,08CB8B00", () => rig.Main.sendUserSettingsLoad(0));
            rig.Expect("09CB8B0100", rig.Main.sendUserSettingsCancel);
            rig.Expect("09CB4800", rig.Main.sendUserSettingsSave);
        }

        [Fact]
        public void ShowUserDataHoldsStatusOneUntilCancel()
        {
            Rig.Device.Seed("08CB8B00 08CB8B0100");
            Rig rig = new Rig(browsing: true);
            rig.WaitForLogin();
            // Setting the status locally raises it to 1 at once, without a round trip.
            rig.Browsing.setShowUserData();
            Assert.Equal(1, rig.Main.gnUserDataStatus);
            // Two more polls of the user data status go by with the seeded reply and still do not
            // clear the 1.
            rig.Expect("08CB8B00", more: 2);
            Assert.Equal(1, rig.Main.gnUserDataStatus);
            rig.Main.sendUserSettingsCancel();
            Rig.WaitFor(() => rig.Main.gnUserDataStatus == 0);
        }

        [Fact]
        public void DisplayCommandsReachTheDevice()
        {
            Rig rig = new Rig();
            rig.WaitForLogin();
            rig.Expect("09CB3200", rig.Main.sendTakeSnapshot);
            rig.Expect("09CC1B00", rig.Main.sendHideFirmware);
            rig.Expect("09CCEE0100", rig.Main.sendSplahScreenOn);
            // Close windows sends four requests back to back, in exactly this order.
            rig.Expect("09CB28020300,09CB28020200,09CB28020100,09CB28020000", rig.Main.sendCloseWindows);
        }

        [Fact]
        public void PiPAndOffice365FollowOnOffAndToggle()
        {
            // PiP and Office365 feedback are seeded and awaited first, so the toggles start from a
            // known state.
            Rig.Device.Seed("08CD0700 08CD070100");
            Rig.Device.Seed("08CC8F00 08CC8F0100");
            Rig rig = new Rig();
            Rig.WaitFor(() => rig.Main.gnPiPOffFB == 1 && rig.Count("EventOffice365AccountsUpdate") > 0);
            ProgramMain main = rig.Main;
            main.sendPiPOn();
            Rig.WaitFor(() => main.gnPiPOnFB == 1 && main.gnPiPOffFB == 0);
            main.sendPiPOff();
            Rig.WaitFor(() => main.gnPiPOnFB == 0 && main.gnPiPOffFB == 1);
            main.sendPiPToggle();
            Rig.WaitFor(() => main.gnPiPOnFB == 1);
            main.sendPiPToggle();
            Rig.WaitFor(() => main.gnPiPOnFB == 0);
            main.sendOffice365AccountUser();
            Rig.WaitFor(() => main.gnOffice365AccountState == 1);
            main.sendOffice365AccountLocal();
            Rig.WaitFor(() => main.gnOffice365AccountState == 0);
            main.sendOffice365AccountToggle();
            Rig.WaitFor(() => main.gnOffice365AccountState == 1);
            main.sendOffice365AccountToggle();
            Rig.WaitFor(() => main.gnOffice365AccountState == 0);
        }
    }
}
