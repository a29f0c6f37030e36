using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CynapBase.Tests
{
    /// <summary>
    /// One host joined as the SIMPL program joins it (modules Init, ProgramMain.Init, modules Subscribe,
    /// every event subscribed), on the one device stand-in that all tests share.
    /// </summary>
    public class Rig
    {
        public const string Password = "secret";
        public static readonly CynapDevice.CynapDevice Device = StartDevice();
        /// <summary>
        /// Static, so each rig gets a number no earlier rig in the run used.
        /// </summary>
        private static short gnNextNumber = 100;

        public readonly ProgramMain Main = new ProgramMain();
        public readonly Mirroring Mirroring = new Mirroring();
        public readonly CloudServices Cloud = new CloudServices();
        public readonly vMeeting Meeting = new vMeeting();
        public readonly Browsing Browsing = new Browsing();
        private readonly int gnFirstLink;
        private readonly Dictionary<string, int> gdEvents = new Dictionary<string, int>();

        public Rig(bool mirroring = false, bool cloud = false, bool meeting = false, bool browsing = false,
                   string password = Password, ushort connectionType = 0, int power = 1)
        {
            short n = gnNextNumber++;
            // The power argument picks the seeded power reply; 0 leaves the device off.
            Device.Seed("08CB0C00 08CB0C010" + power);
            List<object> modules = new List<object>();
            if (mirroring) { Mirroring.Init(n); modules.Add(Mirroring); }
            if (cloud) { Cloud.Init(n); modules.Add(Cloud); }
            if (meeting) { Meeting.Init(n); modules.Add(Meeting); }
            if (browsing) { Browsing.Init(n); modules.Add(Browsing); }
            // The collection initializer appends Main after the modules.
            foreach (object target in new List<object>(modules) { Main })
            {
                foreach (EventInfo info in target.GetType().GetEvents())
                {
                    string name = target.GetType().Name + "." + info.Name;
                    // Events arrive on the host's threads, hence the lock; keys are "Class.Event".
                    info.AddEventHandler(target, new EventHandler((sender, e) => { lock (gdEvents) gdEvents[name] = gdEvents.GetValueOrDefault(name) + 1; }));
                }
            }
            // Taken before Main.Init connects, so Sent includes this host's first link and no
            // earlier rig's links.
            gnFirstLink = Device.Connections;
            // The connection type is set before Init, so the first connection already uses it.
            Main.ConnectionType(connectionType);
            Main.Init(n, "127.0.0.1", password);
            if (mirroring) Mirroring.Subscribe();
            if (cloud) Cloud.Subscribe();
            if (meeting) Meeting.Subscribe();
            if (browsing) Browsing.Subscribe();
        }

        private static CynapDevice.CynapDevice StartDevice()
        {
            // every test's host keeps polling: enough threads for their blocking sends and receives
            ThreadPool.SetMinThreads(100, 100);
            CynapDevice.CynapDevice device = new CynapDevice.CynapDevice(Password, null);
            device.Start();
            return device;
        }

        /// <summary>
        /// How often the event ("Name" or "Class.Name") fired so far
        /// </summary>
        public int Count(string eventName)
        {
            lock (gdEvents)
            {
                // A bare name sums that event across all classes.
                return gdEvents.Where(e => e.Key == eventName || e.Key.EndsWith("." + eventName)).Sum(e => e.Value);
            }
        }

        /// <summary>
        /// Requests (hex) that this host's links sent to the device
        /// </summary>
        public List<string> Sent()
        {
            return Device.Requests(gnFirstLink);
        }

        public static void WaitFor(Func<bool> condition, int timeout = 30000)
        {
            Assert.True(SpinWait.SpinUntil(condition, timeout), "timed out");
        }

        public void WaitForLogin()
        {
            WaitFor(() => Count("EventPowerUpdate") > 0);
        }

        /// <summary>
        /// Does the action, then waits until the device got the requests (hex, "A,B" for A right before B)
        /// more often than before
        /// </summary>
        public void Expect(string requests, Action action = null, int more = 1)
        {
            int had = Occurrences(requests);
            if (action != null) action();
            WaitFor(() => Occurrences(requests) >= had + more);
        }

        private int Occurrences(string requests)
        {
            // Framing with commas matches whole requests only, and "A,B" only when B directly
            // follows A.
            string sent = "," + string.Join(",", Sent()) + ",";
            int count = 0;
            for (int i = sent.IndexOf("," + requests + ","); i >= 0; i = sent.IndexOf("," + requests + ",", i + 1)) count++;
            return count;
        }

        /// <summary>
        /// Does the action, then returns what was sent in a whole poll cycle after it: from the first
        /// high-priority batch after the next box-name poll (low) to the box-name poll after that
        /// </summary>
        public List<string> CycleAfter(Action action)
        {
            Expect("08CB0300", action, 2);
            List<string> sent = Sent();
            int last = sent.LastIndexOf("08CB0300");
            // The start is the first high batch after the box-name poll before the last one; the
            // range excludes that last poll.
            int start = sent.IndexOf("08CB8B00", sent.LastIndexOf("08CB0300", last - 1));
            return sent.GetRange(start, last - start);
        }

        public void DropLinks()
        {
            Device.DropLinks(gnFirstLink);
        }

        public static string Hex(string text)
        {
            // Latin1 gives one byte per character, so "secret" becomes 736563726574.
            return Convert.ToHexString(Encoding.Latin1.GetBytes(text));
        }
    }
}
