using System;

namespace CynapBase
{
    /// <summary>
    /// メッセージ受信側：購読中の全Publisherのメッセージを Response で渡す
    /// </summary>
    public class Listener
    {
        #region Events
        public event EventHandler<RaiseArgs> Response;
        #endregion

        #region Public method
        /// <summary>
        /// Calling this twice for one publisher attaches MessageRaised twice, so each message is
        /// delivered twice.
        /// </summary>
        public void Subscribe(Publisher publisher)
        {
            publisher.EventMessageRaised += MessageRaised;
        }

        public void Unsubscribe(Publisher publisher)
        {
            publisher.EventMessageRaised -= MessageRaised;
        }
        #endregion

        #region Handle events
        private void MessageRaised(object sender, RaiseArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            EventHandler<RaiseArgs> handler = Response;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion
    }
}
