namespace DRATETIX.Entities.Request
{
    public class UnlatchDoorRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int CardId { get; set; }
        public string ExternalNumber { get; set; }
        public string ReaderDesignator { get; set; }
        public int ReaderId { get; set; }
    }
}
