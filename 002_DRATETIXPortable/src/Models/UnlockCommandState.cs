namespace DRATETIX.Portable.Models
{
    /// <summary>
    /// Values are implicit and positional; reordering members changes their stored numbers.
    /// </summary>
    public enum UnlockCommandState
    {
        RegularCommand,
        AuthenticationFailed,
        ResetCommand,
        Failed,
        Success,
        ResetCommandSent
    }
}
