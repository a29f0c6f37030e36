using System.Collections.Generic;

namespace CynapBase
{
    /// <summary>
    /// Streaming module: outside this code base; ProgramMain only looks up its publishers
    /// </summary>
    public class Streaming
    {
        public static Dictionary<int, Publisher> subStreaming = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
    }
}
