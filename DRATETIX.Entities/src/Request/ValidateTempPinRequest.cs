namespace DRATETIX.Entities.Request
{
    public class ValidateTempPinRequest
    {
        public string TempPin { get; set; }
        public string NewPin { get; set; }
    }
}
