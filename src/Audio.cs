using System.Collections.Generic;

namespace CynapBase
{
    /// <summary>
    /// Audio module: outside this code base; ProgramMain only looks up its publishers
    /// </summary>
    public class Audio
    {
        /// <summary>
        /// Static, so one map serves the whole program; each int key holds one publisher.
        /// </summary>
        public static Dictionary<int, Publisher> subAudio = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
    }
}
