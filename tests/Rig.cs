using System;
using System.Collections.Generic;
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
            Device.Seed("08CB0C00 08CB0C010" + power);
            List<object> modules = new List<object>();
            if (mirroring) { Mirroring.Init(n); modules.Add(Mirroring); }
            if (cloud) { Cloud.Init(n); modules.Add(Cloud); }
            if (meeting) { Meeting.Init(n); modules.Add(Meeting); }
            if (browsing) { Browsing.Init(n); modules.Add(Browsing); }
            foreach (object target in new List<object>(modules) { Main })
            {
                foreach (EventInfo info in target.GetType().GetEvents())
                {
                    string name = info.Name;
                    info.AddEventHandler(target, new EventHandler((sender, e) => { lock (gdEvents) gdEvents[name] = Count(name) + 1; }));
                }
            }
            gnFirstLink = Device.Connections;
            Main.ConnectionType(connectionType);
            Main.Init(n, "127.0.0.1", password);
            if (mirroring) Mirroring.Subscribe();
            if (cloud) Cloud.Subscribe();
            if (meeting) Meeting.Subscribe();
            if (browsing) Browsing.Subscribe();
        }

        private static CynapDevice.CynapDevice StartDevice()
        {
            CynapDevice.CynapDevice device = new CynapDevice.CynapDevice(Password, null);
            device.Start();
            return device;
        }

        /// <summary>
        /// How often the event fired so far
        /// </summary>
        public int Count(string eventName)
        {
            lock (gdEvents)
            {
                int count;
                return gdEvents.TryGetValue(eventName, out count) ? count : 0;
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
        /// Does the action, then waits until the device got the request (hex) more often than before
        /// </summary>
        public void Expect(string request, Action action = null, int more = 1)
        {
            int had = Sent().FindAll(r => r == request).Count;
            if (action != null) action();
            WaitFor(() => Sent().FindAll(r => r == request).Count >= had + more);
        }

        public static string Hex(string text)
        {
            return Convert.ToHexString(Encoding.Latin1.GetBytes(text));
        }
    }
}
