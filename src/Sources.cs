using System.Collections.Generic;

namespace CynapBase
{
    /// <summary>
    /// Sources module: outside this code base; ProgramMain only looks up its publishers
    /// </summary>
    public class Sources
    {
        public static Dictionary<int, Publisher> subSources = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
    }
}
