using System;

namespace CynapBase
{
    /// <summary>
    /// Publisher/Listener間のメッセージ
    /// </summary>
    public class RaiseArgs : EventArgs
    {
        public string Message { get; private set; }
        public short CommandType { get; private set; }

        public RaiseArgs(string message, short commandType)
        {
            Message = message;
            CommandType = commandType;
        }
    }
}
