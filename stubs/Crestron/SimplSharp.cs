// Stand-in for Crestron's SIMPL# SDK (Crestron.SimplSharp): CTimer, ErrorLog and CrestronConsole,
// only the members CynapBase calls. Not Crestron's code.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>
    /// Timer on System.Threading.Timer (ms); an exception in the callback is logged, as the processor does.
    /// </summary>
    public class CTimer : IDisposable
    {
        private readonly Timer gtTimer;

        public CTimer(CTimerCallbackFunction callbackFunction, object userSpecific, long dueTime, long repeatPeriod)
        {
            gtTimer = new Timer(delegate(object state)
            {
                try
                {
                    callbackFunction(state);
                }
                catch (Exception e)
                {
                    ErrorLog.Error("[CTimer] Exception in callback: {0}", e);
                }
            }, userSpecific, dueTime, repeatPeriod);
        }

        public void Stop()
        {
            gtTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Reset(long dueTime, long repeatPeriod)
        {
            gtTimer.Change(dueTime, repeatPeriod);
        }

        public void Dispose()
        {
            gtTimer.Dispose();
        }
    }

    public static class ErrorLog
    {
        public static void Error(string format, params object[] args)
        {
            Console.Error.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }
    }

    public static class CrestronConsole
    {
        public static void PrintLine(string format, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
