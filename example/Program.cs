// The host's part (on a Crestron processor a SIMPL program does this): dotnet run --project example -- IP PASSWORD [CONNECTIONTYPE]
// Prints each event with the public fields of its sender that changed; reads lines "OBJECT MEMBER [ARGS...]".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using CynapBase;
using Newtonsoft.Json;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Last printed text of each public field, keyed first by sender object and then by field
        /// name, so Print can show only the fields that changed since that sender's previous event.
        /// </summary>
        private static readonly Dictionary<object, Dictionary<string, string>> gdPrinted = new Dictionary<object, Dictionary<string, string>>();
        /// <summary>
        /// Names of events printed at least once. An event whose fields show no change is still
        /// printed the first time its name is recorded here.
        /// </summary>
        private static readonly HashSet<string> gsEventsSeen = new HashSet<string>();

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example IP PASSWORD [CONNECTIONTYPE]");
                Environment.Exit(2);
            }
            ProgramMain main = new ProgramMain();
            Mirroring mirroring = new Mirroring();
            CloudServices cloud = new CloudServices();
            vMeeting vmeeting = new vMeeting();
            Browsing browsing = new Browsing();
            mirroring.Init(1);
            cloud.Init(1);
            vmeeting.Init(1);
            browsing.Init(1);
            Dictionary<string, object> objects = new Dictionary<string, object>
            {
                { "main", main }, { "mirroring", mirroring }, { "cloud", cloud }, { "vmeeting", vmeeting }, { "browsing", browsing },
            };
            // Handlers are attached before main.Init and the Subscribe calls, so events raised
            // during those calls are printed too.
            foreach (object target in objects.Values)
            {
                foreach (EventInfo info in target.GetType().GetEvents())
                {
                    string name = info.Name;
                    // Every public event of these objects must have the EventHandler delegate
                    // type, or AddEventHandler throws. The lambda captures this iteration's name,
                    // so each handler prints its own event.
                    info.AddEventHandler(target, new EventHandler((sender, e) => Print(name, sender)));
                }
            }
            // A non-numeric third argument makes ushort.Parse throw outside any try, which ends
            // the program. Without the argument, 0 is passed.
            main.ConnectionType(args.Length > 2 ? ushort.Parse(args[2]) : (ushort)0);
            main.Init(1, args[0], args[1]);
            mirroring.Subscribe();
            cloud.Subscribe();
            vmeeting.Subscribe();
            browsing.Subscribe();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces are dropped, so no argument can hold a literal space.
                // Regex.Unescape below turns an argument like a\x20b into "a b".
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                object target;
                if (words.Length < 2 || !objects.TryGetValue(words[0], out target))
                {
                    Console.WriteLine("OBJECT MEMBER [ARGS...]; OBJECT is main, mirroring, cloud, vmeeting or browsing");
                    continue;
                }
                try
                {
                    // A public field with this name takes precedence. Its value is printed and no
                    // method is invoked.
                    FieldInfo field = target.GetType().GetField(words[1]);
                    if (field != null)
                    {
                        Console.WriteLine("{0}.{1} = {2}", words[0], words[1], Show(field.GetValue(target)));
                        continue;
                    }
                    // The method is matched by name and parameter count only. First throws if none
                    // matches; that exception is caught below and its message printed.
                    MethodInfo method = target.GetType().GetMethods().First(m => m.Name == words[1] && m.GetParameters().Length == words.Length - 2);
                    // Each argument is converted to its parameter's type. For example, "5" becomes
                    // (ushort)5 for a ushort parameter, while "x" throws and nothing is invoked.
                    object[] values = method.GetParameters().Select((p, i) => Convert.ChangeType(Regex.Unescape(words[i + 2]), p.ParameterType)).ToArray();
                    method.Invoke(target, values);
                }
                catch (Exception e)
                {
                    // Invoke wraps an exception thrown by the called method, so the inner message
                    // is the useful one.
                    Console.WriteLine(e.InnerException != null ? e.InnerException.Message : e.Message);
                }
            }
            // After end of input, the main thread sleeps forever, so the process stays alive and
            // events keep being printed.
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Print(string eventName, object sender)
        {
            // The lock keeps the two collections consistent and the output lines whole if events
            // arrive on more than one thread.
            lock (gdPrinted)
            {
                Dictionary<string, string> printed;
                if (!gdPrinted.TryGetValue(sender, out printed)) gdPrinted[sender] = printed = new Dictionary<string, string>();
                List<string> changed = new List<string>();
                foreach (FieldInfo field in sender.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    string value = Show(field.GetValue(sender));
                    string last;
                    // On a sender's first event, every field is new and gets printed. Later events
                    // list only fields whose text differs from the last print.
                    if (printed.TryGetValue(field.Name, out last) && last == value) continue;
                    printed[field.Name] = value;
                    changed.Add(field.Name + "=" + value);
                }
                // Because || short-circuits, an event that changed something does not record its
                // name. A later event of that name with no changes then still prints once, with an
                // empty list.
                if (changed.Count > 0 || gsEventsSeen.Add(eventName)) Console.WriteLine("{0}: {1}", eventName, string.Join(", ", changed));
            }
        }

        private static string Show(object value)
        {
            // Null gives an empty string, and strings and value types such as numbers, bools and
            // enums use their plain text. Anything else, such as an array, is serialized to JSON,
            // e.g. ["a","b"].
            return value == null || value is string || value is ValueType ? Convert.ToString(value) : JsonConvert.SerializeObject(value);
        }
    }
}
