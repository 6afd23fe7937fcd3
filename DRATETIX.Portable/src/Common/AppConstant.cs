namespace DRATETIX.Portable.Common
{
    public static class AppConstant
    {
        /// <summary>
        /// The notification count is saved with the rest of AppProperties.
        /// </summary>
        public const string NotificationBadge = Constants.AppData;
    }
}
