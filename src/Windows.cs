using System.Collections.Generic;

namespace CynapBase
{
    /// <summary>
    /// Windows module: outside this code base; ProgramMain only looks up its publishers
    /// </summary>
    public class Windows
    {
        public static Dictionary<int, Publisher> subWindows = new Dictionary<int, Publisher>(); // Use format (Key Int, Value Publisher)
    }
}
