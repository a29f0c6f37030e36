using Xunit;

namespace CynapBase.Tests
{
    // Browsing through ProgramMain
    public class BrowsingTests
    {
        private static string Json(string json)
        {
            return json.Replace('\'', '"');
        }

        private static string Request(string header, string drive, string path)
        {
            return header + (drive.Length + path.Length).ToString("X4") + Rig.Hex(drive + path);
        }

        private static void SeedFiles(string files)
        {
            Rig.Device.Seed(string.Format("0CCB3E 0A01CB3E{0:X8} {1}", files.Length, files));
        }

        [Fact]
        public void DrivesAndPathsFollowAndPathsEventOnlyOnChange()
        {
            string mounts = Json("[{'name':'USB','id':'usb0','type':'usb','status':'mounted','perms':'rw'},{'name':'Net','id':'net0','type':'smb','status':'mounted','perms':'r'}]");
            Rig.Device.Seed(string.Format("08CB3D00 0CCB3D{0:X4} {1}", mounts.Length, mounts));
            SeedFiles(Json("[{'name':'a.pdf','type':'file','preload':1,'downloadStatus':'done','FTPUploadStatus':'running'},{'name':'docs','type':'dir'}]"));
            Rig rig = new Rig(browsing: true);
            Browsing browsing = rig.Browsing;
            Rig.WaitFor(() => rig.Count("EventBrowsingDrivesUpdate") > 0);
            browsing.MountRefresh(2);
            Assert.Equal(new object[] { 2, "Net", "net0", "smb", "mounted", "r" },
                new object[] { (int)browsing.MountCount, browsing.MountName, browsing.MountID, browsing.MountType, browsing.MountStatus, browsing.MountPermissions });
            string request = Request("0CCB3E", "usb0", "/docs");
            rig.Expect(request, () => browsing.getFilePaths("usb0", "/docs"));
            Rig.WaitFor(() => rig.Count("EventBrowsingPathsUpdate") == 1);
            browsing.PathRefresh(1);
            Assert.Equal(new object[] { 2, "a.pdf", "file", 1, "done", "running" },
                new object[] { (int)browsing.PathCount, browsing.PathName, browsing.PathType, (int)browsing.PathPreload, browsing.PathDownloadStatus, browsing.PathUploadStatus });
            rig.Expect(request, () => browsing.getFilePaths("usb0", "/docs"));
            rig.Expect("08CB8B00");
            Assert.Equal(1, rig.Count("EventBrowsingPathsUpdate"));
            SeedFiles(Json("[{'name':'a.pdf','type':'file','preload':1,'downloadStatus':'running'},{'name':'docs','type':'dir'}]"));
            browsing.getFilePaths("usb0", "/docs");
            Rig.WaitFor(() => rig.Count("EventBrowsingPathsUpdate") == 2);
        }

