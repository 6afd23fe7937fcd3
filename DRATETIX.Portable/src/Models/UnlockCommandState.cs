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
        ResetCommandSent,
        // The Android head's names: an unlock starts as None (Initial), resets the sequence
        // with Seq0, and ends Completed or close.
        None = RegularCommand,
        Initial = RegularCommand,
        Seq0 = ResetCommand,
        Completed = Success,
        close = Failed,
        ServerCmdBLEDisconnected
    }
}
