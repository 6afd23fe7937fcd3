namespace DRATETIX.Portable.Common
{
    public static class Preferences
    {
        /// <summary>
        /// Storage key of the AppProperties record.
        /// </summary>
        public const string AppPropertyKey = Constants.AppData;
    }
}