        [Fact]
        public void DownloadsAndUploadsDropAbortedEntries()
        {
            string downloads = Json("[{'filename':'a.pdf','status':'abort','preload':0},{'filename':'b.pdf','status':'done','preload':1},{'filename':'c.pdf','status':'running','preload':0}]");
            Rig.Device.Seed(string.Format("08CB7B00 0CCB7B{0:X4} {1}", downloads.Length, downloads));
            string uploads = Json("[{'file':'x.doc','status':'aborted'},{'file':'w.doc','status':'aborted'},"
                + "{'file':'y.doc','status':'running','progress':50,'index':2,'target':'usb','sessionid':3,'presentationid':4,'uid':'u1','option':'copy'}]");
            Rig.Device.Seed(string.Format("08CBC10100 0CCBC1{0:X4} {1}", uploads.Length, uploads));
            Rig.Device.Seed("08CBBE00 08CBBE0101");
            Rig.Device.Seed("08CC2E00 08CC2E0102");
            Rig rig = new Rig(browsing: true);
            Browsing browsing = rig.Browsing;
            Rig.WaitFor(() => rig.Count("EventBrowsingDownloadUpdate") > 0 && rig.Count("EventBrowsingUploadUpdate") > 0
                && rig.Count("EventBrowsingUploadStatusUpdate") > 0 && rig.Count("EventBrowsingDownloadStatusUpdate") > 0);
            Assert.Equal(new[] { 2, 1, 1, 2 }, new int[] { browsing.gnDownloads, browsing.gnUploads, browsing.gnUploadStatus, browsing.gnDownloadStatus });
            browsing.DownloadRefresh(2);
            Assert.Equal(new object[] { "c.pdf", "running", 0 }, new object[] { browsing.DownloadName, browsing.DownloadStatus, (int)browsing.DownloadPreload });
            browsing.UploadRefresh(1);
            Assert.Equal(new object[] { "y.doc", "running", 50, 2, "usb", 3, 4, "u1", "copy" }, new object[] { browsing.UploadName, browsing.UploadStatus, (int)browsing.UploadProgress,
                (int)browsing.UploadIndex, browsing.UploadTarget, (int)browsing.UploadSessionID, (int)browsing.UploadPresentationID, browsing.UploadUID, browsing.UploadOption });
            rig.Expect("08CB7B00", browsing.getDownloadPaths);
            rig.Expect("08CBC10100", browsing.getUploadPaths);
        }

        [Fact]
        public void FileActionsReachTheDevice()
        {
            Rig rig = new Rig(browsing: true);
            Browsing browsing = rig.Browsing;
            rig.WaitForLogin();
            rig.Expect(Request("0DCB3C", "usb0", "/a.pdf"), () => browsing.setFileOpen("usb0", "/a.pdf"));
            rig.Expect(Request("0DCB7C", "usb0", "/a.pdf"), () => browsing.setFileDelete("usb0", "/a.pdf"));
            rig.Expect(Request("0DCB87", "usb0", "/a.pdf"), () => browsing.setDownloadDelete("usb0", "/a.pdf"));
            rig.Expect("0DCBBF00050100000005", () => browsing.setFileUpload(5, "\x01"));
            rig.Expect("0DCB46000A02" + Rig.Hex("dropbox/f"), () => browsing.setCloudDownload("dropbox", "/f", "\x02"));
            rig.Expect("0DCBA100080301" + Rig.Hex("usb0/f"), () => browsing.setCloudUpload("usb0", "/f", "\x03"));
            rig.Expect("0DCBBF000A010002" + Rig.Hex("/f") + "0003" + Rig.Hex("nd0"), () => browsing.setFileUploadToNetDrive("nd0", "/f"));
            rig.Expect(Request("0DCBBF", "ftp", "/f"), () => browsing.setFileUploadToFTPDrive("ftp", "/f"));
            rig.Expect(Request("0DCB6A", "usb0", "/f"), () => browsing.setFileUploadToUSBDrive("usb0", "/f"));
        }

        [Fact]
        public void CloudStatusAndUserDataReachBrowsing()
        {
            Rig.Device.Seed("08CB4C00 08CB4C06060504030201");
            SystemTests.SeedUserData(6, 1, 0);
            Rig rig = new Rig(browsing: true);
            Browsing browsing = rig.Browsing;
            Rig.WaitFor(() => rig.Count("EventCloudStatusDataUpdate") > 0 && rig.Count("Browsing.EventUserDataUpdate") > 0);
            Assert.Equal(new short[] { 6, 5, 4, 3, 2, 1 }, new[] { browsing.gnDropboxStatus, browsing.gnGoogleDriveStatus, browsing.gnBoxStatus, browsing.gnJianguoyunStatus, browsing.gnOneDriveStatus, browsing.gnWebDAVStatus });
            Assert.Equal(new short[] { 1, 0, 1, 0, 1, 0 }, new[] { browsing.gnUserDataDropbox, browsing.gnUserDataGoogleDrive, browsing.gnUserDataBox, browsing.gnUserDataJianguoyun, browsing.gnUserDataOneDrive, browsing.gnUserDataWebDAV });
        }
    }
}
