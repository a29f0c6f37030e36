using System.Collections.Generic;

namespace CynapBase
{
    /// <summary>
    /// Presentation module: outside this code base; ProgramMain only looks up its publishers
    /// </summary>
    public class Presentation
    {
        /// <summary>
        /// Keyed by instance number. ProgramMain.Init subscribes only if this number is already
        /// present.
        /// </summary>
        public static Dictionary<int, Publisher> subPresentation = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
    }
}
