/*
 * Checks that ProgramMain's status polls fill its fields. Replies are seeded for box name, PINs,
 * firmware, user data, accounts and other flags, and one Rig waits for every update event before
 * the fields are compared. A second test checks that with power off only the power poll goes out.
 */
using System.Linq;
using Xunit;

namespace CynapBase.Tests
{
    // System status
    public class SystemTests
    {
        /// <summary>
        /// Every # becomes on and every % becomes off, so bookmarks, Office 365 credentials,
        /// Dropbox, Box and OneDrive take one value, while the local account, Google Drive,
        /// Jianguoyun and WebDAV take the other.
        /// </summary>
        private static string UserData(int on, int off)
        {
            return ("{'browser':[{'bookmarks':{'status':#}}],'office365':[{'credentials':{'status':#}},{'localAccount':{'status':%}}],"
                + "'cloud_services':[{'dropbox':{'status':#}},{'gdrive':{'status':%}},{'box':{'status':#}},{'jianguoyun':{'status':%}},"
                + "{'onedrive':{'status':#}},{'webdav':{'status':%}}]}").Replace('\'', '"').Replace("#", on.ToString()).Replace("%", off.ToString());
        }

        internal static void SeedUserData(int source, int on, int off)
        {
            string json = UserData(on, off);
            // Source 6 polls 08CBEB0106, and the reply's outer length is the JSON length plus 3,
            // for the source byte and the two-byte inner length.
            Rig.Device.Seed(string.Format("08CBEB010{0} 0CCBEB{1:X4}0{0}{2:X4} {3}", source, json.Length + 3, json.Length, json));
        }

        [Fact]
        public void PollsSetTheStatusFields()
        {
            // Length 05 covers the five characters of "Cynap".
            Rig.Device.Seed("08CB0300 08CB0305 Cynap");
            // Length 05 covers the flag byte 01 and the four PIN characters.
            Rig.Device.Seed("08CB5400 08CB540501 1234");
            Rig.Device.Seed("08CBE400 08CBE40501 5678");
            Rig.Device.Seed("08CC1A00 08CC1A0101");
            Rig.Device.Seed("08CB8B00 08CB8B0102");
            // Source 6 fills the plain user-data fields and source 7 the INT ones, so seeding them
            // with swapped values makes each set the inverse of the other.
            SeedUserData(6, 1, 0);
            SeedUserData(7, 0, 1);
            string accounts = "[{\"type\":\"settings\",\"name\":\"room\"},{\"type\":\"office365\",\"name\":\"user\"}]";
            // The account list's length goes ahead of the JSON as four hex digits.
            Rig.Device.Seed(string.Format("08CC5500 0CCC55{0:X4} {1}", accounts.Length, accounts));
            Rig.Device.Seed("08CC8F00 08CC8F0101");
            Rig.Device.Seed("08CCEF00 08CCEF0101");
            Rig.Device.Seed("08CD0700 08CD070101");
            Rig rig = new Rig();
            string[] events = { "EventBoxnameUpdate", "EventPINRoomUpdate", "EventPINBYODUpdate", "EventFirmwareUpdate", "EventUserDataStatusUpdate",
                "EventUserDataUpdate", "EventSkypAccountsUpdate", "EventOffice365AccountsUpdate", "EventSplashScreenUpdate", "EventPIPFBUpdate" };
            Rig.WaitFor(() => events.All(e => rig.Count(e) > 0));
            ProgramMain main = rig.Main;
            Assert.Equal("Cynap", main.gsBoxname);
            Assert.Equal(new object[] { 1, "1234", 1, "5678" }, new object[] { (int)main.gnShowPINRoom, main.gsPINRoom, (int)main.gnShowPINBYOD, main.gsPINBYOD });
            Assert.Equal(new[] { 1, 2 }, new int[] { main.gnFirmwareStatus, main.gnUserDataStatus });
            Assert.Equal(new short[] { 1, 0, 1, 0, 1, 0, 1, 1, 0 }, new[] { main.gnUserDataDropbox, main.gnUserDataGoogleDrive, main.gnUserDataBox,
                main.gnUserDataJianguoyun, main.gnUserDataOneDrive, main.gnUserDataWebDAV, main.gnUserDataBookmarks, main.gnUserDataOffice365, main.gnUserDataOffice365Local });
            Assert.Equal(new short[] { 0, 1, 0, 1, 0, 1, 0, 0, 1 }, new[] { main.gnUserDataDropboxINT, main.gnUserDataGoogleDriveINT, main.gnUserDataBoxINT,
                main.gnUserDataJianguoyunINT, main.gnUserDataOneDriveINT, main.gnUserDataWebDAVINT, main.gnUserDataBookmarksINT, main.gnUserDataOffice365INT, main.gnUserDataOffice365LocalINT });
            Assert.Equal(new[] { "room", "user" }, main.sAccounts.Select(a => a.Name));
            Assert.Equal(new short[] { 0, 1, 1, 1, 1, 0 }, new[] { main.gnSkypeSettings, main.gnSkypeOffice365, main.gnOffice365AccountState,
                main.gnSplashScreenStatus, main.gnPiPOnFB, main.gnPiPOffFB });
        }

        [Fact]
        public void PowerOffPollsOnlyPower()
        {
            Rig rig = new Rig(browsing: true, power: 0);
            Rig.WaitFor(() => rig.Sent().Count >= 5);
            // After the first request the host polls only power while the device reports 0, so no
            // browsing or status polls go out.
            Assert.All(rig.Sent().Skip(1), r => Assert.Equal("08CB0C00", r));
            Assert.Equal(0, rig.Main.gnPowerStatus);
        }
    }
}
