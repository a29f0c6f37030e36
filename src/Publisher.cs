using System;

namespace CynapBase
{
    /// <summary>
    /// メッセージ送信元：購読中の全Listenerへメッセージを渡す
    /// </summary>
    public class Publisher
    {
        #region Events
        internal event EventHandler<RaiseArgs> EventMessageRaised;
        #endregion

        #region Public method
        /// <summary>
        /// Raise a message without a command type (0: queue it first)
        /// </summary>
        /// <param name="message"></param>
        public void RaiseEvent(string message)
        {
            RaiseEvent(message, 0);
        }

        /// <summary>
        /// Raise a message with its command type (see ReceiveType)
        /// </summary>
        /// <param name="message"></param>
        /// <param name="commandType"></param>
        public void RaiseEvent(string message, short commandType)
        {
            EventHandler<RaiseArgs> handler = EventMessageRaised;
            if (handler != null)
            {
                handler(this, new RaiseArgs(message, commandType));
            }
        }
        #endregion
    }
}
