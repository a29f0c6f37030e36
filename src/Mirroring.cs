/*
 * Tracks mirroring, AUX override and AUX settings state for one numbered device by exchanging
 * byte-string commands through publisher and listener pairs. Init registers this instance's
 * outgoing publisher in a static table keyed by its number. Subscribe then attaches the listener
 * to the matching publisher taken from ProgramMain.mainMirroring and sends the three status
 * queries tagged pollMedAdd. Incoming messages reach ReceiveDataHandler, which routes them by
 * their first three bytes to a parser that stores the fifth byte in a public field and raises the
 * matching update event. The set methods send a command followed by a status query so the stored
 * state refreshes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace CynapBase
{
    public class Mirroring
    {
        /// <summary>
        /// Outgoing channel: every query and command from this instance is raised on it, and Init
        /// stores it in subMirroring under this instance's number.
        /// </summary>
        public Publisher MirroringPublisher = new Publisher();
        /// <summary>
        /// Receives messages from the publisher attached in Subscribe and hands them to
        /// ReceiveDataHandler through its Response event.
        /// </summary>
        private Listener _listener = new Listener();

        #region Command to device MCNAP100/MCNAP16

        private const string GET_MIRRORING_STATUS = "\x08\xCB\xD8\x00";
        private const string GET_AUX_OVERRIDE_STATUS = "\x08\xCB\xD7\x00";
        private const string GET_AUX_SETTINGS_STATUS = "\x08\xCB\x5B\x00";
        private const string SET_MIRRORING_ON = "\x09\xCB\xD8\x01\x01";
        private const string SET_MIRRORING_OFF = "\x09\xCB\xD8\x01\x00";
        #endregion

        #region Events
        public event EventHandler EventMirroringStatusUpdate;
        public event EventHandler EventMirroringAUXStatusUpdate;
        public event EventHandler EventMirroringAUXSettingsUpdate;
        #endregion

        #region Public Fields
        public Publisher _publisher;
        /// <summary>
        /// Last value read from byte index 4 of a mirroring status reply; setMirroringToggle
        /// decides on it.
        /// </summary>
        public short gnMirroringStatus;
        public short gnAUXStatus;
        public short gnAUXSettings;
        #endregion
        #region Private fields
        private short gnNumber;
        /// <summary>
        /// Holds 1 while subscribed and 0 otherwise, so repeated Subscribe or Unsubscribe calls do
        /// nothing.
        /// </summary>
        private short gnSubscribingStatus;
        /// <summary>
        /// Static, so every instance shares it; keys are the numbers passed to Init.
        /// </summary>
        public static Dictionary<int, Publisher> subMirroring = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
        #endregion

        #region Public method
        /// <summary>
        /// Init
        /// </summary>
        /// <param name="nNumber"></param>
        public void Init(short nNumber)
        {
            gnNumber = nNumber;
            // Dictionary.Add throws on a key already present, so each number can be initialized
            // only once per process.
            subMirroring.Add(gnNumber, MirroringPublisher);
        }


        /// <summary>
        /// Subscribe to receive data from Main - Device
        /// </summary>
        public void Subscribe()
        {
            if (gnSubscribingStatus == 0)
            {
                try
                {
                    // The indexer throws if gnNumber has no entry; the catch logs it and
                    // gnSubscribingStatus stays 0, so Subscribe can be retried.
                    _publisher = ProgramMain.mainMirroring[gnNumber];
                    _listener.Subscribe(_publisher);
                    _listener.Response += new EventHandler<RaiseArgs>(ReceiveDataHandler);
                    MirroringPublisher.RaiseEvent(GET_MIRRORING_STATUS, (short)ReceiveType.pollMedAdd);
                    MirroringPublisher.RaiseEvent(GET_AUX_OVERRIDE_STATUS, (short)ReceiveType.pollMedAdd);
                    MirroringPublisher.RaiseEvent(GET_AUX_SETTINGS_STATUS, (short)ReceiveType.pollMedAdd);
                    // Set only after every step above succeeded.
                    gnSubscribingStatus = 1;
                }
                catch (Exception e)
                {
                    ErrorLog.Error(string.Format("[Mirroring]---[Subscribe] Receive exception Error: {0}\n", e.Message));
                }

            }
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public void Unsubscribe()
        {
            if (gnSubscribingStatus == 1)
            {
                try
                {
                    _listener.Unsubscribe(_publisher);
                    // Removal works with a new delegate because delegates compare equal by target
                    // and method.
                    _listener.Response -= new EventHandler<RaiseArgs>(ReceiveDataHandler);
                    MirroringPublisher.RaiseEvent(GET_MIRRORING_STATUS, (short)ReceiveType.pollMedRemove);
                    MirroringPublisher.RaiseEvent(GET_AUX_OVERRIDE_STATUS, (short)ReceiveType.pollMedRemove);
                    MirroringPublisher.RaiseEvent(GET_AUX_SETTINGS_STATUS, (short)ReceiveType.pollMedRemove);
                }
                catch (Exception e)
                {
                    ErrorLog.Error(string.Format("[Mirroring]---[Unsubscribe] Receive exception Error: {0}\n", e.Message));
                }
                // Cleared even when a step above threw, so a later Subscribe attaches again.
                gnSubscribingStatus = 0;
            }
        }

        /// <summary>
        /// Get/PassToMainQueue
        /// </summary>
        /// <param name="sData"></param>
        private void PassToMainQueue(string sData)
        {
            MirroringPublisher.RaiseEvent(sData);
        }
        /// <summary>
        /// Get/PassToMainQueue
        /// </summary>
        /// <param name="sData"></param>
        private void PassToMainQueue(string sData, short nNumber)
        {
            MirroringPublisher.RaiseEvent(sData, nNumber);
        }
        #endregion

        #region Handle events

        private void ReceiveDataHandler(object sender, RaiseArgs e)
        {
            string sData = e.Message;
            // Replies are matched on the first three bytes of the GET constant they answer;
            // messages matching none are ignored.
            if (sData.StartsWith("\x08\xCB\xD8"))
            {
                ProcessMirroringStatusCommand(sData);
                return;
            }
            if (sData.StartsWith("\x08\xCB\xD7"))
            {
                ProcessAUXStatusCommand(sData);
                return;
            }
            if (sData.StartsWith("\x08\xCB\x5B"))
            {
                ProcessAUXSettingsCommand(sData);
                return;
            }
        }
        #endregion
        #region ProcessCommands
        private void ProcessMirroringStatusCommand(string sData)
        {
            // Five characters guarantee that index 4 exists, and latin1 maps each character to one
            // byte, so the buffer length equals the string length. For a five-character reply
            // whose last character is 0x01, gnMirroringStatus becomes 1.
            if (sData.Length >= 5)
            {
                byte[] buffer = Encoding.GetEncoding("latin1").GetBytes(sData);
                gnMirroringStatus = buffer[4];
                EventMirroringStatusUpdate(this, null);
            }
        }
        private void ProcessAUXSettingsCommand(string sData)
        {
            // Uses the same length check and byte position as the mirroring status parser.
            if (sData.Length >= 5)
            {
                byte[] buffer = Encoding.GetEncoding("latin1").GetBytes(sData);
                gnAUXSettings = buffer[4];
                EventMirroringAUXSettingsUpdate(this, null);
            }
        }
        private void ProcessAUXStatusCommand(string sData)
        {
            if (sData.Length >= 5)
            {
                byte[] buffer = Encoding.GetEncoding("latin1").GetBytes(sData);
                gnAUXStatus = buffer[4];
                EventMirroringAUXStatusUpdate(this, null);
            }
        }
        #endregion

        #region Method
        public void setMirroringOn()
        {
            PassToMainQueue(SET_MIRRORING_ON);
            // The status query is queued after the command, so its reply updates gnMirroringStatus
            // and raises EventMirroringStatusUpdate.
            PassToMainQueue(GET_MIRRORING_STATUS, (short)ReceiveType.addToQueueEnd);
        }

        public void setMirroringOff()
        {
            PassToMainQueue(SET_MIRRORING_OFF);
            PassToMainQueue(GET_MIRRORING_STATUS, (short)ReceiveType.addToQueueEnd);
        }
        public void setMirroringToggle()
        {
            // Any nonzero stored status counts as on, so a value of 2 leads to setMirroringOff.
            if (gnMirroringStatus == 0)
            {
                setMirroringOn();
            }
            else
            {
                setMirroringOff();
            }
        }
        #endregion
    }
}
