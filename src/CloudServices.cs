/*
 * Tracks each cloud provider's connection status and mode, and sends login, connect and disconnect
 * commands, for one numbered device instance. Init registers this object's outbound publisher in a
 * shared table. Subscribe then attaches a listener to the matching inbound publisher and asks for
 * two recurring polls. Replies reach ReceiveDataHandler, which picks a parser by message prefix;
 * each parser copies fixed byte positions into public fields and then raises the matching event.
 * Every outgoing command is a string handed to CloudServicesPublisher through PassToMainQueue, and
 * Init must run before Subscribe because the lookup uses the stored number.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron;
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes

namespace CynapBase
{	
	public  class CloudServices
	{	
        #region CloudServices Subscribing
        /// <summary>
        /// Polled from Subscribe; ReceiveDataHandler recognises replies by the first three
        /// characters of this constant and of GET_CLOUD_MODE.
        /// </summary>
        const string GET_CLOUD_STATUS					= "\x8\xCB"+ "\x4C" + "\x0";
		const string GET_CLOUD_MODE						= "\x8\xCB"+ "\x8F"+ "\x0";

        /// <summary>
        /// The connect commands differ only in their final character; the login methods queue one
        /// of these after sending credentials, and ProcessCloudLoginRequest queues three of them
        /// directly.
        /// </summary>
        const string SET_DROPBOX_CONNECT				= "\x9\xCB"+ "\x45" + "\x2" + "\x0" + "\x1";
		const string SET_GOOGLEDRIVE_CONNECT			= "\x9\xCB"+ "\x45" + "\x2" + "\x0" + "\x2";
		const string SET_BOX_CONNECT					= "\x9\xCB"+ "\x45" + "\x2" + "\x0" + "\x3";
		const string SET_JIANGUOYUN_CONNECT				= "\x9\xCB"+ "\x45" + "\x2" + "\x0" + "\x4";
		const string SET_ONEDRIVE_CONNECT				= "\x9\xCB"+ "\x45" + "\x2" + "\x0" + "\x5";
		const string SET_WEBDAV_CONNECT					= "\x9\xCB"+ "\x45" + "\x2" + "\x0" + "\x6";

        const string SET_DROPBOX_DISCONNECT				= "\x9\xCB"+ "\x45" + "\x2" + "\x0" + "\0";
		const string SET_GOOGLEDRIVE_DISCONNECT			= "\x9\xCB"+ "\x45" + "\x2" + "\x1" + "\0";
		const string SET_BOX_DISCONNECT					= "\x9\xCB"+ "\x45" + "\x2" + "\x2" + "\0";
		const string SET_JIANGUOYUN_DISCONNECT			= "\x9\xCB"+ "\x45" + "\x2" + "\x3" + "\0";
		const string SET_ONEDRIVE_DISCONNECT			= "\x9\xCB"+ "\x45" + "\x2" + "\x4" + "\0";
		const string SET_WEBDAV_DISCONNECT				= "\x9\xCB"+ "\x45" + "\x2" + "\x5" + "\0";



		const string SET_BOX_DATA						= "\xD\xCB\xCC";
		const string SET_JIANGUOYUN_DATA				= "\xD\xCB\xEF";
		const string SET_WEBDAV_DATA					= "\xD\xCC\x73";

        public event EventHandler EventCloudStatusUpdate
        {	add {_cloudStatusUpdateEvent += value;}
			remove {_cloudStatusUpdateEvent -= value;}
        }
        public event EventHandler EventCloudModeUpdate
        {	add {_cloudModeUpdateEvent += value;}
			remove {_cloudModeUpdateEvent -= value;}
        }
        public event EventHandler EventCloudLoginRequestUpdate
        {	add {_cloudLoginRequestUpdateEvent += value;}
			remove {_cloudLoginRequestUpdateEvent -= value;}
        }
        public event EventHandler EventClearCloudLoginRequest
        {	add {ClearCloudLoginRequestEvent += value;}
			remove {ClearCloudLoginRequestEvent -= value;}
        }
        EventHandler _cloudStatusUpdateEvent;
        EventHandler _cloudModeUpdateEvent;
        EventHandler _cloudLoginRequestUpdateEvent;
        EventHandler ClearCloudLoginRequestEvent;
        #endregion

        /// <summary>
        /// Receives inbound messages from the device's publisher once Subscribe has attached it.
        /// </summary>
        Listener _listener = new Listener(); 
		public Publisher _publisher;
		/// <summary>
		/// Outbound channel: every command and poll request from this class is raised here.
		/// </summary>
		public Publisher CloudServicesPublisher = new Publisher(); 
		
		/// <summary>
		/// Shared by all instances and keyed by the number given to Init; Dictionary.Add throws if
		/// two instances use the same number.
		/// </summary>
		public static Dictionary<int, Publisher> subCloudServices 	= new Dictionary<int, Publisher>();	
		
		
		Int16 gnNumber;
		/// <summary>
		/// 0 while detached, 1 after a complete Subscribe; this stops the handler being attached
		/// twice or detached when it is not attached.
		/// </summary>
		Int16 gnSubscribingStatus;
		
        /// <summary>
        /// Each status field holds one byte from positions 4 to 9 of a status reply, in the order
        /// declared here.
        /// </summary>
        public Int16 gnDropboxStatus;
		public Int16 gnGoogleDriveStatus;
		public	Int16 gnBoxStatus;
		public	Int16 gnJianguoyunStatus;
		public 	Int16 gnOneDriveStatus;
		public 	Int16 gnWebDAVStatus;
		
		/// <summary>
		/// The mode fields are filled the same way from a mode reply.
		/// </summary>
		public	Int16 gnDropboxMode;
		public	Int16 gnGoogleDriveMode;
		public	Int16 gnBoxMode;
		public	Int16 gnJianguoyunMode;
		public	Int16 gnOneDriveMode;
		public	Int16 gnWebDAVMode;
		
		public	String gsBoxUser;
		public	String gsBoxPassword;
		public	Int16 gnBoxKeyboard;
		
		public	String gsJianguoyunUser;
		public	String gsJianguoyunPassword;
		public	Int16 gnJianguoyunKeyboard;
		
		public	String gsWebDAVUser;
		public	String gsWebDAVPassword;
		public	Int16 gnWebDAVKeyboard;
		
		public	Int16 gnCloudDriveInUse;
		/// <summary>
		/// Raw request code taken from position 3 of the last login-request message.
		/// </summary>
		public	Int16 gnCloudLoginRequest;

        /// <summary>
        /// Must run before Subscribe, which uses gnNumber to find the inbound publisher.
        /// </summary>
        public void Init(Int16 nNumber) 
        {	
            gnNumber = nNumber;
            subCloudServices.Add(gnNumber, CloudServicesPublisher);
        }
        public void Subscribe() 
        {			
            if(gnSubscribingStatus == 0)
            {	
                try 
                {
                    // Throws KeyNotFoundException if no inbound publisher exists for gnNumber; the
                    // catch logs it and gnSubscribingStatus stays 0, so a later call can retry.
                    _publisher = ProgramMain.mainCloudServices[gnNumber];
                    _listener.Subscribe(_publisher);
                    _listener.Response += new EventHandler<RaiseArgs>(ReceiveDataHandler);	
					
                    // The pollMedAdd code asks the receiver of CloudServicesPublisher to add these
                    // queries to its recurring polls; Unsubscribe takes them out again with
                    // pollMedRemove.
                    CloudServicesPublisher.RaiseEvent(GET_CLOUD_STATUS, (Int16)ReceiveType.pollMedAdd);
                    CloudServicesPublisher.RaiseEvent(GET_CLOUD_MODE, (Int16)ReceiveType.pollMedAdd);
                    // Set only after every step above has succeeded.
                    gnSubscribingStatus      = 1;
					
                }
                catch(Exception e)
                {
                    ErrorLog.Error(string.Format("[CloudServices]---[Subscribe] Receive exception Error: {0}", e.Message) );
                }	
            }
        }
        public void Unsubscribe() 
        {	
            if(gnSubscribingStatus == 1)
            {	
                try 
                {
                    _listener.Unsubscribe(_publisher);
                    // Delegates compare by method and target, so removing a new delegate for the
                    // same method detaches the one added in Subscribe.
                    _listener.Response -= new EventHandler<RaiseArgs>(ReceiveDataHandler);	

                    CloudServicesPublisher.RaiseEvent(GET_CLOUD_STATUS, (Int16)ReceiveType.pollMedRemove);
                    CloudServicesPublisher.RaiseEvent(GET_CLOUD_MODE, (Int16)ReceiveType.pollMedRemove);
					
                }
                catch(Exception e)
                {
                    ErrorLog.Error(string.Format("[CloudServices]---[Unsubscribe] Receive exception Error: {0}", e.Message) );
                }	
                // Reset even when a step above threw, so Subscribe can attach again.
                gnSubscribingStatus      = 0;
            }
        }

        void PassToMainQueue(String sData)
        {
            CloudServicesPublisher.RaiseEvent(sData);
        }	
        /// <summary>
        /// The second argument is a ReceiveType code passed along with the command, such as
        /// addToQueueEnd.
        /// </summary>
        void PassToMainQueue(String sData, Int16 nNumber)
        {
            CloudServicesPublisher.RaiseEvent(sData, nNumber);
        }	

        /// <summary>
        /// Messages that match none of the four prefixes are ignored.
        /// </summary>
        void ReceiveDataHandler(object sender, RaiseArgs e)
        {  
            String sData =  e.Message;
            if(sData.StartsWith("\x8\xCB"+ "\x8F"))
            {
                ProcessCloudModeCommand(sData);
            }	
            else if(sData.StartsWith("\x8\xCB"+ "\x4C"))
			{           
                ProcessCloudStatusCommand(sData);
			}
			else if(sData.StartsWith("\xff" + "\xff" + "\xff"))
			{    
			    ProcessCloudLoginRequest(sData);
			}
            else if(sData.StartsWith("\xff" + "\xff" + "\xfa"))
            {
                ClearCloudLoginrequest();
            }
        }

        private void ProcessCloudModeCommand(String sData)
        {
			// Replies shorter than ten characters are dropped, because positions 4 to 9 are read.
			if(sData.Length >= 10)
			{
				// Latin-1 maps each character from 0 to 255 to exactly one byte, so byte indices
				// match string positions.
				Byte[] bytes = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);

				gnDropboxMode		= bytes[4];
				gnGoogleDriveMode   = bytes[5];
				gnBoxMode		    = bytes[6];
				gnJianguoyunMode    = bytes[7];
				gnOneDriveMode		= bytes[8];
				gnWebDAVMode		= bytes[9];
				
				// Raised only after all six fields are written, so handlers see the values from
				// one complete reply.
				_cloudModeUpdateEvent(this, null);
				
			}
        }				
		
        private void ProcessCloudStatusCommand(String sData)
        {
			if(sData.Length >= 10)
			{
				Byte[] bytes = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);

				gnDropboxStatus		= bytes[4];
				gnGoogleDriveStatus   = bytes[5];
				gnBoxStatus		    = bytes[6];
				gnJianguoyunStatus    = bytes[7];
				gnOneDriveStatus		= bytes[8];
				gnWebDAVStatus		= bytes[9];
				
				_cloudStatusUpdateEvent(this, null);
				
			}
        }

        private void ProcessCloudLoginRequest(String sData)
        {
			// Position 3 holds the request code, so at least four characters are needed.
			if(sData.Length >= 4)
			{
				Byte[] bytes = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);

				gnCloudLoginRequest		= bytes[3];
				

				// Three request codes are answered by queueing the connect command at once, and
				// the method returns without raising the login-request event; any other code is
				// left to subscribers of EventCloudLoginRequestUpdate.
				switch(gnCloudLoginRequest)
				{
					case (Int16)ReceiveType.connectDropbox:
						PassToMainQueue(SET_DROPBOX_CONNECT);
						return;
					case (Int16)ReceiveType.connectGoogleDrive:
						PassToMainQueue(SET_GOOGLEDRIVE_CONNECT);
						return;
					case (Int16)ReceiveType.connectOneDrive:
						PassToMainQueue(SET_ONEDRIVE_CONNECT);
						return;
					default:
						break;
				}
				_cloudLoginRequestUpdateEvent(this, null);
			}				
        }

        public void ClearCloudLoginrequest()
        {
            ClearCloudLoginRequestEvent(this, null);
        }

////////-----------------Cloud Commands-----------------
	
        public void sendBoxLogin(String user, String password)
		{
			int user_length = user.Length;
			int password_length = password.Length;
			// The 3 counts the type character and the two one-character length prefixes; for user
			// "ab" and password "xyz", nLength is 2 + 3 + 3 = 8.
			int nLength		= 	user_length + password_length + 3;

            // Only the lengths are printed, not the credential text.
            CrestronConsole.PrintLine( "[CloudServices]---[sendBoxLogin] user.Length: {0}", user.Length);
            CrestronConsole.PrintLine( "[CloudServices]---[sendBoxLogin] password.Length: {0}", password.Length);
            CrestronConsole.PrintLine( "[CloudServices]---[sendBoxLogin] nLength: {0}", nLength);
	    
			// Frame: command prefix, then nLength as a high and a low character (0 and 8 in the
			// example), a type character, and then each string preceded by its own length
			// character.
			String temp = SET_WEBDAV_DATA	+ 	(char)(nLength >> 8) + 	(char)nLength +
												"\x1"	+
												(char)user.Length 	+ 	user +
												(char)password.Length 	+ 	password;
			PassToMainQueue(temp);
			// Queued at the end of the queue behind the credentials and followed by a status
			// query, so the new status is read after the connect attempt.
			PassToMainQueue(SET_BOX_CONNECT, (Int16)ReceiveType.addToQueueEnd);
			PassToMainQueue(GET_CLOUD_STATUS, (Int16)ReceiveType.addToQueueEnd);
		}
		
		/// <summary>
		/// Builds the same frame as sendBoxLogin, with a different type character and connect
		/// command.
		/// </summary>
		public void sendJianguoyunLogin(String user, String password)
		{
			int user_length = user.Length;
			int password_length = password.Length;
			int nLength		= 	user_length + password_length + 3;
			
			String temp = SET_WEBDAV_DATA	+ 	(char)(nLength >> 8) + 	(char)nLength +
												"\x0"	+
												(char)user.Length 	+ 	user +
												(char)password.Length 	+ 	password;
			PassToMainQueue(temp);
			PassToMainQueue(SET_JIANGUOYUN_CONNECT, (Int16)ReceiveType.addToQueueEnd);
			PassToMainQueue(GET_CLOUD_STATUS, (Int16)ReceiveType.addToQueueEnd);
		}
		
		/// <summary>
		/// Builds the same frame again, with its own type character and connect command.
		/// </summary>
		public void sendWebDAVLogin(String user, String password)
		{
			int user_length = user.Length;
			int password_length = password.Length;
			int nLength		= 	user_length + password_length + 3;
			
			String temp = SET_WEBDAV_DATA	+ 	(char)(nLength >> 8) + 	(char)nLength +
												"\x2"	+
												(char)user.Length 	+ 	user +
												(char)password.Length 	+ 	password;
			PassToMainQueue(temp);
			PassToMainQueue(SET_WEBDAV_CONNECT, (Int16)ReceiveType.addToQueueEnd);
			PassToMainQueue(GET_CLOUD_STATUS, (Int16)ReceiveType.addToQueueEnd);
		}
		/// <summary>
		/// Each disconnect command is sent alone, with no status query queued after it, so the new
		/// status comes from the regular poll.
		/// </summary>
		public void sendDropboxDisconnect()
		{
			PassToMainQueue(SET_DROPBOX_DISCONNECT);
		}
		
		public void sendGooleDriveDisconnect()
		{
			PassToMainQueue(SET_GOOGLEDRIVE_DISCONNECT);
		}
		
		public void sendBoxDisconnect()
		{
			PassToMainQueue(SET_BOX_DISCONNECT);
		}
		
		public void sendJianguoyunDisconnect()
		{
			PassToMainQueue(SET_JIANGUOYUN_DISCONNECT);
		}
		
		public void sendWebDAVDisconnect()
		{
			PassToMainQueue(SET_WEBDAV_DISCONNECT);
		}
		
		public void sendOneDriveDisconnect()
		{
			PassToMainQueue(SET_ONEDRIVE_DISCONNECT);
		}
		
		

	}
}
