/*
 * Request for an offline lock action. It carries the reader, a sequence-reset flag and the unlock
 * command state, and EntryLockoutCode is derived from that state.
 */
using DRATETIX.Entities;

namespace DRATETIX.Portable.Models
{
    public class OfflineLockRequest
    {
        public BLEReaderDetails ReaderDetails { get; set; }
        public bool SequenceReset { get; set; }
        public UnlockCommandState CommandState { get; set; }
        /// <summary>
        /// Computed on each read: AuthenticationFailed or Failed gives ErrorWhileSettingLock, and
        /// any other state gives None.
        /// </summary>
        public EntryLockoutCode EntryLockoutCode
        {
            get
            {
                if (CommandState == UnlockCommandState.AuthenticationFailed || CommandState == UnlockCommandState.Failed)
                {
                    return EntryLockoutCode.ErrorWhileSettingLock;
                }

                return EntryLockoutCode.None;
            }
        }
    }
}
