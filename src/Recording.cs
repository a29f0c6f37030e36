using System.Collections.Generic;

namespace CynapBase
{
    /// <summary>
    /// Recording module: outside this code base; ProgramMain only looks up its publishers
    /// </summary>
    public class Recording
    {
        public static Dictionary<int, Publisher> subRecording = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
    }
}
