/*
 * Follows meeting sessions on the device: it polls mode, deadline, session list, time left and
 * time format, parses the replies into public fields, and sends check-in, ad hoc start, extend and
 * PIN-resend commands. Init registers vMeetingPublisher in a shared table, and Subscribe attaches
 * a listener to the inbound publisher for the same number and then raises poll requests at three
 * priorities. ReceiveDataHandler routes each reply by prefix to a parser that stores values and
 * raises an event. Session lists arrive as JSON, are filtered to today's sessions by vMeetingJSON,
 * and are read one at a time through vMeetingRefresh.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Crestron;
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes

namespace CynapBase
{	
    public  class   vMeeting
    {		
		//----------Cynap vMeeting Subscribing ------------
		//
        #region vMeeting Subscribing
		//-----------------------------------------------------
		//Cynap Get vMeeting Commands
		//-----------------------------------------------------	
        const string GET_VM_EXCHANGE_MODE 				= "\x8\xCC"+ "\xCD" + "\x0";
        const string GET_VM_MEETING_MODE                = "\x8\xCC"+ "\xD7" + "\x0";
        const string GET_VM_DEADLINE					= "\x8\xCC"+ "\xD8" + "\x0";
		const string GET_VM_SESSION_DATA				= "\x8\xCC"+ "\xc9" + "\x0";
        const string GET_VM_SESSION_TIMELEFT			= "\x8\xCC"+ "\xCC" + "\x0";
		const string GET_TIMEFORMAT						= "\x8\xCB"+ "\x1E" + "\x0";
		
		//-----------------------------------------------------
		//Cynap Set vMeeting Commands
		//-----------------------------------------------------
        const string SET_VM_RESEND_PIN                  = "\x9\xCC"+ "\xCA";
        const string SET_VM_START_SESSION				= "\x9\xCC"+ "\xCB";
        const string SET_VM_EXTEND_SESSION				= "\x9\xCC"+ "\xD5";
		const string SET_VM_TIME_LEFT_OSD				= "\x9\xCC"+ "\xD8"+ "\x1"+ "\x1";
		//-----------------------------------------------------
		
		public	void 	Init(Int16 nNumber) 
		{	
			// Must run before Subscribe, which uses the stored number to find the inbound
			// publisher.
			gnNumber 							= nNumber;
			subvMeeting.Add(gnNumber, vMeetingPublisher);
		}
		
		Listener _listener = new Listener(); 
		public Publisher _publisher;
		public Publisher vMeetingPublisher = new Publisher(); 
		
		/// <summary>
		/// Shared by all instances and keyed by Init's number; a repeated number makes
		/// Dictionary.Add throw.
		/// </summary>
		public static Dictionary<int, Publisher> subvMeeting 	= new Dictionary<int, Publisher>();	
		
		
		Int16 gnNumber;
		/// <summary>
		/// 0 while detached, 1 after a complete Subscribe.
		/// </summary>
		Int16 gnSubscribingStatus;
		
		public Int16 gnTimeFormat;
		public 	Int16 gnVM_Active;
		public	Int16 gnVM_ExchangeMode;
		public	Int16 gnVM_MeetingMode;
		public	Int16 gnVM_Deadline;
		
		public	Int16 gnNumberOfvMeetings;
		
		public 	Int32 vMeetingCurrentTimestamp;
		/// <summary>
		/// Filled from a time-left reply as a 16-bit big-endian value.
		/// </summary>
		public 	Int32 vMeetingTimeUntilNext;
		
		public 	Int32 vMeetingTimeUntilNextTemp;
		
		public  Int16 gnvMeetingcountdown;
		
		public  Int16 gnPresentationCountdown;
		
		public 	Int16	gnAdHocMettingStart;
		
		public  string gvmNOWOrganizer;
		public  string gvmNOWSubject;
		public  string gvmNOWSessionID;
		public  Int32 gvmNOWStartTime;
		public  Int32 gvmNOWEndTime;
		public  Int16 gvmNOWState;
		
		public  string[] gvmNEXTOrganizer;
		public  string[] gvmNEXTSubject;
		public  string[] gvmNEXTSessionID;
		public  Int32[] gvmNEXTStartTime;
		public  Int32[] gvmNEXTEndTime;
		public  Int16[] gvmNEXTState;
		
		public	string vMeetingOrganizer;
		public	string vMeetingSubject;
		public	string vMeetingSessionID;
		public	UInt16 vMeetingPrivate;
		public	Int32 vMeetingStartTime;
		public	Int32 vMeetingEndTime;
		public	UInt16 vMeetingPIN;
		public	UInt16 vMeetingState;
		/// <summary>
		/// Number of sessions left after vMeetingJSON's filtering; it bounds the valid indexes for
		/// vMeetingRefresh.
		/// </summary>
		public  UInt16 vmSessionDataCount;
		
		/// <summary>
		/// Scratch output of ConvertTimeStamp; every successful call overwrites all six fields.
		/// </summary>
		public 	Int16 dateYear; 
		public 	Int16 dateMonth;
		public 	Int16 dateDay;
		public 	Int16 dateHour;
		public 	Int16 dateMinute;
		public 	Int16 dateSecond;
		
		
		public	void 	Subscribe() 
		{			

			
            if(gnSubscribingStatus == 0)
            {	
				try 
				{
					// A missing entry throws; the catch logs it and leaves gnSubscribingStatus at
					// 0, so Subscribe can be retried.
					_publisher = ProgramMain.mainvMeeting[gnNumber];
					_listener.Subscribe(_publisher);
					_listener.Response += new EventHandler<RaiseArgs>(ReceiveDataHandler);	
					
					// Deadline, session list and time left go on the high-priority poll, mode and
					// exchange mode on the medium one, and time format on the low one.
					vMeetingPublisher.RaiseEvent(GET_VM_DEADLINE, (Int16)ReceiveType.pollHighAdd);
        			vMeetingPublisher.RaiseEvent(GET_VM_SESSION_DATA, (Int16)ReceiveType.pollHighAdd);
        			vMeetingPublisher.RaiseEvent(GET_VM_SESSION_TIMELEFT, (Int16)ReceiveType.pollHighAdd);
					
					
					vMeetingPublisher.RaiseEvent(GET_VM_MEETING_MODE, (Int16)ReceiveType.pollMedAdd); 
					vMeetingPublisher.RaiseEvent(GET_VM_EXCHANGE_MODE, (Int16)ReceiveType.pollMedAdd);
					vMeetingPublisher.RaiseEvent(GET_TIMEFORMAT, (Int16)ReceiveType.pollLowAdd);
                    gnSubscribingStatus      = 1;
				}
				catch(Exception e)
				{
						 ErrorLog.Error(string.Format("[vMeeting]---[Subscribe] Receive exception Error: {0}", e.Message) );
				}	
            }
		}
		
		public	void 	Unsubscribe() 
		{	
            if(gnSubscribingStatus == 1)
            {	
				try 
				{
					
					_listener.Unsubscribe(_publisher);
					// Delegates compare by method and target, so this removes the handler added in
					// Subscribe.
					_listener.Response -= new EventHandler<RaiseArgs>(ReceiveDataHandler);	
					
					// Each Remove code here must match the Add code used in Subscribe for the same
					// query, or the poll stays active.
					vMeetingPublisher.RaiseEvent(GET_VM_DEADLINE, (Int16)ReceiveType.pollHighRemove);
        			vMeetingPublisher.RaiseEvent(GET_VM_SESSION_DATA, (Int16)ReceiveType.pollHighRemove);
        			vMeetingPublisher.RaiseEvent(GET_VM_SESSION_TIMELEFT, (Int16)ReceiveType.pollHighRemove);
					
					vMeetingPublisher.RaiseEvent(GET_VM_MEETING_MODE, (Int16)ReceiveType.pollMedRemove);
					vMeetingPublisher.RaiseEvent(GET_VM_EXCHANGE_MODE, (Int16)ReceiveType.pollMedRemove);
					vMeetingPublisher.RaiseEvent(GET_TIMEFORMAT, (Int16)ReceiveType.pollLowRemove);
				}
				catch(Exception e)
				{
						 ErrorLog.Error(string.Format("[vMeeting]---[Unsubscribe] Receive exception Error: {0}", e.Message) );
				}	
                // Reset even if a step above threw.
                gnSubscribingStatus      = 0;
            }
		}
		
		void	PassToMainQueue(String sData)
        {
			vMeetingPublisher.RaiseEvent(sData);
        }	

		void	PassToMainQueue(String sData, Int16 nNumber)
        {
			vMeetingPublisher.RaiseEvent(sData, nNumber);
			
        }	

////////-----------------Receiving Feedback Logic-----------------


		void ReceiveDataHandler(object sender, RaiseArgs e)
        {  
			// Replies that match no prefix are ignored.
			String sData =  e.Message;

			//-----------------Display vMeetings-----------------
			if(sData.StartsWith("\x8\xCC"+ "\xD7"))
            {

				ProcessvMeetingModeCommand(sData);
				
            }	
			
			//-----------------Exchange Mode-----------------
			else if(sData.StartsWith("\x8\xCC"+ "\xCD"))
            {

				ProcessvMeetingExchangeModeCommand(sData);

            }	
			else if(sData.StartsWith("\x8\xCC"+ "\xD8"))
            {

				ProcessvMeetingDeadlineCommand(sData);
            }	
			else if(sData.StartsWith("\x8\xCC"+ "\xCC"))
            {

				ProcessvMeetingTimeUntilNextCommand(sData);
            }	
			else if(sData.StartsWith("\x9\xCC"+ "\xCB" + "\0"))
            {
				ProcessvMeetingStartSessionGood(sData);
            }
			
			else if(sData.StartsWith("\x9\xCB"+ "I" + "\0"))      
			{           
				ProcessEndPresentation(sData);
			}

			else if(sData.StartsWith("\xa" + "\x01" + "\xCC" + "\xC9"))
            {

				ProcessvMeetingSessionCommand(sData);
				
            }

			else if(sData.StartsWith("\x8" + "\xCB" + "\x1E"))
			{
				ProcessCynapTimeFormatCommand(sData);
			}
			
        }
////////-----------------Receiving Feedback Logic-----------------

		void ProcessCynapTimeFormatCommand(String sData)
		{
			// Position 4 holds the value, so five characters are required; the mode, exchange mode
			// and deadline parsers use the same check.
			if(sData.Length >= 5)
			{
				// Latin-1 keeps one byte per character, so indices match string positions.
				Byte[] bytes = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);

				gnTimeFormat	= bytes[4];
				TimeFormatUpdateEvent(this, null);
				
			}
		}


        private void ProcessvMeetingModeCommand(String sData)
        {
			if(sData.Length >= 5)
			{
				Byte[] bytes = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);

				gnVM_MeetingMode		= bytes[4];
				vMeetingModeUpdateEvent(this, null);
			}
        }				
		
        private void ProcessvMeetingExchangeModeCommand(String sData)
        {
			if(sData.Length >= 5)
			{
				Byte[] bytes = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);

				gnVM_ExchangeMode		= bytes[4];
				vMeetingExchangeModeUpdateEvent(this, null);
			}
        }	
		
		private void ProcessvMeetingDeadlineCommand(String sData)
        {
			if(sData.Length >= 5)
			{
				Byte[] bytes = System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);
				
				Int16 tempvMeetingDeadline = bytes[4];
				// The event below is raised on every reply, whether or not the value changed.
				if(gnVM_Deadline != tempvMeetingDeadline)
				{
					gnVM_Deadline = tempvMeetingDeadline;
				}
				vMeetingDeadLineEvent(this, null);
			}
        }	
		
		
		private void ProcessvMeetingTimeUntilNextCommand(String sData)
        {
			if(sData.Length >= 6)
			{
				Byte[] bytes 					= System.Text.Encoding.GetEncoding("latin1").GetBytes(sData);
				// Positions 4 and 5 form a big-endian number: bytes 0x01 and 0x2C give 256 + 44 =
				// 300.
				vMeetingTimeUntilNext			= (bytes[4] << 8) + bytes[5];
				
				vMeetingTimeUntilNextEvent(this, null);
			}
        }	

		
		private void ProcessvMeetingStartSessionGood(String sData)
        {
			
			
			// Asks for a fresh session list at the end of the queue; the event below is raised
			// without waiting for it, and the new list, once it arrives, goes through
			// vMeetingJSON.
			PassToMainQueue(GET_VM_SESSION_DATA, (Int16)ReceiveType.addToQueueEnd);
			vMeetingStartSessionUpdateEvent(this, null); 
			
        }	
		
		private void ProcessEndPresentation(String sData)
        {
			
			// Requests the same session re-read as after a started session.
			PassToMainQueue(GET_VM_SESSION_DATA, (Int16)ReceiveType.addToQueueEnd);
			vMeetingPresentationUpdateEvent(this, null); 
			
        }
        
        public void ProcessvMeetingSessionCommand(String sData)
        {
			// The first eight characters are a header and anything after them is passed on, so an
			// eight-character header plus "[]" hands "[]" to vMeetingJSON.
			if(sData.Length > 9)
			{
				String sJSONvMeetingSessionData = sData.Substring(8, sData.Length - 8); 
				vMeetingJSON(sJSONvMeetingSessionData);
			}
			
        }	
        
////////-----------------Receiving Feedback Logic-----------------


////////-----------------vMeeting Start Logic------------------

		
		public void	setVMCheckinCommand( string sPIN, string sSessionID)
		{
			
			
			
			Int32 nLength;
			
			// The 2 counts the two length characters; PIN "1234" and session ID "abc" give 4 + 3 +
			// 2 = 9.
			nLength 	= sPIN.Length + sSessionID.Length + 2;
			
			
			
			// Frame: prefix, total length, PIN length, PIN, session ID length, session ID; each
			// length is a single character.
			String temp =	SET_VM_START_SESSION +	(char)nLength +	(char)sPIN.Length + sPIN + (char)sSessionID.Length + sSessionID;
		
			PassToMainQueue(temp);
		}
		
		
		public void	setVMAdHocStartCommand(Int32 nTime)
		{
			
			// BitConverter.GetBytes returns bytes in machine order; on a little-endian machine
			// bytes[0] is the low byte.
			Byte[] nTimeBytes = BitConverter.GetBytes(nTime);
			
			// Sends the low 16 bits high byte first, so 300 becomes 0x01 then 0x2C; any higher
			// bytes of nTime are dropped.
			String temp =	"\x9\xCC"+ "\xCB" + "\x2" + (char)nTimeBytes[1] + (char)nTimeBytes[0];
		
			PassToMainQueue(temp);
		}
		
		
		public void	setVMExtendMeetingCommand(Int32 nTime)
		{
			
			Byte[] nTimeBytes = BitConverter.GetBytes(nTime);
			
			
			// Uses the same two-byte encoding as setVMAdHocStartCommand.
			String temp =	"\x9\xCC"+ "\xD5" + "\x2" + (char)nTimeBytes[1] + (char)nTimeBytes[0];
			
		
			PassToMainQueue(temp);
		}
		
		public void	setVMTimeLeftCommand()
		{
			
			
			PassToMainQueue(SET_VM_TIME_LEFT_OSD);
		}
		
		public void	sendResendPINCommand(String sSessionID)
		{
			
			
			// The first length counts the ID plus its own length character, so ID "abc" is sent as
			// 4, 3, "abc".
			String temp =	SET_VM_RESEND_PIN + (char)(sSessionID.Length+1) + (char)(sSessionID.Length) + sSessionID;
		
			
			PassToMainQueue(temp);
		}		
		
		public void	setvMeetingDisplayCalander(Int16 vMeetingCalander)
		{
			// Zero means off; any other value means on.
			if(vMeetingCalander == 0)
			{
				 PassToMainQueue("off", (Int16)ReceiveType.setvMeetingDisplayOff);
			}
			else
			{
				 PassToMainQueue("on", (Int16)ReceiveType.setvMeetingDisplayOn);
			}

		}
////////-----------------vMeeting Start Logic------------------
		
		
		private class vmOrganizer
		{
			/// <summary>
			/// JSON mapping for a session's organizer object.
			/// </summary>
			[JsonProperty("email")]
			public string Email { get; set; }
		
			[JsonProperty("name")]
			public string Name { get; set; }
		}


        /// <summary>
        /// JSON mapping for one entry of the session list.
        /// </summary>
        private class vMeetingSessionData
        {

			[JsonProperty("organizer")]
			public vmOrganizer vmOrganizerData { get; set; }
		
			[JsonProperty("private")]
			public bool Private { get; set; }
		
			[JsonProperty("id")]
			public string SessionID { get; set; }
		
			[JsonProperty("subject")]
			public string Subject { get; set; }
			
			[JsonProperty("end")]
			public Int32 EndTime { get; set; }
			
			[JsonProperty("start")]
			public Int32 StartTime { get; set; }
			
			/// <summary>
			/// Stored as Int32 here and narrowed to UInt16 by vMeetingRefresh.
			/// </summary>
			[JsonProperty("pin")]
			public Int32 Pin { get; set; }
			
			[JsonProperty("state")]
			public UInt16 State { get; set; }

        }
		
		/// <summary>
		/// Replaced wholesale by each successful parse in vMeetingJSON.
		/// </summary>
		private List<vMeetingSessionData> vmSessionData = new List<vMeetingSessionData>();
		

		
		public void	vMeetingRefresh(Int32 nIndex)
		{
			// nIndex is 1-based: 1 reads the first session, and 0 or a value above
			// vmSessionDataCount throws ArgumentOutOfRangeException.
			vMeetingOrganizer									= vmSessionData[nIndex-1].vmOrganizerData.Name;
			vMeetingSubject                  					= vmSessionData[nIndex-1].Subject;
			vMeetingSessionID               					= vmSessionData[nIndex-1].SessionID;
			// The boolean becomes 1 for true and 0 for false.
			vMeetingPrivate              						= Convert.ToUInt16(vmSessionData[nIndex-1].Private);
			vMeetingStartTime              						= vmSessionData[nIndex-1].StartTime;
			vMeetingEndTime              						= vmSessionData[nIndex-1].EndTime;
			vMeetingState              							= vmSessionData[nIndex-1].State;
			vMeetingPIN              							= Convert.ToUInt16(vmSessionData[nIndex-1].Pin);
		}

		
		public void	vMeetingJSON(String sJSONvMeetingSessionData)
		{
			// Null input is skipped, and no event is raised.
			if(sJSONvMeetingSessionData != null)
            {
                try
                {

					// Fills the date fields with the current local date.
					ConvertTimeStamp(CurrentTimestamp());
					
					// Saved now because ConvertTimeStamp overwrites dateDay for each session in
					// the loop below.
					Int16	tempDay = dateDay;

					String sJSONTemp;
					
					// Rewrites an organizer given as the string "[]" into an empty object, so it
					// can deserialize into vmOrganizer.
					sJSONTemp = sJSONvMeetingSessionData.Replace("\"organizer\":\"[]\"","\"organizer\":{\"email\":\"\",\"name\":\"\"}");

					
					JsonSerializerSettings jsSetting    = new JsonSerializerSettings();
					jsSetting.NullValueHandling         = NullValueHandling.Ignore;

					// If this throws, the catch logs the error, vmSessionData keeps its previous
					// list and no event is raised.
					vmSessionData			                = Newtonsoft.Json.JsonConvert.DeserializeObject<List<vMeetingSessionData>>(sJSONTemp);
					
					vmSessionDataCount  = Convert.ToUInt16(vmSessionData.Count);
					
					for(Int16 iCount = 0; iCount < vmSessionDataCount; iCount++)
					{
						Int32	tempStartTime	= vmSessionData[iCount].StartTime;
						ConvertTimeStamp(tempStartTime);
						
						Int16	temp2Day 	= dateDay;
						
						
						// Only the day of the month is compared, not the month or the year.
						if(temp2Day != tempDay)
						{
							vmSessionData.RemoveAt(iCount);	
							vmSessionDataCount--;
							
							// After RemoveAt the next session shifts into slot iCount, so stepping
							// back keeps it from being skipped.
							iCount--;
						}

					}
					
					// Recomputed from the list, so the count matches what vMeetingRefresh may
					// index.
					vmSessionDataCount  = Convert.ToUInt16(vmSessionData.Count);
					
					vMeetingSessionUpdateEvent(this, null);  

                }
                catch (Exception e)
                {
                   ErrorLog.Error(string.Format("[vMeeting]---[vMeetingJSON] Exception Error: {0}", e.Message) );
                }

            }
		}
	
		
		/// <summary>
		/// Adds the seconds to the Unix epoch, and ToLocalTime treats the unspecified-kind DateTime
		/// as UTC, so 86400 gives one day after the epoch in local time. If the conversion throws,
		/// the six fields keep their previous values.
		/// </summary>
		public	void ConvertTimeStamp (Int32 dUnixTimeStamp )
        {
			
			try
			{  
				DateTime 	dtDateTime 			= new DateTime(1970,1,1,0,0,0,0);
				
				dtDateTime              		= dtDateTime.AddSeconds( dUnixTimeStamp ).ToLocalTime();

				dateYear                        = Convert.ToInt16(dtDateTime.Year);
				dateMonth                       = Convert.ToInt16(dtDateTime.Month);
				dateDay                         = Convert.ToInt16(dtDateTime.Day);
				dateHour                        = Convert.ToInt16(dtDateTime.Hour);
				dateMinute                      = Convert.ToInt16(dtDateTime.Minute);
				dateSecond                      = Convert.ToInt16(dtDateTime.Second);
				
			}
			catch(Exception E)
			{
				ErrorLog.Error(string.Format("[ConvertTimeStamp]Exception Error: {0}", E.Message) );
				CrestronConsole.PrintLine( string.Format("[ConvertTimeStamp]Exception Error: {0}", E.Message) );
			}
        }
		
		public int CurrentTimestamp ()
        {
			// Whole seconds since the Unix epoch in UTC, truncated to int.
			return (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
		}

////////-----------------vMeeting Events------------------
		
		public event EventHandler EventvMeetingModeUpdate
		{	add {vMeetingModeUpdateEvent += value;}
			remove {vMeetingModeUpdateEvent -= value;}
		}
		
		public event EventHandler EventvMeetingExchangeModeUpdate
		{	add {vMeetingExchangeModeUpdateEvent += value;}
			remove {vMeetingExchangeModeUpdateEvent -= value;}
		}

		public event EventHandler EventvMeetingDeadlineUpdate
		{	add {vMeetingDeadLineEvent += value;}
			remove {vMeetingDeadLineEvent -= value;}
		}
		
		public event EventHandler EventvMeetingtimeUntilNextUpdate
		{	add {vMeetingTimeUntilNextEvent += value;}
			remove {vMeetingTimeUntilNextEvent -= value;}
		}
		
		public event EventHandler EventvMeetingstartSessionUpdate
		{	add {vMeetingStartSessionUpdateEvent += value;}
			remove {vMeetingStartSessionUpdateEvent -= value;}
		}

		
		public event EventHandler EventvMeetingSessionUpdate
		{	add {vMeetingSessionUpdateEvent += value;}
			remove {vMeetingSessionUpdateEvent -= value;}
		}

		public event EventHandler EventvTimeFormatUpdate
		{	add {TimeFormatUpdateEvent += value;}
			remove {TimeFormatUpdateEvent -= value;}
		}
		
		public event EventHandler EventvMeetingPresentationUpdate
		{	add {vMeetingPresentationUpdateEvent += value;}
			remove {vMeetingPresentationUpdateEvent -= value;}
		}
		

		/// <summary>
		/// Backing delegates for the public events above; the parsers invoke them directly.
		/// </summary>
		private EventHandler vMeetingModeUpdateEvent;
		private EventHandler vMeetingExchangeModeUpdateEvent;
		private EventHandler vMeetingDeadLineEvent;
		private EventHandler vMeetingTimeUntilNextEvent;
		private EventHandler vMeetingStartSessionUpdateEvent;
		private EventHandler vMeetingSessionUpdateEvent;
		private EventHandler TimeFormatUpdateEvent;
		private EventHandler vMeetingPresentationUpdateEvent;
		
		#endregion vMeeting Subscribing

		
    }
}
