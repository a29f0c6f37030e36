// Stand-in for Crestron's SIMPL# SDK: the namespace Crestron.SimplSharp.CrestronSockets, only so that its using compiles.
namespace Crestron.SimplSharp.CrestronSockets
{
    internal static class CrestronSockets
    {
    }
}
