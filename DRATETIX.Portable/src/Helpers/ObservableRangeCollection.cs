using System.Collections.Generic;

namespace DRATETIX.Portable.Helpers
{
    /// <summary>
    /// ObservableCollection with AddRange and ReplaceRange, from MvvmHelpers.
    /// </summary>
    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
