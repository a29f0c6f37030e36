/*
 * Drives the Mirroring, CloudServices and vMeeting modules, and Browsing's cloud-drive calls,
 * through a Rig host on the shared device. Each test seeds the replies the device gives to polls,
 * builds a Rig with the modules it needs, and waits for their update events. It then checks the
 * fields those replies set and the hex requests that commands send. Expect runs an action and
 * waits until the request shows up in what the host's links sent, so command checks happen one
 * after another.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace CynapBase.Tests
{
    // Mirroring, CloudServices and vMeeting through ProgramMain
    public class ModuleTests
    {
        [Fact]
        public void MirroringFollowsTheDeviceAndUnsubscribeStopsItsPolls()
        {
            // The three mirroring polls answer one-byte payloads 00, 01 and 02, which the
            // assertion below expects as mirroring status, AUX status and AUX settings, in that
            // order.
            Rig.Device.Seed("08CBD800 08CBD80100");
            Rig.Device.Seed("08CBD700 08CBD70101");
            Rig.Device.Seed("08CB5B00 08CB5B0102");
            Rig rig = new Rig(mirroring: true);
            Mirroring mirroring = rig.Mirroring;
            Rig.WaitFor(() => rig.Count("EventMirroringStatusUpdate") > 0 && rig.Count("EventMirroringAUXStatusUpdate") > 0 && rig.Count("EventMirroringAUXSettingsUpdate") > 0);
            Assert.Equal(new short[] { 0, 1, 2 }, new[] { mirroring.gnMirroringStatus, mirroring.gnAUXStatus, mirroring.gnAUXSettings });
            // Order matters here: toggle is judged against the status that Off leaves behind.
            rig.Expect("09CBD80101", mirroring.setMirroringOn);
            Rig.WaitFor(() => mirroring.gnMirroringStatus == 1);
            rig.Expect("09CBD80100", mirroring.setMirroringOff);
            Rig.WaitFor(() => mirroring.gnMirroringStatus == 0);
            // With the status at 0 after Off, toggle sends 01, the same request as setMirroringOn.
            rig.Expect("09CBD80101", mirroring.setMirroringToggle);
            Rig.WaitFor(() => mirroring.gnMirroringStatus == 1);
            // CycleAfter returns one full poll cycle after Unsubscribe, and none of the three
            // mirroring polls may appear in it.
            Assert.All(rig.CycleAfter(mirroring.Unsubscribe), r => Assert.DoesNotContain(r, new[] { "08CBD800", "08CBD700", "08CB5B00" }));
        }

        [Fact]
        public void CloudServicesStatusModeLoginsAndConnects()
        {
            // The six payload bytes 01 to 06 land in the status fields in the order Dropbox,
            // Google Drive, Box, Jianguoyun, OneDrive, WebDAV, and the mode reply sets only
            // Dropbox to 1.
            Rig.Device.Seed("08CB4C00 08CB4C06010203040506");
            Rig.Device.Seed("08CB8F00 08CB8F06010000000000");
            Rig rig = new Rig(cloud: true, browsing: true);
            CloudServices cloud = rig.Cloud;
            Rig.WaitFor(() => rig.Count("EventCloudStatusUpdate") > 0 && rig.Count("EventCloudModeUpdate") > 0);
            Assert.Equal(new short[] { 1, 2, 3, 4, 5, 6 }, new[] { cloud.gnDropboxStatus, cloud.gnGoogleDriveStatus, cloud.gnBoxStatus, cloud.gnJianguoyunStatus, cloud.gnOneDriveStatus, cloud.gnWebDAVStatus });
            Assert.Equal(new short[] { 1, 0, 0, 0, 0, 0 }, new[] { cloud.gnDropboxMode, cloud.gnGoogleDriveMode, cloud.gnBoxMode, cloud.gnJianguoyunMode, cloud.gnOneDriveMode, cloud.gnWebDAVMode });
            // Drive numbers 36, 37 and 38 map to connect requests ending 0001, 0002 and 0005.
            rig.Expect("09CB45020001", () => rig.Browsing.setConnectCloudDrive(36));
            rig.Expect("09CB45020002", () => rig.Browsing.setConnectCloudDrive(37));
            rig.Expect("09CB45020005", () => rig.Browsing.setConnectCloudDrive(38));
            // With CloudServices present, the Box, Jianguoyun and WebDAV login calls set
            // gnCloudLoginRequest to 31, 33 and 35, and each raises one login-request event.
            int requests = rig.Count("EventCloudLoginRequestUpdate");
            rig.Browsing.setShowBoxLogin();
            Assert.Equal(31, cloud.gnCloudLoginRequest);
            rig.Browsing.setShowJiangouyunLogin();
            Assert.Equal(33, cloud.gnCloudLoginRequest);
            rig.Browsing.setShowWebDAVLogin();
            Assert.Equal(35, cloud.gnCloudLoginRequest);
            Assert.Equal(requests + 3, rig.Count("EventCloudLoginRequestUpdate"));
            // 0006 counts the six bytes that follow: the type {0}, then 01 before "u" and 02
            // before "pw" (7077), each string after its length byte.
            string login = "0006{0}01" + Rig.Hex("u") + "02" + Rig.Hex("pw");
            // A login sends the service's connect request and a 0DCC73 message whose type is 01,
            // 00 and 02 for Box, Jianguoyun and WebDAV.
            rig.Expect("09CB45020003", () => cloud.sendBoxLogin("u", "pw"));
            rig.Expect("09CB45020004", () => cloud.sendJianguoyunLogin("u", "pw"));
            rig.Expect("09CB45020006", () => cloud.sendWebDAVLogin("u", "pw"));
            Assert.All(new[] { "01", "00", "02" }, type => Assert.Contains("0DCC73" + string.Format(login, type), rig.Sent()));
            // Disconnects carry the service's position 00 to 05, in status-field order, followed
            // by 00.
            rig.Expect("09CB45020000", cloud.sendDropboxDisconnect);
            rig.Expect("09CB45020100", cloud.sendGooleDriveDisconnect);
            rig.Expect("09CB45020200", cloud.sendBoxDisconnect);
            rig.Expect("09CB45020300", cloud.sendJianguoyunDisconnect);
            rig.Expect("09CB45020400", cloud.sendOneDriveDisconnect);
            rig.Expect("09CB45020500", cloud.sendWebDAVDisconnect);
            // Loading user settings raises the clear-login-request event exactly once in this
            // host.
            rig.Main.sendUserSettingsLoad(0);
            Assert.Equal(1, rig.Count("EventClearCloudLoginRequest"));
        }

        [Fact]
        public void WithoutCloudServicesProgramMainSendsTheConnects()
        {
            Rig rig = new Rig(browsing: true);
            rig.WaitForLogin();
            rig.Expect("09CB45020001", () => rig.Browsing.setConnectCloudDrive(36));
            rig.Expect("09CB45020002", () => rig.Browsing.setConnectCloudDrive(37));
            rig.Expect("09CB45020005", () => rig.Browsing.setConnectCloudDrive(38));
            // Without CloudServices, the Show...Login calls send the connect requests 0003, 0004
            // and 0006 themselves.
            rig.Expect("09CB45020003", rig.Browsing.setShowBoxLogin);
            rig.Expect("09CB45020004", rig.Browsing.setShowJiangouyunLogin);
            rig.Expect("09CB45020006", rig.Browsing.setShowWebDAVLogin);
        }

        [Fact]
        public void MeetingFeedbackKeepsTodaysSessions()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Builds three sessions, with single quotes later turned into JSON double quotes: one
            // starting now, one that ended three days ago, and a private one whose organizer is
            // the string "[]".
            string sessions = ("[{'organizer':{'email':'ann@example.org','name':'Ann'},'private':false,'id':'s1','subject':'Plan','start':" + now + ",'end':" + (now + 3600) + ",'pin':1234,'state':1},"
                + "{'organizer':{'email':'bob@example.org','name':'Bob'},'private':false,'id':'s0','subject':'Old','start':" + (now - 3 * 86400) + ",'end':" + (now - 3 * 86400 + 60) + ",'pin':1,'state':0},"
                + "{'organizer':'[]','private':true,'id':'s2','subject':'Ad hoc','start':" + now + ",'end':" + (now + 60) + ",'pin':42,'state':0}]").Replace('\'', '"');
            // The session-list reply puts the JSON length, as eight hex digits, ahead of the text.
            Rig.Device.Seed(string.Format("08CCC900 0A01CCC9{0:X8} {1}", sessions.Length, sessions));
            Rig.Device.Seed("08CCD700 08CCD70101");
            Rig.Device.Seed("08CCCD00 08CCCD0102");
            Rig.Device.Seed("08CCD800 08CCD80103");
            Rig.Device.Seed("08CCCC00 08CCCC020102");
            Rig.Device.Seed("08CB1E00 08CB1E0101");
            Rig rig = new Rig(meeting: true);
            vMeeting meeting = rig.Meeting;
            string[] events = { "EventvMeetingModeUpdate", "EventvMeetingExchangeModeUpdate", "EventvMeetingDeadlineUpdate", "EventvMeetingtimeUntilNextUpdate", "EventvTimeFormatUpdate", "EventvMeetingSessionUpdate" };
            Rig.WaitFor(() => Array.TrueForAll(events, e => rig.Count(e) > 0));
            // A count of 2 means the three-day-old session was dropped, and time-until-next reads
            // the payload bytes 01 02 as 0x0102 = 258.
            Assert.Equal(new[] { 1, 2, 3, 258, 1, 2 }, new int[] { meeting.gnVM_MeetingMode, meeting.gnVM_ExchangeMode, meeting.gnVM_Deadline, meeting.vMeetingTimeUntilNext, meeting.gnTimeFormat, meeting.vmSessionDataCount });
            meeting.vMeetingRefresh(1);
            Assert.Equal(new object[] { "Ann", "Plan", "s1", 1234, (int)now, (int)now + 3600, 1 },
                new object[] { meeting.vMeetingOrganizer, meeting.vMeetingSubject, meeting.vMeetingSessionID, (int)meeting.vMeetingPIN, meeting.vMeetingStartTime, meeting.vMeetingEndTime, (int)meeting.vMeetingState });
            meeting.vMeetingRefresh(2);
            // The private session's "[]" organizer shows as an empty name.
            Assert.Equal(new object[] { "", "Ad hoc", "s2", 42 }, new object[] { meeting.vMeetingOrganizer, meeting.vMeetingSubject, meeting.vMeetingSessionID, (int)meeting.vMeetingPIN });
        }

        [Fact]
        public void MeetingCommandsReachTheDevice()
        {
            Rig rig = new Rig(meeting: true);
            vMeeting meeting = rig.Meeting;
            rig.WaitForLogin();
            // In the check-in payload, 08 is the byte count, then 04 and the PIN "1234"
            // (31323334), then 02 and the session "s1" (7331).
            rig.Expect("09CCCB080431323334027331", () => meeting.setVMCheckinCommand("1234", "s1"));
            Rig.WaitFor(() => rig.Count("EventvMeetingstartSessionUpdate") == 1);
            // Minutes go out as two bytes: 30 is 001E, and 15 below is 000F.
            rig.Expect("09CCCB02001E", () => meeting.setVMAdHocStartCommand(30));
            rig.Expect("09CCD502000F", () => meeting.setVMExtendMeetingCommand(15));
            rig.Expect("09CCD80101", meeting.setVMTimeLeftCommand);
            rig.Expect("09CCCA03027331", () => meeting.sendResendPINCommand("s1"));
            // The calendar setting made on vMeeting is read back from ProgramMain's field.
            meeting.setvMeetingDisplayCalander(1);
            Assert.Equal(1, rig.Main.gnvMeetingDisplayCalander);
            meeting.setvMeetingDisplayCalander(0);
            Assert.Equal(0, rig.Main.gnvMeetingDisplayCalander);
        }
    }
}
