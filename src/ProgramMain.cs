/*
 * Drives one device over a WebSocket: it connects, logs in with a password, then runs a timed
 * queue that sends one binary command at a time and waits for the reply to it. Connection, login
 * and heartbeat run as a chain of CTimer stages, each stage disposing the timer of the stage
 * before it, and SocketStatusTrigger moves between them whenever the socket status changes. Each
 * reply goes through ProcessFeedback, which either decodes it into public fields and raises a
 * matching event, or forwards the raw bytes to a module publisher registered under this instance's
 * number in the static maps. Requests from those modules come back through listeners into
 * PollDataHandeling, which edits three priority poll lists or queues one-off commands. Queue and
 * QueueTemp are shared by timer callbacks and callers under gnQueueBlock, and items waiting in
 * QueueTemp reach Queue only on the next dequeue tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronWebSocketClient;
using Crestron.SimplSharp.CrestronSockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CynapBase

{
    /// <summary>
    /// Holds the whole state for one device instance. Only the module maps are static; every
    /// per-device value is an instance field, so several instances can run side by side. The public
    /// g* fields are written by the Process*Command methods just before the matching event is
    /// raised, so an event handler reads the fresh value from the sender.
    /// </summary>
    public class ProgramMain
    {
        /// <summary>
        /// Static maps from device number to this instance's publisher for a module, shared by
        /// every ProgramMain instance. Init adds this instance's publishers under its number, so
        /// each device number must be unique across instances, or Dictionary.Add throws
        /// ArgumentException.
        /// </summary>
        public static Dictionary<int, Publisher> mainAudio = new Dictionary<int, Publisher>();
        public static Dictionary<int, Publisher> mainBrowsing = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainCloudServices = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainFreeze = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainMirroring = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainPresentation = new Dictionary<int, Publisher>();
        public static Dictionary<int, Publisher> mainRecording = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainRemoteControls = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainSources = new Dictionary<int, Publisher>();
        public static Dictionary<int, Publisher> mainStreaming = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainvMeeting = new Dictionary<int, Publisher>();

        public static Dictionary<int, Publisher> mainWindows = new Dictionary<int, Publisher>();
        //Set publishers
        Publisher publisherAudio = new Publisher();

        /// <summary>
        /// The publishers are the outbound path to the modules: Init registers them in the matching
        /// static maps, and the code raises one only when the module's am* flag is set.
        /// </summary>
        Publisher publisherBrowsing = new Publisher();

        Publisher publisherCloudServices = new Publisher();

        Publisher publisherFreeze = new Publisher();

        Publisher publisherMirroring = new Publisher();

        Publisher publisherPresentation = new Publisher();
        Publisher publisherRecording = new Publisher();
        Publisher publisherRemoteControls = new Publisher();

        Publisher publisherSources = new Publisher();
        Publisher publisherStreaming = new Publisher();

        Publisher publishervMeeting = new Publisher();

        Publisher publisherWindows = new Publisher();

        //Set Listeners
        Listener listenerAudio = new Listener();

        /// <summary>
        /// The listeners carry the modules' requests in. Init subscribes one only when that module
        /// has a subscriber entry for the device number, and routes its Response event to a
        /// Receive*Data handler.
        /// </summary>
        Listener listenerBrowsing = new Listener();

        Listener listenerCloudServices = new Listener();

        Listener listenerFreeze = new Listener();

        Listener listenerMirroring = new Listener();

        Listener listenerPresentation = new Listener();
        Listener listenerRecording = new Listener();
        Listener listenerRemoteControls = new Listener();

        Listener listenerSources = new Listener();
        Listener listenerStreaming = new Listener();

        Listener listenervMeeting = new Listener();

        Listener listenerWindows = new Listener();

        //Command constants
        private const int DeQueueDelay = 200; //If poll command not received you can increase this to avoid new command overtake the last one
        
        //Base commands
        private const string LOGINHEADER = "\x09\xCB\x42";

        //Common commands
        private const string GET_BOXNAME = "\x08\xCB\x03\x00"; //Tx -> len: 4, command: 203, index: 3
        private const string GET_POWER_STATUS = "\x08\xCB\x0C\x00"; //Tx -> len: 4, command: 203, index: 12
        private const string GET_PIN_ROOM = "\x08\xCB\x54\x00"; //Tx -> len: 2, command: 203, index: 84
        private const string GET_PIN_BYOD = "\x08\xCB\xE4\x00"; //Tx -> len: 2, command: 203, index: 228
        private const string GET_USER_DATA_STATUS = "\x08\xCB\x8B\x00"; //Tx -> len: 4, command: 203, index: 139
        /// <summary>
        /// ProcessUserDataCommand reads byte 5 of a user data reply and copies the states into the
        /// plain fields when it is 6 and into the *INT fields when it is 7, which are the last
        /// bytes of these two requests.
        /// </summary>
        private const string GET_USER_DATA_SETTINGS_USB = "\x08\xCB\xEB\x01\x06"; //Tx -> len: 4, command: 203, index: 235
        private const string GET_USER_DATA_SETTINGS_INT = "\x08\xCB\xEB\x01\x07"; //Tx -> len: 4, command: 203, index: 235
        
        //CDM specific commands
        private const string GET_FIRMWARE_STATUS = "\x08\xCC\x1A\x00"; //Tx -> len: 4, command: 204, index: 26
        private const string GET_SKYPE_ACCOUNTS = "\x08\xCC\x55\x00"; //Tx -> len: 4, command: 204, index: 85
        private const string GET_OFFICE365_ACCOUNT_STATE = "\x08\xCC\x8F\x00"; //Tx -> len: 4, command: 204, index: 143
        private const string GET_SPLASHSCREEN_MODE = "\x08\xCC\xEF\x00"; //Tx -> len: 2, command: 204, index: 239
        private const string GET_PIP_MODE = "\x08\xCD\x06\x00"; //Tx -> len: 4, command: 205, index: 06
        private const string GET_PIP_STATE = "\x08\xCD\x07\x00"; //Tx -> len: 4, command: 205, index: 07

        //Set commands
        private const string SET_POWER_ON = "\x09\xCB\x0C\x01\x01";
        private const string SET_POWER_OFF = "\x09\xCB\x0C\x01\x00";
        private const string SET_SNAPSHOT = "\x09\xCB\x32\x00";
        
        /// <summary>
        /// Queued by the sendUserSettings* methods, which also clear gnUserDataBypassFlag.
        /// </summary>
        private const string SET_LOAD_USER_SETTINGS = "\x09\xCB\x8B\x01\x01";
        private const string SET_CANCEL_USER_SETTINGS = "\x09\xCB\x8B\x01\x00";
        private const string SET_SAVE_USER_SETTINGS = "\x09\xCB\x48\x00";

        /// <summary>
        /// sendUserSettingsLoad picks one of these two from gnUserDataOffice365 and the caller's
        /// argument.
        /// </summary>
        private const string SET_SKYPE_USE_LOCAL_SETTINGS = "\x09\xCC\x54\x01\x00";
        private const string SET_SKYPE_DONT_USE_LOCAL_SETTINGS = "\x09\xCC\x54\x01\x01";
        
        private const string SET_FIRMWARE_SKIP = "\x09\xCC\x1b\x00";

        private const string SET_WINDOW_OFFICE365_LOCAL = "\x09\xCC\x8F\x01\x00";
        private const string SET_WINDOW_OFFICE365_USER = "\x09\xCC\x8F\x01\x01";
        
        /// <summary>
        /// sendCloseWindows puts all four at the front of QueueTemp one after another, so they
        /// reach the device in reverse order, WINDOW4 first.
        /// </summary>
        private const string SET_CLOSE_WINDOW1 = "\x09\xCB\x28\x02\x00\x00";
        private const string SET_CLOSE_WINDOW2 = "\x09\xCB\x28\x02\x01\x00";
        private const string SET_CLOSE_WINDOW3 = "\x09\xCB\x28\x02\x02\x00";
        private const string SET_CLOSE_WINDOW4 = "\x09\xCB\x28\x02\x03\x00";

        /// <summary>
        /// PollDataHandeling queues these directly only when no cloud services module is
        /// subscribed; otherwise it forwards a marker to that module instead.
        /// </summary>
        private const string SET_DROPBOX_CONNECT = "\x09\xCB\x45\x02\x00\x01";
        private const string SET_GOOGLEDRIVE_CONNECT = "\x09\xCB\x45\x02\x00\x02";
        private const string SET_BOX_CONNECT = "\x09\xCB\x45\x02\x00\x03";
        private const string SET_JIANGUOYUN_CONNECT = "\x09\xCB\x45\x02\x00\x04";
        private const string SET_ONEDRIVE_CONNECT = "\x09\xCB\x45\x02\x00\x05";
        private const string SET_WEBDAV_CONNECT = "\x09\xCB\x45\x02\x00\x06";

        private const string SET_SPLASH_SCREEN_SHOW = "\x09\xCC\xEE\x01\x00";

        /// <summary>
        /// Queued by sendPiPOn, sendPiPOff and sendPiPToggle, each followed by a GET_PIP_STATE at
        /// the end of the pending items so that the feedback fields refresh.
        /// </summary>
        private const string SET_PIP_ON = "\x09\xCD\x07\x01\x01";
        private const string SET_PIP_OFF = "\x09\xCD\x07\x01\x00";

        #region Event Handlers
        /// <summary>
        /// The events carry no data. Each is raised with this as sender and null arguments right
        /// after the related field is updated, so handlers read the field.
        /// </summary>
        public event EventHandler CustomSocketStatus;
        public event EventHandler EventPowerUpdate;
        public event EventHandler EventLoginUpdate;
        public event EventHandler EventUserDataStatusUpdate;
        public event EventHandler EventUserDataUpdate;
        public event EventHandler EventBoxnameUpdate;
        public event EventHandler EventFirmwareUpdate;
        public event EventHandler EventPINRoomUpdate;
        public event EventHandler EventPINBYODUpdate;
        public event EventHandler EventSkypAccountsUpdate;
        public event EventHandler EventOffice365AccountsUpdate;
        public event EventHandler EventSplashScreenUpdate;
        public event EventHandler EventPIPEnabledUpdate;
        public event EventHandler EventPIPFBUpdate; 
        #endregion
        //Variables
        private bool amAudio;
        /// <summary>
        /// The am* flags record which modules subscribed in Init. Every forward to a publisher
        /// checks its flag, so a module without a subscriber entry for this number gets no
        /// feedback.
        /// </summary>
        private bool amBrowsing;
        private bool amCloudServices;
        private bool amFreeze;
        private bool amMirroring;
        private bool amPresentation;
        private bool amRecording;
        private bool amRemoteControls;
        private bool amSources;
        private bool amStreaming;
        private bool amvMeeting;
        private bool amWindows;

        /// <summary>
        /// A value of 1 selects a secure WebSocket on port 443 in SocketConnectClient; any other
        /// value selects a plain one on port 80. It is read on each connection attempt, so set it
        /// before Init, whose first attempt starts with no delay.
        /// </summary>
        public ushort gnConnectionType;
        /// <summary>
        /// True only from the login reply in ProcessFeedback to the next Disconnect; LoginCycle,
        /// HeartbeatCycle and SocketStatusTrigger branch on it.
        /// </summary>
        private bool gnLoginValid;
        public string gsBoxname;

        public ushort gnPowerStatus;

        public short gnUserDataBool;
        /// <summary>
        /// Set from byte 4 of the status reply, or forced to 1 while gnUserDataBypassFlag is set.
        /// </summary>
        public ushort gnUserDataStatus;
        public string gsUserData;

        /// <summary>
        /// Cloud, bookmark and account states for the request ending in 6, copied from the shared
        /// n*State fields by ProcessUserDataCommand.
        /// </summary>
        public short gnUserDataDropbox;
        public short gnUserDataGoogleDrive;
        public short gnUserDataBox;
        public short gnUserDataJianguoyun;
        public short gnUserDataOneDrive;
        public short gnUserDataWebDAV;
        public short gnUserDataBookmarks;
        public short gnUserDataOffice365;
        public short gnUserDataOffice365Local;

        /// <summary>
        /// The same states for the request ending in 7.
        /// </summary>
        public short gnUserDataDropboxINT;
        public short gnUserDataGoogleDriveINT;
        public short gnUserDataBoxINT;
        public short gnUserDataJianguoyunINT;
        public short gnUserDataOneDriveINT;
        public short gnUserDataWebDAVINT;
        public short gnUserDataBookmarksINT;
        public short gnUserDataOffice365INT;
        public short gnUserDataOffice365LocalINT;

        /// <summary>
        /// Indexes into sAccounts of the last entry typed settings and office365. Both read 0 when
        /// no entry matches and also when the match is the first entry.
        /// </summary>
        public short gnSkypeSettings;
        public short gnSkypeOffice365;
        public short gnSkypeOffice365Accounts;

        public short gnOffice365AccountState;

        public ushort gnFirmwareStatus;

        /// <summary>
        /// Show flag and PIN text for each of the two PINs; both are cleared when the reply's byte
        /// 3 is not 5.
        /// </summary>
        public ushort gnShowPINRoom;
        public string gsPINRoom;
        public ushort gnShowPINBYOD;
        public string gsPINBYOD;

        /// <summary>
        /// Replaced by a new list on each successful decode in sAccountsJSON.
        /// </summary>
        public List<SkypeAccounts> sAccounts = new List<SkypeAccounts>();

        /// <summary>
        /// Set to 1 or 0 by the calendar display requests in PollDataHandeling; starts at 0 in the
        /// constructor.
        /// </summary>
        public short gnvMeetingDisplayCalander;
        /// <summary>
        /// Set by the showUserDataSettings request and cleared by each of the three
        /// sendUserSettings* methods. While it is true, ProcessUserDataStatusCommand reports 1
        /// whatever byte 4 holds.
        /// </summary>
        private bool gnUserDataBypassFlag;

        public short gnSplashScreenStatus;

        /// <summary>
        /// gnPiPEnabled holds the mode byte only while the recording or streaming state is 1, and 0
        /// otherwise. gnPiPOnFB and gnPiPOffFB are set together, so exactly one of them is 1 after
        /// any PiP state reply.
        /// </summary>
        public short gnPiPEnabled;
        public short gnPiPOnFB;
        public short gnPiPOffFB;


        /// <summary>
        /// Byte 4 of the latest recording and streaming state replies, kept only to gate
        /// gnPiPEnabled. StreamingState is forced to 0 while vMatrixState is 1.
        /// </summary>
        short RecordingState;
        short StreamingState;
        short vMatrixState;

        #region for socket
        /// <summary>
        /// A new client is created on each connection attempt; Disconnect disposes the previous
        /// one.
        /// </summary>
        Crestron.SimplSharp.CrestronWebSocketClient.WebSocketClient client;
        Crestron.SimplSharp.CrestronWebSocketClient.WebSocketClient.WEBSOCKET_RESULT_CODES response;
        /// <summary>
        /// The last status passed to SocketStatusTrigger. The trigger acts only when a new value
        /// differs from it, so a repeated status is ignored, except for the login retry on a
        /// repeated 2.
        /// </summary>
        public UInt16 SocketGetStatus;
        /// <summary>
        /// The latest reply as a string with one char per byte via latin1, so StartsWith can match
        /// it against the byte-valued command constants.
        /// </summary>
        private string ReceiveBuffer;
        private string ipAddress;
        private string rmsPassword;
        private string LoginCommand;
        /// <summary>
        /// The connection, login and heartbeat stages each own one of these timers; a stage's Start
        /// method disposes the timer of the stage before it.
        /// </summary>
        private CTimer tConnection;
        private CTimer tLogin;
        private CTimer tHeartbeat;
        private int gnConnectionCycleCounter;
        /// <summary>
        /// Heartbeat ticks since the last successful receive; CustomSocketSend resets it on every
        /// processed reply.
        /// </summary>
        private int gnHeartbeatCycleCounter;
        #endregion

        #region Poll and Queue system
        /// <summary>
        /// Fires DequeueToSend. CustomSocketSend stops it during each exchange and resets it
        /// afterwards, so the next dequeue waits for the reply.
        /// </summary>
        public CTimer tDequeue;
        /// <summary>
        /// Steps 1 to 6 through the poll lists each time Queue is empty. The seventh empty tick
        /// resets it to 0 without queueing anything.
        /// </summary>
        private int gnDequeueCycleCounter;
        /// <summary>
        /// Guards Queue and QueueTemp across timer threads and callers. C# locks are re-entrant for
        /// the owning thread, so the nested locks in DequeueToSend do not block themselves.
        /// </summary>
        private object gnQueueBlock = new object();
        /// <summary>
        /// Commands ready to send, taken from the front one per dequeue tick.
        /// </summary>
        private LinkedList<String> Queue = new LinkedList<string>();
        /// <summary>
        /// Pending commands from callers and from the poll lists. After its send, DequeueToSend
        /// appends all of them to the end of Queue and then clears this list. So addToFrontOfQueue
        /// puts an item ahead of other pending items only, not ahead of what Queue already holds.
        /// </summary>
        private LinkedList<String> QueueTemp = new LinkedList<string>();
        /// <summary>
        /// Poll commands by priority. Duplicates are allowed, and every copy is queued on each
        /// cycle of that priority.
        /// </summary>
        List<string> pollHigh = new List<string>();
        List<string> pollMed = new List<string>();
        List<string> pollLow = new List<string>();
        #endregion

        /// <summary>
        /// Working states from the latest user data reply, shared by both request kinds.
        /// ProcessUserDataCommand copies them to the plain or INT fields according to the source
        /// byte, and a state missing from a reply keeps its previous value.
        /// </summary>
        public short nDropBoxState;
        public short nGDriveState;
        public short nBoxState;
        public short nJianguoyunState;
        public short nOnedriveState;
        public short nWebDAVState;
        public short nOffice365State;
        public short nOffice365LocalState;
        public short nBookmarksState;

        public string sAccountName;
        public string sAccountType;
        public short gnNumberOfAccounts;

        /// <summary>
        /// Maps one element of the account JSON array, for example {"type":"settings","name":"x"}.
        /// </summary>
        public class SkypeAccounts
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }


        /// <summary>
        /// Only the calendar flag is set here; connection and polling start in Init.
        /// </summary>
        public ProgramMain()
        {
            gnvMeetingDisplayCalander = 0;
        }

        /// <summary>
        /// Links this instance to the modules under device number nNumber and starts connecting.
        /// Publishers go into the static maps first, then the poll lists are filled and the
        /// connection timer starts, and only then are listeners subscribed for the modules that
        /// have a subscriber entry under the same number. Calling Init twice with one number, on
        /// this or another instance, throws at the first Add before any other state changes.
        /// </summary>
        public void Init(short nNumber, string sipAddress, string password)
        {

            ProgramMain.mainAudio.Add(nNumber, publisherAudio);
            ProgramMain.mainBrowsing.Add(nNumber, publisherBrowsing);
            ProgramMain.mainCloudServices.Add(nNumber, publisherCloudServices);
            ProgramMain.mainFreeze.Add(nNumber, publisherFreeze);
            ProgramMain.mainMirroring.Add(nNumber, publisherMirroring);
            ProgramMain.mainPresentation.Add(nNumber, publisherPresentation);
            ProgramMain.mainRecording.Add(nNumber, publisherRecording);
            ProgramMain.mainSources.Add(nNumber, publisherSources);
            ProgramMain.mainStreaming.Add(nNumber, publisherStreaming);
            ProgramMain.mainvMeeting.Add(nNumber, publishervMeeting);
            ProgramMain.mainWindows.Add(nNumber, publisherWindows);

            // Stored for SocketConnectClient and LoginCycle. The password must stay under 254
            // characters so that both length bytes in the login frame fit in one byte.
            ipAddress = sipAddress;
            rmsPassword = password;

            // Poll lists are filled before connecting, so the first high, medium and low cycles
            // have commands as soon as the login reply starts the dequeue timer.
            initSetupPollLists();
            StartConnection();

            //Listen for TP click events
            if (Audio.subAudio.ContainsKey(nNumber))
            {
                // Hooks the listener to the audio module's subscriber for this number. The same
                // pattern repeats for each module below, and the am flag it sets then enables
                // forwarding to that module's publisher.
                listenerAudio.Subscribe(Audio.subAudio[nNumber]);
                listenerAudio.Response += new EventHandler<RaiseArgs>(ReceiveAudioData);
                amAudio = true;
            }
            if (Browsing.subBrowsing.ContainsKey(nNumber))
            {
                listenerBrowsing.Subscribe(Browsing.subBrowsing[nNumber]);
                listenerBrowsing.Response += new EventHandler<RaiseArgs>(ReceiveBrowsingData);
                amBrowsing = true;
            }
            if (CloudServices.subCloudServices.ContainsKey(nNumber))
            {
                listenerCloudServices.Subscribe(CloudServices.subCloudServices[nNumber]);
                listenerCloudServices.Response += new EventHandler<RaiseArgs>(ReceiveCloudServicesData);
                amCloudServices = true;
            }
            if (Freeze.subFreeze.ContainsKey(nNumber))
            {
                listenerFreeze.Subscribe(Freeze.subFreeze[nNumber]);
                listenerFreeze.Response += new EventHandler<RaiseArgs>(ReceiveFreezeData);
                amFreeze = true;
            }
            if (Mirroring.subMirroring.ContainsKey(nNumber))
            {
                listenerMirroring.Subscribe(Mirroring.subMirroring[nNumber]);
                listenerMirroring.Response += new EventHandler<RaiseArgs>(ReceiveMirroringData);
                amMirroring = true;
            }
            if (Presentation.subPresentation.ContainsKey(nNumber))
            {
                listenerPresentation.Subscribe(Presentation.subPresentation[nNumber]);
                listenerPresentation.Response += new EventHandler<RaiseArgs>(ReceivePresentationData);
                amPresentation = true;
            }
            if (Recording.subRecording.ContainsKey(nNumber))
            {
                listenerRecording.Subscribe(Recording.subRecording[nNumber]);
                listenerRecording.Response += new EventHandler<RaiseArgs>(ReceiveRecordingData);
                amRecording = true;
            }
            if (Sources.subSources.ContainsKey(nNumber))
            {
                listenerSources.Subscribe(Sources.subSources[nNumber]);
                listenerSources.Response += new EventHandler<RaiseArgs>(ReceiveSourcesData);
                amSources = true;
            }
            if (Streaming.subStreaming.ContainsKey(nNumber))
            {
                listenerStreaming.Subscribe(Streaming.subStreaming[nNumber]);
                listenerStreaming.Response += new EventHandler<RaiseArgs>(ReceiveStreamingData);
                amStreaming = true;
            }
            if (vMeeting.subvMeeting.ContainsKey(nNumber))
            {
                listenervMeeting.Subscribe(vMeeting.subvMeeting[nNumber]);
                listenervMeeting.Response += new EventHandler<RaiseArgs>(ReceivevMeetingData);
                amvMeeting = true;
            }
            if (Windows.subWindows.ContainsKey(nNumber))
            {
                listenerWindows.Subscribe(Windows.subWindows[nNumber]);
                listenerWindows.Response += new EventHandler<RaiseArgs>(ReceiveWindowsData);
                amWindows = true;
            }
        }

        #region Command Event Handler
        /// <summary>
        /// Handles each request from the module listeners by its ReceiveType: poll list edits,
        /// queue inserts, a few local flags, and login page markers for cloud services. Nothing is
        /// sent from here; commands reach the device only through QueueTemp and the dequeue timer.
        /// A type that matches no branch is treated as a front-of-queue insert of Message, so an
        /// unlisted type still reaches the device.
        /// </summary>
        private void PollDataHandeling(short CommandType, string Message)
        {
            if (CommandType == (short)ReceiveType.pollHighAdd)
            {
                //1 for high priority polling
                pollAdd(Message, 1);
            }
            else if (CommandType == (short)ReceiveType.pollMedAdd)
            {
                //2 for medium priority polling
                pollAdd(Message, 2);
            }
            else if (CommandType == (short)ReceiveType.pollLowAdd)
            {

                //3 for low priority polling
                pollAdd(Message, 3);
            }
            else if (CommandType == (short)ReceiveType.pollHighRemove)
            {
                // List.Remove deletes only the first matching copy, so a command added twice is
                // still polled once after one removal.
                pollRemove(Message, 1);
            }
            else if (CommandType == (short)ReceiveType.pollMedRemove)
            {
                pollRemove(Message, 2);
            }
            else if (CommandType == (short)ReceiveType.pollLowRemove)
            {
                pollRemove(Message, 3);
            }
            else if (CommandType == (short)ReceiveType.addToQueueEnd)
            {
                //11 for queue end
                addToEndOfQueue(Message);
            }
            else if (CommandType == (short)ReceiveType.addToQueueStart)
            {
                //10 for queue front

                addToFrontOfQueue(Message);
            }
            else if (CommandType == (short)ReceiveType.showUserDataSettings)
            {
                //Stops background polling getting updates from the device. Used by GUI editor to stop background polling from overwriting local settings
                gnUserDataBypassFlag = true;
                // Five zero bytes pass the length check, and with the flag just set the status
                // becomes 1, which goes to the windows publisher when subscribed and raises
                // EventUserDataStatusUpdate.
                ProcessUserDataStatusCommand("\x00\x00\x00\x00\x00");
            }
            #region browsing services cloud commands
            else if (CommandType == (short)ReceiveType.hideBoxLoginPage)
            {
                // Hide requests only forward a marker to the cloud services module and do nothing
                // when it is not subscribed.
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x1E");
            }
            else if (CommandType == (short)ReceiveType.showBoxLoginPage)
            {
                // Show and connect requests go to the cloud services module when it is subscribed;
                // without it, the matching connect command is queued for the device directly.
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x1F");
                else addToFrontOfQueue(SET_BOX_CONNECT);
            }
            else if (CommandType == (short)ReceiveType.hideJianguoyunLoginPage)
            {
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x20");
            }
            else if (CommandType == (short)ReceiveType.showJianguoyunLoginPage)
            {
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x21");
                else addToFrontOfQueue(SET_JIANGUOYUN_CONNECT);
            }
            else if (CommandType == (short)ReceiveType.hideWebDAVLoginPage)
            {
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x22");
            }
            else if (CommandType == (short)ReceiveType.showWebDAVLoginPage)
            {
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x23");
                else addToFrontOfQueue(SET_WEBDAV_CONNECT);
            }
            else if (CommandType == (short)ReceiveType.connectDropbox)//dropbox connect
            {
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x24");
                else addToFrontOfQueue(SET_DROPBOX_CONNECT);
            }
            else if (CommandType == (short)ReceiveType.connectGoogleDrive)//googledrive connect
            {
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x25");
                else addToFrontOfQueue(SET_GOOGLEDRIVE_CONNECT);
            }
            else if (CommandType == (short)ReceiveType.connectOneDrive)//onedrive connect
            {
                if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFF\x26");
                else addToFrontOfQueue(SET_ONEDRIVE_CONNECT);
            }
            #endregion
            #region browsing and favourites, calendar settings
            else if (CommandType == (short)ReceiveType.pressSourceLocal)
            {
                // These source presses only forward a marker to the browsing module.
                if (amBrowsing) publisherBrowsing.RaiseEvent("\xFF\xFF\xFE\x01");
            }
            else if (CommandType == (short)ReceiveType.pressSourceCloud)
            {
                if (amBrowsing) publisherBrowsing.RaiseEvent("\xFF\xFF\xFE\x02");
            }
            else if (CommandType == (short)ReceiveType.setvMeetingDisplayOn) //nav gdi, ui rmtwidget calendar show
            {
                gnvMeetingDisplayCalander = 1;
            }
            else if (CommandType == (short)ReceiveType.setvMeetingDisplayOff) //nav gdi, ui rmtwidget calendar hide
            {
                gnvMeetingDisplayCalander = 0;
            }
            #endregion
            else
            {
                //0 is the same as above, used to easily move things around while keeping previous config inactive
                addToFrontOfQueue(Message);
            }
        }
        /// <summary>
        /// Each Receive*Data handler passes the request unchanged to PollDataHandeling, whichever
        /// module it came from.
        /// </summary>
        private void ReceivePresentationData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }
        private void ReceiveRecordingData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }
        private void ReceiveStreamingData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }
        private void ReceiveWindowsData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }

        private void ReceiveSourcesData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }

        private void ReceiveBrowsingData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }
        private void ReceiveCloudServicesData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }
        private void ReceivevMeetingData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }

        private void ReceiveFreezeData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }

        private void ReceiveMirroringData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }

        private void ReceiveAudioData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }
        private void ReceiveRemoteControlData(object sender, RaiseArgs e)
        {
            PollDataHandeling(e.CommandType, e.Message);
        }

        #endregion

        #region Connection
        /// <summary>
        /// Takes effect on the next SocketConnectClient call; an open connection keeps its
        /// settings.
        /// </summary>
        public void ConnectionType(ushort ConnType)
        {
            gnConnectionType = ConnType;
        }
        
        /// <summary>
        /// The first call tries at once (due 0). Later calls dispose the old timer and wait 5 s,
        /// which spaces out reconnect attempts after a failure. The 5 s period never matters after
        /// the first tick, since ConnectionCycle disposes the timer on every tick.
        /// </summary>
        public void StartConnection()
        {
            if (tConnection == null)
            {
                tConnection = new CTimer(ConnectionCycle, null, 0, 5000);
            }
            else
            {
                tConnection.Dispose();
                tConnection = new CTimer(ConnectionCycle, null, 5000, 5000);
            }
        }
        /// <summary>
        /// Runs once per StartConnection: it disposes its own timer in both branches, then connects
        /// only if no client is connected. Retries come from the statuses that SocketConnectClient
        /// reports, which lead back to StartConnection.
        /// </summary>
        private void ConnectionCycle(object obj)
        {
            gnConnectionCycleCounter++;
            // A connected client ends the cycle; login is then driven by status 2 from
            // SocketConnectClient.
            if (client != null && client.Connected)
            {
                tConnection.Dispose();
            }
            else
            {
                ////gnConnectionCycleCounter stops things happening too frequently
                tConnection.Dispose();
                ////Initiate connection to cynap device if not already connected
                SocketConnectClient();
            }
        }
        /// <summary>
        /// Disposes the connection timer, then resends the login every 3 s, the first time after
        /// 0.5 s, until LoginCycle sees a valid login. Expects tConnection to have been created by
        /// StartConnection.
        /// </summary>
        public void StartLogin()
        {
            tConnection.Dispose();
            if (tLogin == null)
            {
                tLogin = new CTimer(LoginCycle, null, 500, 3000);
            }
            else
            {
                tLogin.Dispose();
                tLogin = new CTimer(LoginCycle, null, 500, 3000);
            }
        }
        /// <summary>
        /// Three outcomes: logged in stops the timer, connected but not logged in sends the login
        /// frame again, and not connected stops the timer and returns to the connection stage.
        /// </summary>
        private void LoginCycle(object obj)
        {
            if (client != null && client.Connected && gnLoginValid)
            {
                gnConnectionCycleCounter = 0;
                tLogin.Dispose();
            }
            else if(client != null && client.Connected && gnLoginValid == false)
            {
                // The frame is the header, a byte holding the password length plus 2, a byte 1, a
                // byte holding the password length, then the password. For a 6-char password the
                // bytes after the header are 8, 1, 6 and then the six chars.
                LoginCommand = LOGINHEADER + (char)(rmsPassword.Length+2) + "\x01" + (char)(rmsPassword.Length) + rmsPassword;
                CustomSocketSend(LoginCommand);
            }
            else
            {
                tLogin.Dispose();
                StartConnection();
            }
        }
        /// <summary>
        /// Called on the login reply; it disposes the login timer and checks every 10 s, the first
        /// time after 5 s.
        /// </summary>
        public void StartHeartbeat()
        {
            tLogin.Dispose();
            if (tHeartbeat == null)
            {
                tHeartbeat = new CTimer(HeartbeatCycle, null, 5000, 10000);
            }
            else
            {
                tHeartbeat.Dispose();
                tHeartbeat = new CTimer(HeartbeatCycle, null, 5000, 10000);
            }
        }
        private void HeartbeatCycle(object obj)
        {
            if (client != null && client.Connected == true && gnLoginValid)
            {

                // The counter is reset by every processed reply, so this fires only when no reply
                // arrived for four ticks. With no reply after the login reply, the ticks at 5, 15
                // and 25 s raise the counter to 3, and the tick at 35 s disconnects.
                if (gnHeartbeatCycleCounter > 2)
                {
                    Disconnect();
                }
                else
                {
                    gnHeartbeatCycleCounter = gnHeartbeatCycleCounter + 1;
                }
            }
            else if (client != null && client.Connected == true && gnLoginValid == false)
            {
                //login timer is not runing
                gnHeartbeatCycleCounter = 0;
                // Polling stops until login is valid again; the next login reply restarts both
                // dequeue and heartbeat.
                tHeartbeat.Dispose();
                tDequeue.Dispose();
                StartLogin();
            }
            else
            {
                // Not connected: stop heartbeat and polling and return to the connection stage.
                gnHeartbeatCycleCounter = 0;
                tHeartbeat.Dispose();
                tDequeue.Dispose();
                StartConnection();
            }
        }
        /// <summary>
        /// Central switch for the numeric socket statuses that this class reports. Only a change of
        /// status acts: 0, 3, 4, 5, 7 and 9 disconnect and reconnect, 2 starts login, 10
        /// reconnects, and any other value only raises CustomSocketStatus. Trace for a failed
        /// connect: status 3 calls Disconnect, which sets status 0 and calls back with 10, starting
        /// a connection timer; the outer call then calls StartConnection again, which replaces that
        /// timer with another due in 5 s.
        /// </summary>
        public void SocketStatusTrigger(UInt16 Status)
        {
            UInt16 nTempSocketGetStatus = SocketGetStatus;
            SocketGetStatus = Status;
            try
            {
                if (nTempSocketGetStatus != SocketGetStatus)
                {
                    if (SocketGetStatus == 0)
                    {
                        Disconnect();
                        StartConnection();
                    }
                    else if (SocketGetStatus == 2)
                    {
                        StartLogin();
                    }
                    else if (SocketGetStatus == 3)
                    {
                        Disconnect();
                        StartConnection();
                    }
                    else if (SocketGetStatus == 4)
                    {
                        Disconnect();
                        StartConnection();
                    }
                    else if (SocketGetStatus == 5)
                    {
                        Disconnect();
                        StartConnection();
                    }
                    else if (SocketGetStatus == 7)
                    {
                        Disconnect();
                        StartConnection();
                    }
                    else if (SocketGetStatus == 9)
                    {
                        Disconnect();
                        StartConnection();
                    }
                    else if (SocketGetStatus == 10)
                    {
                        StartConnection();
                    }
                    CustomSocketStatus.Invoke(this, null);
                }
                // A repeated status 2 without a valid login restarts the login cycle, even though
                // the change test above did nothing.
                if (nTempSocketGetStatus == 2 && SocketGetStatus == 2 && gnLoginValid == false)
                {
                    StartLogin();
                }
            }
            catch (Exception e)
            {
                CustomSocketStatus.Invoke(this, null);
                ErrorLog.Error("[ProgramMain]---[SocketStatusTrigger] Exception Error: {0}", e.Message);
                
            }
        }
        /// <summary>
        /// Builds a fresh client on each call and connects synchronously with ConnectEx. It reports
        /// status 2 on result 0, or status 3 on any other result or an exception, and leaves the
        /// next step to SocketStatusTrigger.
        /// </summary>
        public void SocketConnectClient()
        {
            client = new Crestron.SimplSharp.CrestronWebSocketClient.WebSocketClient();
            if (gnConnectionType == 1)
            {
                client.Host = ipAddress;
                client.URL = "wss://" + ipAddress + "/xxx";
                client.Port = 443;
                client.SSL = true;
                client.Origin = "https://" + ipAddress;
                client.VerifyServerCertificate = false;
            }
            else
            {
                client.Host = ipAddress;
                client.URL = "ws://" + ipAddress + "/xxx";
                client.Port = 80;
                client.SSL = false;
                client.Origin = "http://" + ipAddress;
                client.VerifyServerCertificate = false;
            }
            try
            {
                response = client.ConnectEx();
                if (response == 0)
                {
                    SocketStatusTrigger(2);
                }
                else
                {
                    SocketStatusTrigger(3);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("[ProgramMain]---[SocketConnectClient] Exception Error: {0}", e.Message);
                SocketStatusTrigger(3);
            }
        }
        /// <summary>
        /// Sends one binary frame, then waits on the same thread for one reply, which is fully
        /// processed before returning. Returns 0 for a processed reply, -10 when Send throws, and
        /// -5 when not connected or when the receive fails. The dequeue timer is stopped before
        /// sending and reset to fire 100 ms after the reply, then every DeQueueDelay ms, so polling
        /// waits for each answer.
        /// </summary>
        public short CustomSocketSend(string data)
        {
            if(client!=null && client.Connected)
            {
                WebSocketClient.WEBSOCKET_RESULT_CODES result;
                result = WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
                // latin1 maps chars 0 to 255 to single bytes, so each escape in the command
                // constants becomes exactly that byte on the wire.
                byte[] btBuffSend = Encoding.GetEncoding("latin1").GetBytes(data);
                // Frames longer than 65535 bytes make Convert.ToUInt16 throw OverflowException.
                uint uiSizeSend = System.Convert.ToUInt16(btBuffSend.Length);
                try
                {
                    //stops sending off a load of new polls while we await a response
                    if (tDequeue != null)
                    {
                        tDequeue.Stop();
                    }
                    result = client.Send(btBuffSend, uiSizeSend, WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME);
                }
                catch (Exception ex)
                {
                    ErrorLog.Error("[ProgramMain]---[CustomSocketSend] Send exception Error: {0}", ex.Message);
                    SocketStatusTrigger(0);
                    return -10;
                }

                // A send can leave the client closed without an exception; status 0 then runs
                // Disconnect and a reconnect.
                if (!client.Connected)
                {
                    SocketStatusTrigger(0);
                }

                try
                {


                    WebSocketClient.WEBSOCKET_PACKET_TYPES BuffType = new WebSocketClient.WEBSOCKET_PACKET_TYPES();
                    Byte[] btWsBuffer = null;
                    result = client.Receive(ref btWsBuffer, ref BuffType);

                    if (result == 0)
                    {
                        // Any processed reply counts as a sign of life for HeartbeatCycle,
                        // whatever command it answers.
                        gnHeartbeatCycleCounter = 0;
                        //Convert bytes to string
                        ProcessFeedback(btWsBuffer);

                        //Clear array for next request
                        Array.Clear(btWsBuffer, 0, btWsBuffer.Length);

                        if (tDequeue != null)
                        {
                            tDequeue.Reset(100, DeQueueDelay);
                        }
                        return 0;
                    }
                    else
                    {
                        // A failed receive is treated as a lost socket: status 0 disconnects and
                        // reconnects, and the dequeue timer is left for Disconnect to dispose.
                        SocketStatusTrigger(0);
                        return -5;
                    }

                }
                catch (Exception ex)
                {
                    // An exception while receiving does not disconnect; polling resumes 100 ms
                    // later.
                    ErrorLog.Error("[ProgramMain]---[CustomSocketSend]Receive exception Error: {0}", ex.Message);
                    if (tDequeue != null)
                    {
                        tDequeue.Reset(100, DeQueueDelay);
                    }
                    return -5;
                }
            }
            else
            {
                // With no client yet, this returns -5 and nothing else happens; an existing but
                // disconnected client also triggers status 0.
                if (client != null && !client.Connected)
                {
                    SocketStatusTrigger(0);
                }
                return -5;
            }
        }
        /// <summary>
        /// Marks the login invalid and raises EventLoginUpdate first, then closes and disposes the
        /// client. When the client was connected, it also stops heartbeat and polling and zeroes
        /// gnPowerStatus. In the branches shown it then sets status 0 and reports 10, which starts
        /// a new connection timer.
        /// </summary>
        private void Disconnect()
        {
            gnLoginValid = false;
            EventLoginUpdate(this, null);
            try
            {
                if (client != null && client.Connected)
                {
                    client.Disconnect();
                    client.Dispose();

                    if (tHeartbeat != null) tHeartbeat.Dispose();
                    if (tDequeue != null) tDequeue.Dispose();

                    // Zeroed power makes DequeueToSend send only power polls after the next login,
                    // until a power reply sets the value again.
                    gnPowerStatus = 0;
                    SocketGetStatus = 0;
                    WebSocketClient.WEBSOCKET_RESULT_CODES result = WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
                    if (result == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
                    {
                        
                        SocketStatusTrigger(10);
                    }
                    else
                    {
                        if (!client.Connected)
                        {
                            
                            SocketStatusTrigger(10);
                        }
                    }
                }
                else
                {
                    client.Disconnect();
                    client.Dispose();
                    SocketGetStatus = 0;
                    SocketStatusTrigger(10);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("[ProgramMain]---[Disconnect] Exception Error: {0}", e.Message);
                client.Disconnect();
                client.Dispose();
                if (tHeartbeat != null) tHeartbeat.Dispose();
                if (tDequeue != null) tDequeue.Dispose();
                gnPowerStatus = 0;
                SocketGetStatus = 0;
                SocketStatusTrigger(10);
            }
        }
        #endregion
        #region Data Handeling
        /// <summary>
        /// Used to send required feedback after using a command
        /// </summary>
        /// <param name="ReceiveData"></param>
        private void ProcessFeedback(byte[] ReceiveData)
        {
            #region manage command and feedback

            // Handles one reply per call, decoded with latin1 so that each byte becomes the char
            // at the same index. Replies are matched by their leading bytes in the order below;
            // the first matching prefix wins, and a reply that matches none is ignored. A match
            // either decodes into fields through a Process* method or forwards the whole reply
            // unchanged to one or two module publishers.
            ReceiveBuffer = Encoding.GetEncoding("latin1").GetString(ReceiveData, 0, ReceiveData.Length);

            try
            {
                if (ReceiveBuffer.StartsWith("\x08\xCB\x0C"))
                {
                    ProcessPowerCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith(LOGINHEADER))
                {
                    // On the login reply, polling and heartbeat start, and StartHeartbeat disposes
                    // the login timer so that LoginCycle stops resending. The first dequeue comes
                    // 1 s later, after gnLoginValid is already set.
                    StartDequeue();
                    StartHeartbeat();
                    gnLoginValid = true;
                    gnConnectionCycleCounter = 0;
                    EventLoginUpdate(this, null);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x8B")) // get user data status
                {
                    ProcessUserDataStatusCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0C\xCB\xEB")) // user settings get ack
                {
                    ProcessUserDataCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\xEB")) // user settings set ack
                {
                    ProcessUserDataCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x1A"))
                {
                    ProcessFirmwareStatusCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x03"))
                {
                    ProcessBoxNameCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x54"))
                {
                    ProcessPINRoomCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\xE4"))
                {
                    ProcessPINBYODCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0C\xCC\x55"))
                {
                    ProcessSkypeAccountsCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x8F"))
                {
                    ProcessOffice365AccountStateCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0C\xCC\x8F"))
                {
                    ProcessOffice365AccountStateCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\xEF"))
                {
                    ProcessSplashScreenCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCD\x06"))
                {
                    ProcessPiPModeCommand(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCD\x07"))
                {
                    ProcessPiPStateCommand(ReceiveBuffer);
                }
                #region resolution
                else if (ReceiveBuffer.StartsWith("\x0C\xCB\xBA"))//win edidbaseresolution $h c $h bb 0 bb 1
                {
                    // Forwarded replies keep their header bytes; nothing here reads their
                    // contents.
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x68"))//win get application output resolution $h c $h 68 [0 all][1 recording][3 streaming][10 IPpres] $h 2a400122 app output resolution $h [0 all][3 streaming][10 IPpres] $h 55
                {
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x8D"))//win get protocol resoution $h c $h 8d $h [2 skype/presentation 1 teams ucc] $h 1 $h 2a400122 protocol resolution $h [1 skype/presentation 2 teams ucc] $h2a $h 55
                {
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0A\x01\xCC\x66"))//win get encoder recommendation preference $h d $h 1 $h cc $h 66 $h 1 0 0 0 0 $h 10 $h 2a400122 encoder recommendation preference $h 10 $h 55
                {
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x5B"))//win set application option $H c $h cb 91 $h 5b Start $h 1(video on) $h 0 $h 0 $h 0 $h 0 $h 1(stream on) $h 0 $h 0 $H End win get application option $H c $h cb 91 $h5b start $h  1 $h 0 $h 0 $h 0 $h 0 $h  1 $h 0 $h 0 $H end
                {
                    // Some replies go to two modules, and each module gets the reply only if it is
                    // subscribed.
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                    if(amMirroring) publisherMirroring.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\xD7"))//win set application option $H c $h cb d7 $h Start 1(video on) $h 0 $h 0 $h 0 $H End
                {
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                    if(amMirroring) publisherMirroring.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\xD8"))//win set application option $H c $h cb d8 $h Start 1(video on) $h 0 $h 0 $h 0 $H End
                {
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                    if(amMirroring) publisherMirroring.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x79"))
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                    if(amWindows) publisherWindows.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0A\x01\xCC\xA6"))//win get protocol recommended resoultion $h d $h 01 $h cc $h a6 $h 1 0 0 0 0 $h b $h 02400122
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0E\x01\xCC\xA6"))//win get protocol capabilities $h teams $h 0e $h 1 $h cc $h a6 $h 16 $h 13 $h 2a4001385c004000380441041f057805a005da06 $h 1 $h 0e $h 1 $h cc $h a6 $h 16 $h 16 $h 2a4001385c004000380441041f057805a005da0638048403c005fa07 02 $h 55
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0A\x01\xCC\x19"))//win get encoder capabilities $h d $h 1 $h cc $h 19 $h 1 00 00 01 00 $h e0 $h 2a400122 encoder capabilities $h [0=default 1=lowlatency] $h 00 00 [0=not present 1=present] 00 $h 199= cres sres $H 55
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0E\x01\xCC\x00"))//win get supported resoltion combinations $h e $h 1 $h cc 0 e $h 2b4003c023000b2c014020c $h 2b400122 supported resolution combinations $H55
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x27"))
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x2B"))
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x50"))
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0C\xCB\x90"))
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x3B"))//win get output configuration $h c $h cb 3b $hH2 source $H $h 0 $h 0 $h 1 $h 0 $h 2 $h 2a4001225000e0380495043d05760596060c066006da06 sinks $h 2 $h 0 $h 1 $h ae $h 96 $h ae $h 96 $h ae $h 96 $h ae $h 96 $h 1 $h 2a4001225002d00222035504db045203e8048404db045203f8048905b003e80055
                {
                    if(amSources) publisherSources.RaiseEvent(ReceiveBuffer);
                }

                #endregion
                #region presentation
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x38")) // presentation get sound watermark ack
                {
                    if(amPresentation) publisherPresentation.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x76")) // presentation get manage embedded ack
                {
                    if(amPresentation) publisherPresentation.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0A\x01\xCC\x72")) // presentation get show control bar ack
                {
                    if(amPresentation) publisherPresentation.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\xC7")) // presentation get hdcp ack
                {
                    if(amPresentation) publisherPresentation.RaiseEvent(ReceiveBuffer);
                }
                #endregion
                #region recording
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x92")) // recording get state ack
                {
                    // Byte 4 is read from the raw array, so a reply shorter than 5 bytes throws
                    // into the catch below and is not forwarded.
                    RecordingState = ReceiveData[4];
                    if(amRecording) publisherRecording.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x25")) // recording get timer ack
                {
                    if(amRecording) publisherRecording.RaiseEvent(ReceiveBuffer);
                }
                #endregion
                #region streaming HTTP
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x20")) // streaming get srt error ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x93")) // streaming get state ack
                {
                    // While vMatrixState is 1, the streaming state is kept at 0, so streaming does
                    // not enable PiP. This depends on a vMatrix reply having arrived before this
                    // one.
                    if (vMatrixState == 1)
                    {
                        StreamingState = 0;
                    }
                    else
                    {
                        StreamingState = ReceiveData[4];
                    }
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\xD4")) // streaming http get state ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }

                else if (ReceiveBuffer.StartsWith("\x08\xCB\xD5")) // streaming http get sound loss state ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }

                else if (ReceiveBuffer.StartsWith("\x08\xCB\x88")) // streaming get timer ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                #endregion
                #region streaming RTP
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x25")) // streaming get onvif enable ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x5C")) // streaming get camera source ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x57")) // streaming get multicast 0 ip address ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x08")) // streaming get multicast 0 port ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x4f")) // streaming get multicast 1 port ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x58")) // streaming get multicast 1 port ack
                {
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x89")) // vmatrix enable state ack
                {
                    // Stored for the streaming state check above, so it affects only later
                    // streaming replies.
                    vMatrixState = ReceiveData[4];
                    if(amStreaming) publisherStreaming.RaiseEvent(ReceiveBuffer);
                }
                #endregion
                #region freeze
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x5a")) // freeze screen get output ack
                {
                    if(amFreeze) publisherFreeze.RaiseEvent(ReceiveBuffer);
                }
                #endregion
                #region audio
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x56")) // audio get label ack
                {
                    if(amAudio) publisherAudio.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x58")) // audio get state ack
                {
                    if(amAudio) publisherAudio.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x59")) // audio get levels ack
                {
                    if(amAudio) publisherAudio.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\xEA")) // vmemaudio rest level ack
                {
                    if(amAudio) publisherAudio.RaiseEvent(ReceiveBuffer);
                }
                #endregion
                #region browsing + category
                else if (ReceiveBuffer.StartsWith("\x0C\xCB\x7B")) // browsing get label ack
                {
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0C\xCB\xC1")) // browsing notification ack
                {
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\xBE")) // browsing get url ack
                {
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\x2e")) // browsing get source ack
                {
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0C\xCB\x3d")) // browsing get navigation history ack
                {
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0C\xCB\x3E")) // browsing get navigation visit ack
                {
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0A\x01\xCB\x3E")) // browsing get navigation history item ack
                {
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x8F")) // browsing, def cat hide ack
                {
                    if(amCloudServices) publisherCloudServices.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x4c")) // web browser, cloud launch open ack
                {
                    if(amCloudServices) publisherCloudServices.RaiseEvent(ReceiveBuffer);
                    if(amBrowsing) publisherBrowsing.RaiseEvent(ReceiveBuffer);
                }
                #endregion
                #region vmeeting
                else if (ReceiveBuffer.StartsWith("\x09\xCB\x49")) // vmeeting, get username ack
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x09\xCC\xCB")) // vmeeting, get joining ack
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\xCD")) // vmeeting, set on ack
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\xD7")) // vmeeting, set off ack
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\xD8")) // vmeeting, get state ack
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCC\xCC")) // vmeeting, get supported ack
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x08\xCB\x1E")) // vmeeting, push to talk ack
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                else if (ReceiveBuffer.StartsWith("\x0A\x01\xCC\xC9")) // vmeeting, get supported porvider
                {
                    if(amvMeeting) publishervMeeting.RaiseEvent(ReceiveBuffer);
                }
                #endregion
            }
            catch (Exception e)
            {
                // Logs the error and prints every received byte as two hex digits on its own
                // console line. The remaining branches are skipped and the reply is dropped.
                ErrorLog.Error("[ProgramMain]---[ProcessFeedback] Exception Error: {0}", e.Message);
                CrestronConsole.PrintLine("[ProgramMain]---[ProcessFeedback] Received data:");
                foreach (byte arrayTemp in ReceiveData)
                {
                    CrestronConsole.PrintLine("0x" + arrayTemp.ToString("X2") + " ");
                }
                CrestronConsole.PrintLine("\r\n");
            }
            #endregion
        }
        #region queue handeling 
        //safely removes command from polling queue
        private void pollRemove(string sCommand, UInt16 Priority)
        {
            // Priorities 1 to 3 select the high, medium and low lists; any other value changes
            // nothing. Each call removes one copy.
            if (Priority == 1)//high
            {
                pollHigh.Remove(sCommand);
            }
            else if (Priority == 2)//med
            {
                pollMed.Remove(sCommand);
            }
            else if (Priority == 3)//low
            {
                pollLow.Remove(sCommand);
            }
        }
        //safely adds command to the polling queue
        private void pollAdd(string sCommand, UInt16 Priority)
        {
            // Adds without a duplicate check, so adding one command twice makes it queue twice on
            // each cycle of that priority.
            if (Priority == 1)//high
            {
                pollHigh.Add(sCommand);
            }
            else if (Priority == 2)//med
            {
                pollMed.Add(sCommand);
            }
            else if (Priority == 3)//low
            {
                pollLow.Add(sCommand);
            }
        }
        #endregion
        /// <summary>
        /// Timer callback that runs every DeQueueDelay ms while polling is active. With power 0, it
        /// drops the pending QueueTemp items and sends only a power poll each tick, leaving Queue
        /// as it was. Otherwise it sends the first Queue item or, when Queue is empty, fills
        /// QueueTemp from one poll list, and then moves all QueueTemp items to the end of Queue.
        /// Sends happen inside the lock, so callers that add commands meanwhile wait until the
        /// reply is processed.
        /// </summary>
        private void DequeueToSend(object obj)
        {
            if (gnPowerStatus == 0)
            {
                //if power is off clear poll stack and add power request
                lock (gnQueueBlock)
                {
                    QueueTemp.Clear();
                    // AddFirst followed by RemoveFirst leaves Queue unchanged; only the power poll
                    // is sent.
                    Queue.AddFirst(GET_POWER_STATUS);
                    string sCmd = Queue.First();
                    Queue.RemoveFirst();
                    CustomSocketSend(sCmd);
                }
            }
            else
            {
                lock (gnQueueBlock)
                {
                    // Polling starts only when Queue is empty, so one-off commands already in
                    // Queue go out before the next poll batch is added.
                    if (Queue.Count == 0)
                    {
                        gnDequeueCycleCounter = gnDequeueCycleCounter + 1;
                        // The pattern is high, medium, high, medium, high, low, then an empty tick
                        // that resets the count, so high polls run three times for each low run.
                        // For example, counter 6 queues the low list; the next empty tick makes it
                        // 7 and resets it to 0; the tick after that starts again at 1 with high.
                        switch (gnDequeueCycleCounter)
                        {
                            case 1:
                                addToQueueHigh();
                                break;
                            case 2:
                                addToQueueMed();
                                break;
                            case 3:
                                addToQueueHigh();
                                break;
                            case 4:
                                addToQueueMed();
                                break;
                            case 5:
                                addToQueueHigh();
                                break;
                            case 6:
                                addToQueueLow();
                                break;
                            default:
                                gnDequeueCycleCounter = 0;
                                break;
                        }

                    }
                    else
                    {
                        if (Queue.First() != null)
                        {
                            string sCmd;
                            lock (gnQueueBlock)
                            {
                                sCmd = Queue.First();
                                Queue.RemoveFirst();
                                CustomSocketSend(sCmd);
                            }
                        }
                    }

                    //add   to back of queue any unsent requests from temp storage area
                    foreach (string sTemp in QueueTemp)
                    {
                        // Pending items, including poll commands added above, join the end of
                        // Queue here and go out on later ticks.
                        lock (gnQueueBlock)
                        {
                            Queue.AddLast(sTemp);
                        }
                    }
                    //remove to stop re-add on next cycle
                    lock (gnQueueBlock)
                    {
                        QueueTemp.Clear();
                    }
                }
            }
        }
        /// <summary>
        /// Starts sending 1 s after the login reply, then every DeQueueDelay ms; a second call
        /// replaces the timer.
        /// </summary>
        public void StartDequeue()
        {
            if (tDequeue == null)
            {
                tDequeue = new CTimer(DequeueToSend, null, 1000, DeQueueDelay);
            }
            else
            {
                tDequeue.Dispose();
                tDequeue = new CTimer(DequeueToSend, null, 1000, DeQueueDelay);
            }
        }
        /// <summary>
        /// Adds under the lock to the end of the pending list; the command reaches Queue on the
        /// next dequeue tick.
        /// </summary>
        public void addToEndOfQueue(string sData)
        {
            try
            {
                lock (gnQueueBlock)
                {
                    QueueTemp.AddLast(sData);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("[ProgramMain]---[addToEndOfQueue] Exception Error: {0}", e.Message);
            }
        }
        /// <summary>
        /// Goes ahead of other pending items only, not ahead of Queue. Several calls in a row end
        /// up in reverse order.
        /// </summary>
        public void addToFrontOfQueue(string sData)
        {
            try
            {
                lock (gnQueueBlock)
                {
                    QueueTemp.AddFirst(sData);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("[ProgramMain]---[addToFrontOfQueue] Exception Error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Sets up all the initial poll commands into lists added to queue when called
        /// </summary>
        private void initSetupPollLists()
        {
            //Get Get_USER_DATA_STATUS
            pollAdd(GET_USER_DATA_STATUS, 1);
            //Get_PIN_ROOM
            pollAdd(GET_PIN_ROOM, 1);
            //Get_PIN_BYOD
            pollAdd(GET_PIN_BYOD, 1);
            //USER DATA SETTINGS BECAUSE THIS IS HIGH PRIORITY
            #region Setup Polling Lists
            pollAdd(GET_USER_DATA_SETTINGS_USB, 1);
            //medium priority polling
            //GET_POWER_STATUS
            pollAdd(GET_POWER_STATUS, 2);
            //GET_SKYPE_ACCOUNTS
            pollAdd(GET_SKYPE_ACCOUNTS, 2);
            //GET_OFFICE365_ACCOUNT_STATE
            pollAdd(GET_OFFICE365_ACCOUNT_STATE, 2);
            //GET_SPLASHSCREEN_MODE
            pollAdd(GET_SPLASHSCREEN_MODE, 2);
            //GET_USER_DATA_SETTINGS
            pollAdd(GET_USER_DATA_SETTINGS_INT, 2);
            //GET_PIP_MODE
            pollAdd(GET_PIP_MODE, 2);
            //GET_PIP_STATE
            pollAdd(GET_PIP_STATE, 2);

            //low priority polling
            //GET_BOXNAME
            pollAdd(GET_BOXNAME, 3);
            //GET_FIRMWARE_STATUS
            pollAdd(GET_FIRMWARE_STATUS, 3); //Runs again to confirm disappears after skipped
            //GET_FIRMWARE_STATUS
            pollAdd(GET_FIRMWARE_STATUS, 3);

            #endregion
        }
        /// <summary>
        /// DequeueToSend calls this only while Queue is empty, so the Contains test passes for
        /// every listed command and each copy in pollHigh is queued.
        /// </summary>
        private void addToQueueHigh()
        {
            foreach (string cmd in pollHigh)
            {
                if (!Queue.Contains(cmd))
                {
                    lock (gnQueueBlock)
                    {
                        QueueTemp.AddLast(cmd);
                    }
                }
            }
        }
        /// <summary>
        /// Same as addToQueueHigh, for the medium list.
        /// </summary>
        private void addToQueueMed()
        {
            foreach (string cmd in pollMed)
            {
                if (!Queue.Contains(cmd))
                {
                    lock (gnQueueBlock)
                    {
                        QueueTemp.AddLast(cmd);
                    }
                }
            }
        }
        /// <summary>
        /// Same as addToQueueHigh, for the low list.
        /// </summary>
        private void addToQueueLow()
        {
            foreach (string cmd in pollLow)
            {
                if (!Queue.Contains(cmd))
                {
                    lock (gnQueueBlock)
                    {
                        QueueTemp.AddLast(cmd);
                    }
                }
            }
        }

        /// <summary>
        /// Byte 4 is the power state. Any nonzero value lets DequeueToSend send normal traffic, and
        /// sendPowerToggle treats 1 as on.
        /// </summary>
        public void ProcessPowerCommand(string sData)
        {
            if(sData.Length >= 5)
            {
                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);
                gnPowerStatus = ReceiveData[4];

                EventPowerUpdate(this, null);
            }
        }
        public void ProcessUserDataStatusCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);

                // The bypass flag overrides the reply, so polled status replies keep reporting 1
                // while settings are being edited.
                if (gnUserDataBypassFlag)
                {
                    gnUserDataStatus = 1;
                }
                else
                {
                    gnUserDataStatus = ReceiveData[4];
                }

                if(amWindows)
                {
                    string sMessage;
                    // A ushort appended to a string becomes its decimal text, so status 1 is sent
                    // as the char '1', not as a byte of value 1.
                    sMessage = "\xFF\xFF\x8B" + gnUserDataStatus;
                    publisherWindows.RaiseEvent(sMessage);
                }
                EventUserDataStatusUpdate(this, null);
            }
        }
        /// <summary>
        /// Decodes a user data JSON reply into the cloud, bookmark and account state fields, then
        /// notifies the sources, windows and browsing modules and raises EventUserDataUpdate. The
        /// reply needs at least 8 bytes and byte 4 equal to byte 7 plus 3; otherwise nothing
        /// changes and no event is raised. Any JSON error is logged, and fields updated before the
        /// error keep their new values.
        /// </summary>
        public void ProcessUserDataCommand(string sData)
        {
            try
            {


                if (sData.Length >= 8)
                {
                    byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);

                    // 6 or 7 here decides below which field set receives the states; any other
                    // value updates only the shared n*State fields.
                    short nIntSource = ReceiveData[5];



                    // For example, byte 7 of 0x20 needs byte 4 of 0x23.
                    if (ReceiveData[4] == ReceiveData[7] + 3)
                    {
                        ////Remove Command Header
                        gsUserData = sData.Remove(0, 8);

                        // gsUserData holds the JSON text after the 8 header bytes.
                        JObject userData = JObject.Parse(gsUserData);




                        // Requires a browser array whose first entry has bookmarks.status; a
                        // missing path throws and ends the decode here.
                        nBookmarksState = Convert.ToInt16((int)userData["browser"][0]["bookmarks"]["status"]);

                        // Reads exactly two office365 entries, each an object whose first property
                        // name chooses the field. An unknown name is skipped, and fewer than two
                        // entries throw.
                        for (int i = 0; i < 2; i++)
                        {
                            string sAccountRoot = userData["office365"][i].ToString();
                            JObject office365Data = JObject.Parse(sAccountRoot);

                            string sAccountType;

                            // Properties() keeps JSON order, so only the first key counts:
                            // {"localAccount":{"status":1}} sets nOffice365LocalState to 1.
                            sAccountType = office365Data.Properties().Select(p => p.Name).FirstOrDefault();

                            switch (sAccountType)
                            {
                                case "credentials":
                                    {
                                        nOffice365State = Convert.ToInt16((int)userData["office365"][i]["credentials"]["status"]);
                                        break;
                                    }
                                case "localAccount":
                                    {
                                        nOffice365LocalState = Convert.ToInt16((int)userData["office365"][i]["localAccount"]["status"]);
                                        break;
                                    }
                            }
                        }

                        // Same pattern over exactly six cloud_services entries; when two entries
                        // share a key, the later entry's status is the one kept.
                        for (int i = 0; i < 6; i++)
                        {
                            string sAccountRoot = userData["cloud_services"][i].ToString();
                            JObject userAccountsData = JObject.Parse(sAccountRoot);

                            string sAccountType;

                            sAccountType = userAccountsData.Properties().Select(p => p.Name).FirstOrDefault();

                            switch (sAccountType)
                            {
                                case "dropbox":
                                    {
                                        nDropBoxState = Convert.ToInt16((int)userData["cloud_services"][i]["dropbox"]["status"]);
                                        break;
                                    }
                                case "gdrive":
                                    {
                                        nGDriveState = Convert.ToInt16((int)userData["cloud_services"][i]["gdrive"]["status"]);
                                        break;
                                    }
                                case "box":
                                    {
                                        nBoxState = Convert.ToInt16((int)userData["cloud_services"][i]["box"]["status"]);
                                        break;
                                    }
                                case "jianguoyun":
                                    {
                                        nJianguoyunState = Convert.ToInt16((int)userData["cloud_services"][i]["jianguoyun"]["status"]);
                                        break;
                                    }
                                case "onedrive":
                                    {
                                        nOnedriveState = Convert.ToInt16((int)userData["cloud_services"][i]["onedrive"]["status"]);
                                        break;
                                    }
                                case "webdav":
                                    {
                                        nWebDAVState = Convert.ToInt16((int)userData["cloud_services"][i]["webdav"]["status"]);
                                        break;
                                    }
                            }
                        }

                        // The copies run only after both loops finish, so an error above leaves
                        // both field sets unchanged.
                        if (nIntSource == 6)
                        {
                            gnUserDataDropbox = nDropBoxState;
                            gnUserDataGoogleDrive = nGDriveState;
                            gnUserDataBox = nBoxState;
                            gnUserDataJianguoyun = nJianguoyunState;
                            gnUserDataOneDrive = nOnedriveState;
                            gnUserDataWebDAV = nWebDAVState;

                            gnUserDataBookmarks = nBookmarksState;

                            gnUserDataOffice365 = nOffice365State;
                            gnUserDataOffice365Local = nOffice365LocalState;
                        }
                        else if (nIntSource == 7)
                        {
                            gnUserDataDropboxINT = nDropBoxState;
                            gnUserDataGoogleDriveINT = nGDriveState;
                            gnUserDataBoxINT = nBoxState;
                            gnUserDataJianguoyunINT = nJianguoyunState;
                            gnUserDataOneDriveINT = nOnedriveState;
                            gnUserDataWebDAVINT = nWebDAVState;

                            gnUserDataBookmarksINT = nBookmarksState;

                            gnUserDataOffice365INT = nOffice365State;
                            gnUserDataOffice365LocalINT = nOffice365LocalState;
                        }

                        if(amSources)
                        {
                            string sMessage;


                            // Values are cast to char, so each state becomes one char of that
                            // value. These messages use the plain fields even when the reply
                            // filled the INT set.
                            sMessage = "\xFF\xFF\xEB" + (char)gnUserDataStatus + (char)gnUserDataOffice365;
                            publisherSources.RaiseEvent(sMessage);
                        }

                        if(amWindows)
                        {
                            string sMessage;
                            sMessage = "\xFF\xFF\xEB" + (char)gnUserDataBookmarks;
                            publisherWindows.RaiseEvent(sMessage);
                        }

                        if (amBrowsing)
                        {
                            string sMessage;
                            sMessage = "\xFF\xFF\xEB" + (char)gnUserDataDropbox + (char)gnUserDataGoogleDrive + (char)gnUserDataBox + (char)gnUserDataJianguoyun + (char)gnUserDataOneDrive + (char)gnUserDataWebDAV;
                            publisherBrowsing.RaiseEvent(sMessage);
                        }

                        EventUserDataUpdate(this, null);
                        
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("[ProgramMain]---[ProcessUserDataCommand] Exception Error: {0}]", e.Message);
            }
        }
        /// <summary>
        /// Byte 4 is the firmware status; the low poll list holds this request twice, so it is
        /// asked twice per low cycle.
        /// </summary>
        public void ProcessFirmwareStatusCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);


                gnFirmwareStatus = ReceiveData[4];
                EventFirmwareUpdate(this, null);

            }
        }
        /// <summary>
        /// The name is the text after the 4 header bytes; a 5-byte reply gives a one-char name.
        /// </summary>
        public void ProcessBoxNameCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                gsBoxname = sData.Remove(0, 4);
                EventBoxnameUpdate(this, null);

            }
        }
        /// <summary>
        /// Byte 3 must be 5: then byte 4 is the show flag and the PIN is the text after the first 5
        /// chars. For example, bytes 08 CB 54 05 01 followed by "1234" give show 1 and PIN "1234".
        /// Any other byte 3 clears both, and the event fires either way.
        /// </summary>
        public void ProcessPINRoomCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);
                

                int nTotalSize = ReceiveData[3];
                if (nTotalSize == 5)
                {
                    gnShowPINRoom = ReceiveData[4];
                    gsPINRoom = sData.Remove(0, nTotalSize);
                }
                else
                {
                    gnShowPINRoom = 0;
                    gsPINRoom = "";
                }
                EventPINRoomUpdate(this, null);
            }
        }
        /// <summary>
        /// Same layout and rules as ProcessPINRoomCommand, for the second PIN.
        /// </summary>
        public void ProcessPINBYODCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);
                int nTotalSize = ReceiveData[3];
                if (nTotalSize == 5)
                {
                    gnShowPINBYOD = ReceiveData[4];
                    gsPINBYOD = sData.Remove(0, nTotalSize);
                }
                else
                {
                    gnShowPINBYOD = 0;
                    gsPINBYOD = "";
                }
                EventPINBYODUpdate(this, null);
            }
        }
        /// <summary>
        /// Skips the 5 header bytes and passes the rest as JSON. The event is raised even when
        /// decoding fails, and the previous account fields then stay in place apart from the two
        /// reset indexes.
        /// </summary>
        public void ProcessSkypeAccountsCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                string sSkypeAccountsData = sData.Substring(5, sData.Length - 5);
                sAccountsJSON(sSkypeAccountsData);
                EventSkypAccountsUpdate(this, null);
            }
        }
        /// <summary>
        /// Byte 4 is the account state; sendOffice365AccountToggle sends the local command when it
        /// is 1 and the user command otherwise.
        /// </summary>
        public void ProcessOffice365AccountStateCommand(string sData)
        {
            if (sData.Length >= 5)
            {

                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);

                gnOffice365AccountState = ReceiveData[4];

                EventOffice365AccountsUpdate(this, null);
            }
        }
        public void ProcessSplashScreenCommand(string sData)
        {
            if (sData.Length >= 5)
            {

                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);

                gnSplashScreenStatus = ReceiveData[4];

                EventSplashScreenUpdate(this, null);
            }
        }
        /// <summary>
        /// The mode byte counts only while the last recording or streaming state is 1; otherwise
        /// gnPiPEnabled reads 0 whatever the reply says.
        /// </summary>
        public void ProcessPiPModeCommand(string sData)
        {
            if (sData.Length >= 5)
            {

                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);

                if (StreamingState == 1 || RecordingState == 1)
                {
                    gnPiPEnabled = ReceiveData[4];                    
                }
                else
                {
                    gnPiPEnabled = 0;
                }
                
                EventPIPEnabledUpdate(this, null);
            }
        }
        /// <summary>
        /// Byte 4 equal to 1 sets the on feedback; any other value sets the off feedback.
        /// </summary>
        public void ProcessPiPStateCommand(string sData)
        {
            if (sData.Length >= 5)
            {

                byte[] ReceiveData = Encoding.GetEncoding("latin1").GetBytes(sData);

                if (ReceiveData[4] == 1)
                {
                    gnPiPOnFB = 1;
                    gnPiPOffFB = 0;
                }
                else
                {
                    gnPiPOnFB = 0;
                    gnPiPOffFB = 1;
                }
                EventPIPFBUpdate(this, null);
            }
        }

        #endregion

        #region Send Commands
        /// <summary>
        /// Goes to the front of the pending list; the firmware status stays in the low poll list,
        /// so later polls refresh gnFirmwareStatus.
        /// </summary>
        public void sendHideFirmware()
        {
            addToFrontOfQueue(SET_FIRMWARE_SKIP);
        }
        /// <summary>
        /// Clears the bypass first, so the status poll queued at the end reports the device value
        /// again; the sources module also gets a marker when it is subscribed.
        /// </summary>
        public void sendUserSettingsCancel()
        {
            gnUserDataBypassFlag = false;
            if (amSources) publisherSources.RaiseEvent("\xFF\xFF\xFA\x00");
            addToFrontOfQueue(SET_CANCEL_USER_SETTINGS);
            addToEndOfQueue(GET_USER_DATA_STATUS);
        }
        /// <summary>
        /// Afterwards the pending list starts with the Skype command, then the load command, then
        /// whatever was pending before, and ends with a status poll. The local-settings command is
        /// chosen only when gnUserDataOffice365 is 1 and the caller passes 1; every other
        /// combination sends the other command.
        /// </summary>
        public void sendUserSettingsLoad(short nSkypeLocalSettings)
        {
            gnUserDataBypassFlag = false;
            addToFrontOfQueue(SET_LOAD_USER_SETTINGS);

            if (gnUserDataOffice365 == 1)
            {
                if (nSkypeLocalSettings == 1) 
                {
                    addToFrontOfQueue(SET_SKYPE_USE_LOCAL_SETTINGS);
                }
                else
                {
                    addToFrontOfQueue(SET_SKYPE_DONT_USE_LOCAL_SETTINGS);
                }
            }
            else
            {
                addToFrontOfQueue(SET_SKYPE_DONT_USE_LOCAL_SETTINGS);
            }

            if (amCloudServices) publisherCloudServices.RaiseEvent("\xFF\xFF\xFA");
            if (amSources) publisherSources.RaiseEvent("\xFF\xFF\xFA\x01");

            addToEndOfQueue(GET_USER_DATA_STATUS);
        }
        /// <summary>
        /// Clears the bypass and queues the save; no status poll follows.
        /// </summary>
        public void sendUserSettingsSave()
        {
            gnUserDataBypassFlag = false;
            addToFrontOfQueue(SET_SAVE_USER_SETTINGS);
        }
        public void sendCloseWindows()
        {
            addToFrontOfQueue(SET_CLOSE_WINDOW1);
            addToFrontOfQueue(SET_CLOSE_WINDOW2);
            addToFrontOfQueue(SET_CLOSE_WINDOW3);
            addToFrontOfQueue(SET_CLOSE_WINDOW4);
        }
        public void sendTakeSnapshot()
        {
            addToFrontOfQueue(SET_SNAPSHOT);
        }
        /// <summary>
        /// Queued commands are dropped while gnPowerStatus is 0, so this is sent straight through
        /// CustomSocketSend on the caller's thread, which waits for the reply.
        /// </summary>
        public void sendPowerOn()
        {
            CustomSocketSend(SET_POWER_ON);
            addToEndOfQueue(GET_POWER_STATUS);
        }
        /// <summary>
        /// Off goes through the queue, since normal traffic flows while power is nonzero; the power
        /// poll after it refreshes gnPowerStatus.
        /// </summary>
        public void sendPowerOff()
        {
            addToFrontOfQueue(SET_POWER_OFF);
            addToEndOfQueue(GET_POWER_STATUS);
        }
        /// <summary>
        /// Reads the last polled power state: 1 sends off through the queue, and any other value
        /// sends on directly, as sendPowerOn does.
        /// </summary>
        public void sendPowerToggle()
        {
            if(gnPowerStatus == 1)
            {
                addToFrontOfQueue(SET_POWER_OFF);
            }
            else
            {
                CustomSocketSend(SET_POWER_ON);
            }
            addToEndOfQueue(GET_POWER_STATUS);
        }
        public void sendSplahScreenOn()
        {
            addToFrontOfQueue(SET_SPLASH_SCREEN_SHOW);
        }
        public void sendPiPOn()
        {
            addToFrontOfQueue(SET_PIP_ON);
            addToEndOfQueue(GET_PIP_STATE);
        }
        public void sendPiPOff()
        {
            addToFrontOfQueue(SET_PIP_OFF);
            addToEndOfQueue(GET_PIP_STATE);
        }
        /// <summary>
        /// Uses the last polled on feedback, so two toggles before a PiP state reply send the same
        /// command twice.
        /// </summary>
        public void sendPiPToggle()
        {
            if (gnPiPOnFB == 1)
            {
                addToFrontOfQueue(SET_PIP_OFF);
            }
            else
            {
                addToFrontOfQueue(SET_PIP_ON);
            }
            addToEndOfQueue(GET_PIP_STATE);
        }
      
        public void sendOffice365AccountLocal()
        {
            addToFrontOfQueue(SET_WINDOW_OFFICE365_LOCAL);
            addToEndOfQueue(GET_OFFICE365_ACCOUNT_STATE);
        }
        public void sendOffice365AccountUser()
        {
            addToFrontOfQueue(SET_WINDOW_OFFICE365_USER);
            addToEndOfQueue(GET_OFFICE365_ACCOUNT_STATE);
        }
        /// <summary>
        /// Judged from the last polled state: 1 switches to local, and any other value switches to
        /// user.
        /// </summary>
        public void sendOffice365AccountToggle()
        {
            if (gnOffice365AccountState == 1)
            {
                addToFrontOfQueue(SET_WINDOW_OFFICE365_LOCAL);
            }
            else
            {
                addToFrontOfQueue(SET_WINDOW_OFFICE365_USER);
            }
            addToEndOfQueue(GET_OFFICE365_ACCOUNT_STATE);
        }
        #endregion

        /// <summary>
        /// Decodes the account JSON array into sAccounts, sets gnNumberOfAccounts and records the
        /// indexes of the settings and office365 entries. For example,
        /// [{"type":"office365"},{"type":"settings"}] gives 2 accounts, gnSkypeOffice365 0 and
        /// gnSkypeSettings 1. A null argument leaves everything unchanged; a decode error is logged
        /// after both indexes have been reset to 0.
        /// </summary>
        public void sAccountsJSON(string sJSONAccountsData)
        {
            //convert to known list format
            if (sJSONAccountsData != null)
            {
                gnSkypeSettings = 0;
                gnSkypeOffice365 = 0;

                try
                {
                    //Converts JSON to List of type Skype Settings
                    JsonSerializerSettings jSetting = new JsonSerializerSettings();
                    jSetting.NullValueHandling = NullValueHandling.Ignore;
                    sAccounts = JsonConvert.DeserializeObject<List<SkypeAccounts>>(sJSONAccountsData);

                    gnNumberOfAccounts = Convert.ToInt16(sAccounts.Count);

                    // A later entry of the same type overwrites the index, so the last match wins.
                    for (int i = 0; i < sAccounts.Count; i++)
                    {
                        if (sAccounts[i].Type == "settings")
                        {
                            gnSkypeSettings = Convert.ToInt16(i);
                        }

                        if (sAccounts[i].Type == "office365")
                        {
                            gnSkypeOffice365 = Convert.ToInt16(i);
                        }
                    }
                }
                catch (Exception e)
                {
                   ErrorLog.Error("[sAccountsJSON] Exception Error: {0}", e.Message);
                }
            }
        }
    }
}
