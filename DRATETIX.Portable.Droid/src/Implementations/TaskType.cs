/*
 * Enum telling whether a task adds or removes something.
 */
using System.Net.Sockets;

namespace DRATETIX.Portable.Droid.Implementations
{
    public enum TaskType
    {
        Add,
        Remove
    }
}
