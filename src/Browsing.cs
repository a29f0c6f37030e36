/*
 * Connects a file-browsing screen to a byte-string command channel. Init registers this instance's
 * BrowsingPublisher in the shared subBrowsing table under its number. Subscribe then attaches a
 * Listener to the matching publisher in ProgramMain.mainBrowsing and raises the status and list
 * requests with poll-add codes. Replies reach ReceiveDataHandler, which picks a parser by message
 * prefix: JSON replies fill private lists, binary replies fill public short fields, and an
 * argument-less event is raised. Consumers call MountRefresh, PathRefresh, DownloadRefresh or
 * UploadRefresh with a one-based index to copy one entry into flat public fields. The get and set
 * methods build length-prefixed requests and send them through BrowsingPublisher.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace CynapBase
{
    /// <summary>
    /// Each instance serves the one number given to Init. Its state is per instance, except
    /// subBrowsing, which every instance shares.
    /// </summary>
    public class Browsing
    {
        /// <summary>
        /// One entry of the mounts JSON array. Each property is filled from the key named in its
        /// attribute, and it stays null when that key is absent or null, because deserialization
        /// ignores null values.
        /// </summary>
        private class MountData
        {
            [JsonProperty("name")]
            public string Name { get; set;}
            [JsonProperty("id")]
            public string ID { get; set;}
            [JsonProperty("type")]
            public string Type { get; set;}
            [JsonProperty("status")]
    		public string Status { get; set;}
            [JsonProperty("perms")]
    		public string Permissions { get; set;}
        }

        /// <summary>
        /// One file or folder entry of a path listing. A status string stays null when its key is
        /// missing, and a short field keeps its default of 0. Those are the values that
        /// PathRefresh's null and non-negative checks see.
        /// </summary>
        private class PathData
        {
            [JsonProperty("name")]
            public string Name { get; set;}
            [JsonProperty("type")]
            public string Type { get; set;}
            [JsonProperty("preload")]
            public short Preload { get; set;}
            [JsonProperty("downloadStatus")]
            public string DownloadStatus { get; set;}
            [JsonProperty("USBUploadStatus")]
            public string USBUploadStatus { get; set;}
            [JsonProperty("FTPUploadStatus")]
            public string FTPUploadStatus { get; set;}
            [JsonProperty("dropboxUploadStatus")]
            public string dropboxUploadStatus { get; set;}
            [JsonProperty("gdriveUploadStatus")]
            public string gdriveUploadStatus { get; set;}
            [JsonProperty("boxUploadStatus")]
            public string boxUploadStatus { get; set;}
            [JsonProperty("jianguoyunUploadStatus")]
            public string jianguoyunUploadStatus { get; set;}
            [JsonProperty("netdrive0UploadStatus")]
            public string netdrive0UploadStatus { get; set;}
            [JsonProperty("netdrive1UploadStatus")]
            public string netdrive1UploadStatus { get; set;}
            [JsonProperty("netdrive2UploadStatus")]
            public string netdrive2UploadStatus { get; set;}
            [JsonProperty("netdrive3UploadStatus")]
            public string netdrive3UploadStatus { get; set;}
            [JsonProperty("netdrive4UploadStatus")]
            public string netdrive4UploadStatus { get; set;}
            [JsonProperty("netdrive5UploadStatus")]
            public string netdrive5UploadStatus { get; set;}
            [JsonProperty("netdrive6UploadStatus")]
            public string netdrive6UploadStatus { get; set;}
            [JsonProperty("netdrive7UploadStatus")]
            public string netdrive7UploadStatus { get; set;}
            [JsonProperty("netdrive8UploadStatus")]
            public string netdrive8UploadStatus { get; set;}
            [JsonProperty("netdrive9UploadStatus")]
            public string netdrive9UploadStatus { get; set;}
            [JsonProperty("USBUploadProgress")]
            public short USBUploadProgress { get; set;}
            [JsonProperty("FTPUploadProgress")]
            public short FTPUploadProgress { get; set;}
            [JsonProperty("dropboxUploadProgress")]
            public short dropboxUploadProgress { get; set;}
            [JsonProperty("gdriveUploadProgress")]
            public short gdriveUploadProgress { get; set;}
            [JsonProperty("boxUploadProgress")]
            public short boxUploadProgress { get; set;}
            [JsonProperty("jianguoyunUploadProgress")]
            public short jianguoyunUploadProgress { get; set;}
            [JsonProperty("netdrive0UploadProgress")]
            public short netdrive0UploadProgress { get; set;}
            [JsonProperty("netdrive1UploadProgress")]
            public short netdrive1UploadProgress { get; set;}
            [JsonProperty("netdrive2UploadProgress")]
            public short netdrive2UploadProgress { get; set;}
            [JsonProperty("netdrive3UploadProgress")]
            public short netdrive3UploadProgress { get; set;}
            [JsonProperty("netdrive4UploadProgress")]
            public short netdrive4UploadProgress { get; set;}
            [JsonProperty("netdrive5UploadProgress")]
            public short netdrive5UploadProgress { get; set;}
            [JsonProperty("netdrive6UploadProgress")]
            public short netdrive6UploadProgress { get; set;}
            [JsonProperty("netdrive7UploadProgress")]
            public short netdrive7UploadProgress { get; set;}
            [JsonProperty("netdrive8UploadProgress")]
            public short netdrive8UploadProgress { get; set;}
            [JsonProperty("netdrive9UploadProgress")]
            public short netdrive9UploadProgress { get; set;}
        }

        /// <summary>
        /// One download list entry. DownloadsJSON compares Status with the literal "abort" to
        /// decide which entries to drop.
        /// </summary>
        private class DownloadData
        {
            [JsonProperty("filename")]
            public string Name { get; set;}
            [JsonProperty("status")]
            public string Status { get; set;}
            [JsonProperty("preload")]
            public short Preload { get; set;}
        }

        /// <summary>
        /// One upload list entry. UploadsJSON drops entries whose Status is "aborted" before it
        /// takes the count.
        /// </summary>
        private class UploadData
        {
            [JsonProperty("file")]
            public string Name { get; set;}
            [JsonProperty("status")]
            public string Status { get; set;}
            [JsonProperty("progress")]
            public short Progress { get; set;}
            [JsonProperty("index")]
            public short Index { get; set;}
            [JsonProperty("target")]
            public string Target { get; set;}
            [JsonProperty("sessionid")]
            public short SessionID { get; set;}
            [JsonProperty("presentationid")]
            public short PresentationID { get; set;}
            [JsonProperty("uid")]
            public string UID { get; set;}
            [JsonProperty("option")]
            public string Option { get; set;}
        }

        #region Constants

        /// <summary>
        /// Subscribe raises these requests as polled items and Unsubscribe removes them.
        /// getDownloadPaths and getUploadPaths also send the two list requests directly.
        /// </summary>
        const string GET_DOWNLOAD_LIST = "\x08\xCB\x7B\x00";      // GET
        const string GET_UPLOAD_LIST = "\x08\xCB\xC1\x01\x00";    // GET
        /// <summary>
        /// ReceiveDataHandler matches upload and download status replies against these two strings
        /// minus their last character, written out as literals there.
        /// </summary>
        const string GET_UPLOAD_STATUS = "\x08\xCB\xBE\x00";      // GET FEEDBACK
        const string GET_DOWNLOAD_STATUS = "\x08\xCC\x2E\x00";    // GET FEEDBACK
        const string GET_MOUNTS_LIST = "\x08\xCB\x3D\x00";        // GET

        /// <summary>
        /// These are reply prefixes that ReceiveDataHandler tests with StartsWith. GET_FILES is
        /// also the request prefix in getFilePaths. GET_FILES_EXTENDED is four characters long and
        /// the others are three, but replies with either file prefix go to ProcessFilesCommand.
        /// </summary>
        const string GET_MOUNTS = "\x0C\xCB\x3D";                 // RETURN
        const string GET_FILES = "\x0C\xCB\x3E";                 // RETURN
        const string GET_FILES_EXTENDED = "\x0A\x01\xCB\x3E";     // RETURN
        const string GET_DOWNLOAD_HEADER = "\x0C\xCB\x7B";        // RETURN
        const string GET_UPLOAD_HEADER = "\x0C\xCB\xC1";          // RETURN
        /// <summary>
        /// This is polled at medium priority. Its replies are recognized by its first three
        /// characters.
        /// </summary>
        const string GET_CLOUD_STATUS = "\x08\xCB\x4C\x00";       // RETURN

        /// <summary>
        /// These are action request prefixes. Each builder below appends two characters that carry
        /// the payload length, and then the payload itself.
        /// </summary>
        const string SET_OPEN_FILE = "\x0D\xCB\x3C";              // SET AND GO
        const string SET_DELETE_FILE = "\x0D\xCB\x7C";            // SET AND GO
        const string SET_USB_UPLOAD = "\x0D\xCB\x6A";             // SET AND GO
        const string SET_FTP_UPLOAD = "\x0D\xCB\x66";             // SET AND GO
        const string SET_FILE_UPLOAD = "\x0D\xCB\xBF";            // SET AND GO
        const string SET_CLOUD_UPLOAD = "\x0D\xCB\xA1";           // SET AND GO
        const string SET_CLOUD_DOWNLOAD = "\x0D\xCB\x46";          // SET AND GO
        const string SET_DOWNLOAD_DELETE = "\x0D\xCB\x87";        // SET AND GO
        #endregion

        #region Events

        /// <summary>
        /// These events are raised with null EventArgs. Handlers read the public fields updated
        /// just before, such as MountCount, PathCount, gnUploads or gnDropboxStatus.
        /// </summary>
        public event EventHandler EventBrowsingDrivesUpdate;
        public event EventHandler EventBrowsingPathsUpdate;
        public event EventHandler EventBrowsingUploadStatusUpdate;
        public event EventHandler EventBrowsingDownloadStatusUpdate;
        public event EventHandler EventUserDataUpdate;
        public event EventHandler EventCloudStatusDataUpdate;
        public event EventHandler EventBrowsingUploadUpdate;
        public event EventHandler EventBrowsingDownloadUpdate;
        /// <summary>
        /// ProcessSourceSelect raises these two events for select type 1 and 2 respectively.
        /// </summary>
        public event EventHandler EventSourceLocalSelected;
        public event EventHandler EventSourceCloudSelected;
        #endregion

        #region Globals
        //Used for Communication With Publisher/Subscriber
        public Publisher BrowsingPublisher = new Publisher();
        /// <summary>
        /// This listener receives replies from _publisher once Subscribe attaches it, and
        /// ReceiveDataHandler is hooked to its Response event.
        /// </summary>
        private Listener _listener = new Listener();
        /// <summary>
        /// This table is shared by all instances and keyed by the Init number. Dictionary.Add
        /// throws ArgumentException if two calls to Init use the same number.
        /// </summary>
        public static Dictionary<int, Publisher> subBrowsing = new Dictionary<int, Publisher>();
        /// <summary>
        /// Subscribe sets this from ProgramMain.mainBrowsing, and Unsubscribe reuses it to detach
        /// from the same publisher.
        /// </summary>
        public Publisher _publisher;
        /// <summary>
        /// This is the key given to Init. Subscribe uses it to look up the publisher, so Init has
        /// to run first.
        /// </summary>
        short gnNumber;

        //Subscribing flag (0x0)Unsubscribed (0x1)Subscribed
        short gnSubscribingStatus;
        #endregion

        #region Drives
        // Drive Globals
        List<MountData> Mounts = new List<MountData>();
        /// <summary>
        /// These hold a copy of the one Mounts entry that MountRefresh last selected.
        /// </summary>
        public string MountName;
        public string MountID;
        public string MountType;
        public string MountStatus;
        public string MountPermissions;
        /// <summary>
        /// Entry count from the last MountsJSON parse that completed.
        /// </summary>
        public short MountCount;
        #endregion

        #region Paths
        // Path Globals
        List<PathData> Paths = new List<PathData>();
        /// <summary>
        /// This is a snapshot of the last listing that raised EventBrowsingPathsUpdate. PathsJSON
        /// compares each new listing against it.
        /// </summary>
        List<PathData> oldPaths = new List<PathData>();
        /// <summary>
        /// PathRefresh fills these for one entry, substituting an empty string or 0 when a value is
        /// missing.
        /// </summary>
        public string PathName;
        public string PathType;
        public short PathPreload;
        public string PathDownloadStatus;
        public string PathUploadStatus;
        public short PathUploadProgress;
        /// <summary>
        /// Entry count of the latest parsed listing. It is set even when no update event follows.
        /// </summary>
        public short PathCount;
        /// <summary>
        /// Entry count of oldPaths, recomputed on every parse so the counts can be compared.
        /// </summary>
        short oldPathCount;
        #endregion

        #region Downloads
        /// <summary>
        /// ProcessDownloadStatusCommand stores byte 4 of the last download status reply here.
        /// </summary>
        public short gnDownloadStatus;
        /// <summary>
        /// Count from the last downloads list. ProcessDownloadsCommand compares the new count with
        /// it to decide whether to raise an event.
        /// </summary>
        public short gnDownloads;

        /// <summary>
        /// The whole list is replaced on every successful parse, with aborted entries removed.
        /// </summary>
        List<DownloadData> Downloads = new List<DownloadData>();
        /// <summary>
        /// DownloadRefresh fills these from one Downloads entry.
        /// </summary>
        public string DownloadName;
        public string DownloadStatus;
        public short DownloadPreload;
        /// <summary>
        /// Holds the same value that DownloadsJSON returns when it succeeds.
        /// </summary>
        public short DownloadCount;
        #endregion

        #region Uploads
        /// <summary>
        /// ProcessUploadStatusCommand stores byte 4 of the last upload status reply here.
        /// </summary>
        public short gnUploadStatus;
        /// <summary>
        /// Count from the last uploads list. ProcessUploadsCommand compares the new count with it
        /// to decide whether to raise an event.
        /// </summary>
        public short gnUploads;

        /// <summary>
        /// The whole list is replaced on every successful parse, with aborted entries removed.
        /// </summary>
        List<UploadData> Uploads = new List<UploadData>();
        /// <summary>
        /// UploadRefresh fills these from one Uploads entry.
        /// </summary>
        public string UploadName;
        public string UploadStatus;
        public short UploadProgress;
        public short UploadIndex;
        public string UploadTarget;
        public short UploadSessionID;
        public short UploadPresentationID;
        public string UploadUID;
        public string UploadOption;
        /// <summary>
        /// Holds the same value that UploadsJSON returns when it succeeds.
        /// </summary>
        public short UploadCount;

        /// <summary>
        /// ProcessCloudStatusData fills these from bytes 4 through 9 of the cloud status reply, in
        /// this field order.
        /// </summary>
        public short gnDropboxStatus;
		public short gnGoogleDriveStatus;
		public short gnBoxStatus;
		public short gnJianguoyunStatus;
		public short gnOneDriveStatus;
        public short gnWebDAVStatus;

        /// <summary>
        /// ProcessUserData fills these from bytes 3 through 8 of the user data reply, in this field
        /// order.
        /// </summary>
        public short gnUserDataDropbox;
		public short gnUserDataGoogleDrive;
		public short gnUserDataBox;
		public short gnUserDataJianguoyun;
		public short gnUserDataOneDrive;
        public short gnUserDataWebDAV;
        #endregion

        /// <summary>
        /// This must run before Subscribe. It stores the number that Subscribe uses as the key into
        /// ProgramMain.mainBrowsing, and it publishes BrowsingPublisher in subBrowsing under the
        /// same key. A second call with the same number, from any instance, makes Dictionary.Add
        /// throw.
        /// </summary>
        public void Init(short nNumber)
        {
            gnNumber = nNumber;
            subBrowsing.Add(gnNumber, BrowsingPublisher);
        }
        #region Subscribing
        /// <summary>
        /// Does nothing when already subscribed. The flag is set only after every step succeeds, so
        /// an exception is logged and leaves the flag at 0, which lets a later call run the steps
        /// again.
        /// </summary>
        public void Subscribe()
        {
            if (gnSubscribingStatus == 0)
            {
                try
				{
					// This looks up the publisher by the Init number. A failure here jumps to the
					// catch before the listener is attached.
					_publisher = ProgramMain.mainBrowsing[gnNumber];
					_listener.Subscribe(_publisher);
					// The handler is attached after subscribing to the publisher, so replies from
					// that publisher reach ReceiveDataHandler.
					_listener.Response += new EventHandler<RaiseArgs>(ReceiveDataHandler);
					//START POLLING
					BrowsingPublisher.RaiseEvent(GET_UPLOAD_STATUS, (short)ReceiveType.pollHighAdd);
            		// With the line before, this raises the upload and download status requests
            		// with the high poll code. The list and cloud status requests use the medium
            		// code, and mounts use the low code.
            		BrowsingPublisher.RaiseEvent(GET_DOWNLOAD_STATUS, (short)ReceiveType.pollHighAdd);
            		BrowsingPublisher.RaiseEvent(GET_DOWNLOAD_LIST, (short)ReceiveType.pollMedAdd);
            		BrowsingPublisher.RaiseEvent(GET_UPLOAD_LIST, (short)ReceiveType.pollMedAdd);
        			BrowsingPublisher.RaiseEvent(GET_CLOUD_STATUS, (short)ReceiveType.pollMedAdd);
					BrowsingPublisher.RaiseEvent(GET_MOUNTS_LIST, (short)ReceiveType.pollLowAdd);
                    // The flag is set last, so it reflects only a subscription in which every step
                    // completed.
                    gnSubscribingStatus = 1;
                }
                catch (Exception e)
                {
                    ErrorLog.Error("[Browsing]---[Subscribe] Receive exception Error: {0}",e.Message);
                }
            }
        }
        /// <summary>
        /// Undoes Subscribe: it detaches the listener, removes the handler and raises each of the
        /// six polled requests with its matching remove code. The flag returns to 0 even when a
        /// step throws, so a second call does not retry a failed unsubscribe.
        /// </summary>
        public void Unsubscribe()
        {
            if (gnSubscribingStatus == 1)
            {
                try
                {
					_listener.Unsubscribe(_publisher);
					// Removing with a new delegate instance works, because delegates with the same
					// target and method compare equal.
					_listener.Response -= new EventHandler<RaiseArgs>(ReceiveDataHandler);
					BrowsingPublisher.RaiseEvent(GET_UPLOAD_STATUS, (short)ReceiveType.pollHighRemove);
					BrowsingPublisher.RaiseEvent(GET_DOWNLOAD_STATUS, (short)ReceiveType.pollHighRemove);
					BrowsingPublisher.RaiseEvent(GET_DOWNLOAD_LIST, (short)ReceiveType.pollMedRemove);
					BrowsingPublisher.RaiseEvent(GET_UPLOAD_LIST, (short)ReceiveType.pollMedRemove);
					BrowsingPublisher.RaiseEvent(GET_CLOUD_STATUS, (short)ReceiveType.pollMedRemove);
					BrowsingPublisher.RaiseEvent(GET_MOUNTS_LIST, (short)ReceiveType.pollLowRemove);
                }
                catch (Exception e)
                {
                    ErrorLog.Error("[Browsing]---[Unsubscribe] Receive exception Error: {0}",e.Message);
                }
                gnSubscribingStatus = 0;
            }
        }
#endregion
        #region Process Incomming Messages
        /// <summary>
        /// Sends a request through this instance's BrowsingPublisher with no extra code.
        /// </summary>
        private void PassToMainQueue(string sData)
        {
            BrowsingPublisher.RaiseEvent(sData);
        }

        /// <summary>
        /// Sends text together with a ReceiveType code. It is used for queue placement and for the
        /// popup and connect requests.
        /// </summary>
        private void PassToMainQueue(string sData, short nNumber)
        {
            BrowsingPublisher.RaiseEvent(sData, nNumber);
        }

        // Receive Event Handler
        private void ReceiveDataHandler(object sender, RaiseArgs e)
        {
            // Dispatches by prefix in this order. The first match wins, a message matching none is
            // dropped, and each parser checks its own minimum length.
            string data = e.Message;
            if (data.StartsWith(GET_MOUNTS)) // Return mounts list
            { ProcessMountsCommand(data);} 
            else if (data.StartsWith(GET_FILES))// Stream file paths data
            { ProcessFilesCommand(data); }
            else if (data.StartsWith(GET_FILES_EXTENDED))// Stream file paths data
            { ProcessFilesCommand(data); }
            else if (data.StartsWith(GET_UPLOAD_HEADER))// Stream uploads data
            { ProcessUploadsCommand(data); }
            else if (data.StartsWith(GET_DOWNLOAD_HEADER))// Stream downloads data
            { ProcessDownloadsCommand(data); }
            else if (data.StartsWith("\x08\xCB\xBE"))// Stream upload status data
            { ProcessUploadStatusCommand(data); }
            else if (data.StartsWith("\x08\xCC\x2E"))// Stream download status data
            { ProcessDownloadStatusCommand(data); }
            else if (data.StartsWith("\xFF\xFF\xEB"))// Stream user data
            { ProcessUserData(data); }
            else if (data.StartsWith("\x08\xCB\x4C"))// Stream cloud status data
            { ProcessCloudStatusData(data); }
            else if (data.StartsWith("\xFF\xFF\xFE"))// Stream source select command
            { ProcessSourceSelect(data); }
        }

        // Process Souce Select Command Response
        private void ProcessSourceSelect(string sData)
        {
            // At least four characters are needed to read index 3.
            if (sData.Length >= 4)
            {
                // Latin-1 maps each character up to 0xFF to one byte, so byte indexes line up with
                // character positions.
                byte[] strdata = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);
                short nSelectType = strdata[3];

                // Type 1 raises the local event and type 2 the cloud event. Any other value raises
                // nothing.
                if (nSelectType == 1)
                { EventSourceLocalSelected(this, null); }
                else if (nSelectType == 2)
                { EventSourceCloudSelected(this, null); }

            }
        }
        // Process Mounts Command Response
        private void ProcessMountsCommand(string sData)
        {
            // Skips the three-character GET_MOUNTS prefix plus two more characters. A reply of
            // exactly five characters leaves an empty JSON string.
            if (sData.Length >= 5)
            {
                string sJSONData = sData.Substring(5, sData.Length - 5);
                MountsJSON(sJSONData);
                // This is raised after MountsJSON even when parsing fails, since MountsJSON
                // catches its own errors. If deserialization throws, Mounts and MountCount keep
                // their earlier values.
                EventBrowsingDrivesUpdate(this, null);

            }
        }

        // Process Files Command Response
        private void ProcessFilesCommand(string sData)
        {
            // Skips eight characters for either file prefix, then parses the rest as a JSON array.
            if (sData.Length >= 8)
            {
                string sJSONData = sData.Substring(8, sData.Length - 8);
                // PathsJSON decides whether EventBrowsingPathsUpdate fires, so an unchanged
                // listing raises nothing.
                PathsJSON(sJSONData);
            }
        }

        // Process Files Command Response
        private void ProcessFilesExtendedCommand(string sData)
        {
            if (sData.Length >= 8)
            {
                string sJSONData = sData.Substring(8, sData.Length - 8);
                PathsJSON(sJSONData);
            }
        }

        // Process Upload Status Command Response
        private void ProcessUploadStatusCommand(string sData)
        {
            // Reads byte 4 as the status code. The event fires on every reply, whether or not the
            // value changed.
            if(sData.Length >= 5)
            {
                    byte[] strdata = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);
                    gnUploadStatus =  strdata[4];
                EventBrowsingUploadStatusUpdate(this, null);
            }
        }

        // Process Download Status Command Response
        private void ProcessDownloadStatusCommand(string sData)
        {
            // Reads byte 4 as the status code. The event fires on every reply, whether or not the
            // value changed.
            if(sData.Length >= 5)
            {
                    byte[] strdata = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);
                    gnDownloadStatus =  strdata[4];
                EventBrowsingDownloadStatusUpdate(this, null);
            }
        }

        // Process Uploads Command Response
        private void ProcessUploadsCommand(string sData)
        {
            // Skips five characters and keeps the previous count so the two counts can be
            // compared.
            if (sData.Length >= 5)
            {
                string sJSONData = sData.Substring(5, sData.Length - 5);
                short nLastUploads = gnUploads;
                gnUploads = UploadsJSON(sJSONData);
               
                // The event fires while the list has entries, and once more on the reply that
                // empties it. For example, counts 2 then 0 fire, but 0 then 0 do not.
                if(gnUploads > 0 || nLastUploads > 0)
                {
                    EventBrowsingUploadUpdate(this, null);
                }
            }
        }

        // Process Downloads Command Response
        private void ProcessDownloadsCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                string sJSONData = sData.Substring(5, sData.Length - 5);
                short nLastDownloads = gnDownloads;
                gnDownloads = DownloadsJSON(sJSONData);
                
                // Uses the same rule as uploads: the event fires for a non-empty list and once on
                // the reply that empties it.
                if(gnDownloads > 0 || nLastDownloads > 0)
                {
                    EventBrowsingDownloadUpdate(this, null);
                }
            }
        }

        // Process Cloud Status Data
        private void ProcessCloudStatusData(string sData)
        {
            // The six status bytes sit at indexes 4 to 9, so at least ten characters are needed.
            if(sData.Length >= 10)
            {
                byte[] strdata = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);
                
                gnDropboxStatus = strdata[4];
                gnGoogleDriveStatus = strdata[5];
                gnBoxStatus = strdata[6];
                gnJianguoyunStatus = strdata[7];
                gnOneDriveStatus = strdata[8];
                gnWebDAVStatus = strdata[9];

                EventCloudStatusDataUpdate(this, null);
            }
        }

        // Process User Data
        private void ProcessUserData(string sData)
        {
            if(sData.Length >= 5)
            {
                // Reads the six flags from indexes 3 to 8.
                byte[] strdata = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);
                
                gnUserDataDropbox = strdata[3];
                gnUserDataGoogleDrive = strdata[4];
                gnUserDataBox = strdata[5];
                gnUserDataJianguoyun = strdata[6];
                gnUserDataOneDrive = strdata[7];
                gnUserDataWebDAV = strdata[8];

                EventUserDataUpdate(this, null);
            }
        }
        #endregion
        #region External Functions
        // Public function to refresh path source data
        public void getFilePaths(string sDrive, string sFilePath)
        {
			// The length counts the characters of drive and path together; for example, "usb" plus
			// "/docs" gives 8. BitConverter returns bytes in machine order, so on a little-endian
			// machine [1] then [0] writes 0x00, 0x08, high byte first. Only the low two bytes are
			// sent, so lengths above 65535 lose their upper part.
			int nTWOBYTE = sDrive.Length + sFilePath.Length;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            // Drive and path are joined with no separator, so any separator has to be part of the
            // arguments.
            string sData = GET_FILES + (char)byteRead[1] + (char)byteRead[0] + sDrive + sFilePath;
            PassToMainQueue(sData);
        }

        // Public function to refresh download path source data
        public void getDownloadPaths()
        {
            // Sends a one-off list request in addition to the polled one. The reply is handled by
            // ProcessDownloadsCommand.
            PassToMainQueue(GET_DOWNLOAD_LIST);
        }

        // Public function to refresh upload path source data
        public void getUploadPaths()
        {
            // Sends a one-off list request in addition to the polled one. The reply is handled by
            // ProcessUploadsCommand.
            PassToMainQueue(GET_UPLOAD_LIST);
        }
	
   		// Public function to set open file preview
        public void setFileOpen(string sDrive,string sFilePath)
        {
			// Uses the same length prefix and drive-plus-path layout as getFilePaths, under the
			// open prefix.
			int nTWOBYTE = sDrive.Length + sFilePath.Length;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            string sData = SET_OPEN_FILE + (char)byteRead[1] + (char)byteRead[0] + sDrive + sFilePath;
            PassToMainQueue(sData);
        }
	
        // Public function to set delete file
        public void setFileDelete(string sDrive,string sFilePath)
        {
			// Uses the same length prefix and drive-plus-path layout as getFilePaths, under the
			// delete prefix.
			int nTWOBYTE = sDrive.Length + sFilePath.Length;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            string sData = SET_DELETE_FILE + (char)byteRead[1] + (char)byteRead[0] + sDrive + sFilePath;
            PassToMainQueue(sData);
        }

        // Public function to set delete download file
        public void setDownloadDelete(string sDrive,string sFilePath)
        {
			// Uses the same length prefix and drive-plus-path layout as getFilePaths, under the
			// download delete prefix.
			int nTWOBYTE = sDrive.Length + sFilePath.Length;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            string sData = SET_DOWNLOAD_DELETE + (char)byteRead[1] + (char)byteRead[0] + sDrive + sFilePath;
            PassToMainQueue(sData);
        }

        // Public function to set file upload action
        public void setFileUpload(int nUploadIndex, string sAction)
        {
			// The literal length 0x00 0x05 counts one action character plus four index bytes, so
			// sAction is expected to be a single character. On a little-endian machine, [3] down
			// to [0] writes the index high byte first, so index 3 becomes 00 00 00 03.
			byte[] byteRead = BitConverter.GetBytes(nUploadIndex);

            String sData = SET_FILE_UPLOAD + "\x00" + "\x05" + sAction + (char)byteRead[3] + (char)byteRead[2] + (char)byteRead[1] + (char)byteRead[0];
            PassToMainQueue(sData);
        }

        // Public function to set cloud download
        public void setCloudDownload(string sDrive,string sFilePath, string sAction)
        {
			// The extra 1 counts sAction, which comes before the drive and path, so sAction is
			// expected to be one character. For example, "d" with "cloud" and "/a.txt" gives 5 + 6
			// + 1 = 12.
			int nTWOBYTE = sDrive.Length + sFilePath.Length + 1;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            String sData = SET_CLOUD_DOWNLOAD + (char)byteRead[1] + (char)byteRead[0] + sAction + sDrive + sFilePath;
            PassToMainQueue(sData);
        }

        // Public function to set cloud upload
        public void setCloudUpload(string sDrive,string sFilePath, string sType)
        {
			// The extra 2 counts sType and the fixed 0x01 written after it, so sType is expected
			// to be one character.
			int nTWOBYTE = sDrive.Length + sFilePath.Length + 2;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            String sData = SET_CLOUD_UPLOAD + (char)byteRead[1] + (char)byteRead[0] + sType + "\x01" + sDrive + sFilePath ;
            PassToMainQueue(sData);
            // Follows the command with an upload status request raised with the addToQueueEnd
            // code.
            PassToMainQueue(GET_UPLOAD_STATUS, (short)ReceiveType.addToQueueEnd);
        }

        // Public function to set upload
        public void setFileUploadToNetDrive(string sNetDrive, string sFilePath)
        {
			// The extra 5 covers the 0x01 marker plus a two-character length before each of the
			// path and the drive name. For example, path "/a.pdf" (6) and drive "nd0" (3) give 6 +
			// 3 + 5 = 14.
			int nTWOBYTE = sNetDrive.Length + sFilePath.Length + 5;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            // The file path comes before the drive name, the reverse of the parameter order. Each
            // string carries its own length, high part first.
            String sData = SET_FILE_UPLOAD + (char)byteRead[1] + (char)byteRead[0] + ("\x01") + (char)(sFilePath.Length >> 8) + (char)sFilePath.Length + sFilePath + (char)(sNetDrive.Length >> 8)
			+ (char)sNetDrive.Length + sNetDrive;
            PassToMainQueue(sData);
            PassToMainQueue(GET_UPLOAD_STATUS, (short)ReceiveType.addToQueueEnd);
        }

        // Public function to set upload
        public void setFileUploadToFTPDrive(string sDrive,string sFilePath)
        {
			// Uses the same drive-plus-path layout as getFilePaths under the file upload prefix,
			// then queues an upload status request.
			int nTWOBYTE = sDrive.Length + sFilePath.Length;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            String sData = SET_FILE_UPLOAD + (char)byteRead[1] + (char)byteRead[0] + sDrive + sFilePath ;
            PassToMainQueue(sData);
            PassToMainQueue(GET_UPLOAD_STATUS, (short)ReceiveType.addToQueueEnd);
        }

        // Public function to set uploadto USB
        public void setFileUploadToUSBDrive(string sDrive,string sFilePath)
        {
			// Uses the same drive-plus-path layout as getFilePaths under the USB upload prefix,
			// then queues an upload status request.
			int nTWOBYTE = sDrive.Length + sFilePath.Length;
			byte[] byteRead = BitConverter.GetBytes(nTWOBYTE);

            String sData = SET_USB_UPLOAD + (char)byteRead[1] + (char)byteRead[0] + sDrive + sFilePath ;
            PassToMainQueue(sData);
            PassToMainQueue(GET_UPLOAD_STATUS, (short)ReceiveType.addToQueueEnd);
        }

        /// <summary>
        /// Each of these show methods passes a fixed text with its own ReceiveType code. The box,
        /// Jianguoyun and WebDAV requests send the same text, so only the code tells them apart.
        /// </summary>
        public void setShowUserData()
			{
						PassToMainQueue("show user data popup", (short)ReceiveType.showUserDataSettings);
			}

		public void setShowBoxLogin()
			{
						PassToMainQueue("show box login popup", (short)ReceiveType.showBoxLoginPage);
			}

		public void setShowJiangouyunLogin()
			{
						PassToMainQueue("show box login popup", (short)ReceiveType.showJianguoyunLoginPage);
			}

		public void setShowWebDAVLogin()
			{
						PassToMainQueue("show box login popup", (short)ReceiveType.showWebDAVLoginPage);
			}
		
		/// <summary>
		/// nCloudDrive has to equal one of the three ReceiveType connect codes. Any other value
		/// sends nothing.
		/// </summary>
		public void setConnectCloudDrive(short nCloudDrive)
			{
					switch(nCloudDrive)
					{
						case (short)ReceiveType.connectDropbox:
							PassToMainQueue("connect dropbox", (short)ReceiveType.connectDropbox);
						break;
						
						case (short)ReceiveType.connectGoogleDrive:
							PassToMainQueue("connect google drive", (short)ReceiveType.connectGoogleDrive);
						break;
						
						case (short)ReceiveType.connectOneDrive:
							PassToMainQueue("connect OneDrive", (short)ReceiveType.connectOneDrive);
						break;
					}
			}

        #endregion
        #region Internal Functions

        // Function to update selected mounts data
        public void MountRefresh(int nIndex)
        {
                // nIndex is one-based, so 1 reads Mounts[0]. An index of 0, or one above
                // MountCount, throws ArgumentOutOfRangeException, which is not caught here.
                MountName = Mounts[nIndex - 1].Name;
                MountID = Mounts[nIndex - 1].ID;
                MountType = Mounts[nIndex - 1].Type;
                MountStatus = Mounts[nIndex - 1].Status;
                MountPermissions = Mounts[nIndex - 1].Permissions;
        }

        // Function to process Mount Data Files JSON
        public void MountsJSON(string sJSONMountData)
        {
            // A null string is ignored, and null values inside the JSON leave properties null
            // instead of failing. If deserialization throws, the exception is logged and the
            // previous list stays in place.
            if (sJSONMountData != null)
            {
                try
                {
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    Mounts = JsonConvert.DeserializeObject<List<MountData>>(sJSONMountData, jsonSerializerSettings);
                    // Convert.ToInt16 throws OverflowException above 32767 entries, and the catch
                    // below logs it.
                    MountCount = Convert.ToInt16(Mounts.Count);
                }
                catch (Exception e)
                {
                    ErrorLog.Error("[Browsing]---[MountsSJON] Exception Error: {0}", e.Message);
                }
            }
        }

        // Function to update selected paths data
        public void PathRefresh(int nIndex)
        {
            // nIndex is one-based, as in MountRefresh.
            PathName = Paths[nIndex - 1].Name;
            PathType = Paths[nIndex - 1].Type;

            // A negative preload is reported as 0, and a missing key also yields 0 because the
            // short property keeps its default.
            if(Paths[nIndex - 1].Preload >= 0) { PathPreload = Paths[nIndex - 1].Preload; }
            else { PathPreload = 0; }

            if(Paths[nIndex - 1].DownloadStatus != null) { PathDownloadStatus = Paths[nIndex - 1].DownloadStatus; }
            else { PathDownloadStatus = ""; }

            // Takes the first non-null upload status in a fixed order: USB, FTP, dropbox, gdrive,
            // box, jianguoyun, then netdrive0 to netdrive9. If all are null it uses an empty
            // string.
            if(Paths[nIndex - 1].USBUploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].USBUploadStatus; }
            else if(Paths[nIndex - 1].FTPUploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].FTPUploadStatus; }
            else if(Paths[nIndex - 1].dropboxUploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].dropboxUploadStatus; }
            else if(Paths[nIndex - 1].gdriveUploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].gdriveUploadStatus; }
            else if(Paths[nIndex - 1].boxUploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].boxUploadStatus; }
            else if(Paths[nIndex - 1].jianguoyunUploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].jianguoyunUploadStatus; }
            else if(Paths[nIndex - 1].netdrive0UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive0UploadStatus; }
            else if(Paths[nIndex - 1].netdrive1UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive1UploadStatus; }
            else if(Paths[nIndex - 1].netdrive2UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive2UploadStatus; }
            else if(Paths[nIndex - 1].netdrive3UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive3UploadStatus; }
            else if(Paths[nIndex - 1].netdrive4UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive4UploadStatus; }
            else if(Paths[nIndex - 1].netdrive5UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive5UploadStatus; }
            else if(Paths[nIndex - 1].netdrive6UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive6UploadStatus; }
            else if(Paths[nIndex - 1].netdrive7UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive7UploadStatus; }
            else if(Paths[nIndex - 1].netdrive8UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive8UploadStatus; }
            else if(Paths[nIndex - 1].netdrive9UploadStatus != null) { PathUploadStatus = Paths[nIndex - 1].netdrive9UploadStatus; }
            else { PathUploadStatus = ""; }

            // Takes the first progress value that is zero or more, in the same order as the
            // status, or 0 if every one is negative.
            if(Paths[nIndex - 1].USBUploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].USBUploadProgress; }
            else if(Paths[nIndex - 1].FTPUploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].FTPUploadProgress; }
            else if(Paths[nIndex - 1].dropboxUploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].dropboxUploadProgress; }
            else if(Paths[nIndex - 1].gdriveUploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].gdriveUploadProgress; }
            else if(Paths[nIndex - 1].boxUploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].boxUploadProgress; }
            else if(Paths[nIndex - 1].jianguoyunUploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].jianguoyunUploadProgress; }
            else if(Paths[nIndex - 1].netdrive0UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive0UploadProgress; }
            else if(Paths[nIndex - 1].netdrive1UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive1UploadProgress; }
            else if(Paths[nIndex - 1].netdrive2UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive2UploadProgress; }
            else if(Paths[nIndex - 1].netdrive3UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive3UploadProgress; }
            else if(Paths[nIndex - 1].netdrive4UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive4UploadProgress; }
            else if(Paths[nIndex - 1].netdrive5UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive5UploadProgress; }
            else if(Paths[nIndex - 1].netdrive6UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive6UploadProgress; }
            else if(Paths[nIndex - 1].netdrive7UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive7UploadProgress; }
            else if(Paths[nIndex - 1].netdrive8UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive8UploadProgress; }
            else if(Paths[nIndex - 1].netdrive9UploadProgress >= 0) { PathUploadProgress = Paths[nIndex - 1].netdrive9UploadProgress; }
            else { PathUploadProgress = 0; }
        }

        // Function to process Data Files JSON
        public void PathsJSON(string sJSONPathData)
        {
            // Replaces Paths on every successful parse, but raises EventBrowsingPathsUpdate only
            // when the listing differs from the oldPaths snapshot. When it does, it also takes a
            // new snapshot.
            if (sJSONPathData != null)
            {
                try
                {
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    Paths = JsonConvert.DeserializeObject<List<PathData>>(sJSONPathData, jsonSerializerSettings);

                     PathCount = Convert.ToInt16(Paths.Count);
                     oldPathCount = Convert.ToInt16(oldPaths.Count);
            
                    // With equal counts, entries are compared by position: name, type, preload,
                    // then download status together with the whole entry serialized to JSON, so
                    // any property difference counts. The first difference takes a snapshot and
                    // raises the event once, then the loop stops. An unchanged three-entry listing
                    // raises nothing.
                    if(PathCount == oldPathCount)
                    {
                        for(short i = 0; i < PathCount; i++)
                        {
                            if(Paths[i].Name == oldPaths[i].Name)
                            {
                                if(Paths[i].Type == oldPaths[i].Type)
                                {
                                    if(Paths[i].Preload == oldPaths[i].Preload)
                                    {
                                        if(Paths[i].DownloadStatus == oldPaths[i].DownloadStatus && JsonConvert.SerializeObject(Paths[i]) == JsonConvert.SerializeObject(oldPaths[i]))
                                        {
                                        }
                                        else
                                        {
                                            // Copies the list itself; the entries are shared with
                                            // Paths, which the next parse replaces rather than
                                            // edits.
                                            oldPaths = new List<PathData>(Paths);
                                            EventBrowsingPathsUpdate(this, null);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                            oldPaths = new List<PathData>(Paths);
                                            EventBrowsingPathsUpdate(this, null);
                                            break;
                                    }
                                }
                                else
                                {
                                            oldPaths = new List<PathData>(Paths);
                                            EventBrowsingPathsUpdate(this, null);
                                            break;
                                }
                            }
                            else
                            {
                                            oldPaths = new List<PathData>(Paths);
                                            EventBrowsingPathsUpdate(this, null);
                                            break;
                            }
                        }
                    }
                    else
                    {
                                            // A different count always raises the event, for
                                            // example 3 old entries and 4 new. The first empty
                                            // listing matches the empty initial snapshot, so it
                                            // raises nothing.
                                            oldPaths = new List<PathData>(Paths);
                                            EventBrowsingPathsUpdate(this, null);
                    }
                }
                catch (Exception e)
                {
                    // A deserialization error leaves Paths, PathCount and oldPaths as they were.
                    ErrorLog.Error("[Browsing]---[PathsJSON] Exception Error: {0}", e.Message);
                }

            }
        }

        // Function to update selected downloads data
        public void DownloadRefresh(int nIndex)
        {
                // This is a one-based index into the filtered Downloads list, so positions follow
                // DownloadCount rather than the raw JSON array.
                DownloadName = Downloads[nIndex - 1].Name;
                DownloadStatus = Downloads[nIndex - 1].Status;
                DownloadPreload = Downloads[nIndex - 1].Preload;
        }

        // Function to process Download Data Files JSON
        public short DownloadsJSON(string sJSONDownloadData)
        {
            // Returns the number of entries left after dropping those with status "abort". It
            // returns 0 for null input or any error, and a deserialization error keeps the
            // previous list.
            if (sJSONDownloadData != null)
            {
                try
                {
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    Downloads = JsonConvert.DeserializeObject<List<DownloadData>>(sJSONDownloadData, jsonSerializerSettings);

                    for(int i=0; i<Downloads.Count;i++)
                    {
                        if(Downloads[i].Status == "abort")
                        {
                            try
                            {
                                Downloads.RemoveAt(i);
                            }
                            catch(Exception e)
                            {
                                ErrorLog.Error("[DownloadsJSON]Exception Error: {0}",e.Message);
                            }
                            // Steps back so the element shifted into slot i is checked too. For
                            // [ok, abort, abort, ok], i=1 removes one entry, returns to 1 and
                            // removes the next, leaving 2.
                            i--;
                        }
                    }
                    // DownloadCount changes only on success. The 0 returned on error reaches
                    // gnDownloads but not this field.
                    DownloadCount = Convert.ToInt16(Downloads.Count);
                    return  DownloadCount;
                }
                catch (Exception e)
                {
                    ErrorLog.Error("[Browsing]---[DownloadsJSON] Exception Error: {0}", e.Message);
                    return 0;    
                }
            }
            else
            {
                return 0;
            }
        }

        // Function to update selected uploads data
        public void UploadRefresh(int nIndex)
        {
                // This is a one-based index into the filtered Uploads list, so positions follow
                // UploadCount.
                UploadName = Uploads[nIndex - 1].Name;
                UploadStatus = Uploads[nIndex - 1].Status;
                UploadProgress = Uploads[nIndex - 1].Progress;
                UploadIndex = Uploads[nIndex - 1].Index;
                UploadTarget = Uploads[nIndex - 1].Target;
                UploadSessionID = Uploads[nIndex - 1].SessionID;
                UploadPresentationID = Uploads[nIndex - 1].PresentationID;
                UploadUID = Uploads[nIndex - 1].UID;
                UploadOption = Uploads[nIndex - 1].Option;
        }

        // Function to process Upload Data Files JSON 
        public short UploadsJSON(string sJSONUploadData)
        {
            // Follows the same procedure as DownloadsJSON, but the status it drops is "aborted",
            // not "abort". It returns 0 for null input or any error.
            if (sJSONUploadData != null)
            {
                try
                {
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    Uploads = JsonConvert.DeserializeObject<List<UploadData>>(sJSONUploadData, jsonSerializerSettings);

                    for(int i=0; i<Uploads.Count;i++)
                    {
                        if(Uploads[i].Status == "aborted")
                        {
                            try
                            {

                                Uploads.RemoveAt(i);
                            }
                            catch(Exception e)
                            {
                                ErrorLog.Error("[Browsing]---[UploadsJSON]Exception Error: {0}",e.Message);
                            }
                            // Keeps i on the element that shifted into the removed slot, so
                            // consecutive aborted entries are all dropped.
                            i--;
                        }
                    }
                    UploadCount = Convert.ToInt16(Uploads.Count);
                    return  UploadCount;
                }
                catch (Exception e)
                {
                    ErrorLog.Error("[Browsing]---[UploadsJSON] Exception Error: {0}", e.Message);
                    return 0;    
                }
            }
            else
            {
                return 0;
            }
        }
        #endregion
    }
}
