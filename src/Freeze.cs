using System.Collections.Generic;

namespace CynapBase
{
    /// <summary>
    /// Freeze module: outside this code base; ProgramMain only looks up its publishers
    /// </summary>
    public class Freeze
    {
        /// <summary>
        /// Keyed by instance number. ProgramMain.Init subscribes only if this number is already
        /// present.
        /// </summary>
        public static Dictionary<int, Publisher> subFreeze = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
    }
}
