namespace DRATETIX.Portable.Helpers
{
    /// <summary>
    /// An alert sent through MessagingCenter: title, message and the cancel button's text.
    /// </summary>
    public class MessagingCenterAlert
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Cancel { get; set; }
    }
}
