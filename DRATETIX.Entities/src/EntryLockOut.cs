using System.Collections.Generic;

namespace DRATETIX.Entities
{
    /// <summary>
    /// LockoutValue is shared by several codes, so it cannot be used on its own to recover the
    /// original code.
    /// </summary>
    public class AuditEvent
    {
        public uint LockoutValue { get; set; }
        public string LockoutCode { get; set; }
        public AuditType EventType { get; set; }
        public string Desig { get; set; }
    }

    /// <summary>
    /// Maps lock event code strings to the audit meaning of each code.
    /// </summary>
    public static class EntryLockOut
    {
        /// <summary>
        /// Lookups are exact and case-sensitive: "050C" and "050D" are listed both with and without
        /// a trailing space. The dictionary is a mutable static, and any change to
        /// it is seen by every caller. In Desig, %1 is a placeholder meant to be replaced before
        /// the text is shown. For the state records that share a Desig, LockoutValue 1 and 0 tell
        /// the two states apart; for example, "0707" and "0708" both read "%1 Deadbolt".
        /// </summary>
        public static IDictionary<string, AuditEvent> LockOutCode = new Dictionary<string, AuditEvent>()
        {

            {"0502", new AuditEvent(){LockoutValue=255, LockoutCode="LOCKOUT_OFFLINE_ENTRY", EventType=AuditType.Entry }},
            {"050E", new AuditEvent(){LockoutValue=255, LockoutCode="LOCKOUT_OFFLINE_ENTRY", EventType=AuditType.Entry }},
            {"0503", new AuditEvent(){LockoutValue=255, LockoutCode="LOCKOUT_OFFLINE_ENTRY", EventType=AuditType.Entry }},
            {"0508", new AuditEvent(){LockoutValue=28, LockoutCode="LOCKOUT_AUTH_SCHEDULE", EventType=AuditType.Entry }},
            {"0509", new AuditEvent(){LockoutValue=30, LockoutCode="LOCKOUT_EFFECTIVE_CARD", EventType=AuditType.Entry }},
            {"050A", new AuditEvent(){LockoutValue=25, LockoutCode="LOCKOUT_EXPIRED_CARD", EventType=AuditType.Entry }},
            {"050B", new AuditEvent(){LockoutValue=12, LockoutCode="LOCKOUT_UNDEFINED_CARD", EventType=AuditType.Entry }},
            {"050C ", new AuditEvent(){LockoutValue=1, LockoutCode="LOCKOUT_DISABLED_READER", EventType=AuditType.Entry }},
            {"050D ", new AuditEvent(){LockoutValue=1, LockoutCode="LOCKOUT_DISABLED_READER", EventType=AuditType.Entry }},
            {"050C", new AuditEvent(){LockoutValue=1, LockoutCode="LOCKOUT_DISABLED_READER", EventType=AuditType.Entry }},
            {"050D", new AuditEvent(){LockoutValue=1, LockoutCode="LOCKOUT_DISABLED_READER", EventType=AuditType.Entry }},
            {"0504", new AuditEvent(){LockoutValue=53, LockoutCode="LOCKOUT_DOOR_UNLOCKED", EventType=AuditType.Entry }},
            {"0505", new AuditEvent(){LockoutValue=54, LockoutCode="LOCKOUT_DOOR_LOCKED", EventType=AuditType.Entry }},
            {"0701", new AuditEvent(){LockoutValue=1, LockoutCode="HIST_REC_TYPE_STATE", EventType=AuditType.Event , Desig="%1 Door Position"}},
            {"0707", new AuditEvent(){LockoutValue=1, LockoutCode="HIST_REC_TYPE_STATE", EventType=AuditType.Event , Desig="%1 Deadbolt"}},
            {"0708", new AuditEvent(){LockoutValue=0, LockoutCode="HIST_REC_TYPE_STATE", EventType=AuditType.Event , Desig="%1 Deadbolt"}},
            {"0515", new AuditEvent(){LockoutValue=1, LockoutCode="HIST_REC_TYPE_STATE", EventType=AuditType.Event , Desig="%1 Privacy"}},
            {"0516", new AuditEvent(){LockoutValue=0, LockoutCode="HIST_REC_TYPE_STATE", EventType=AuditType.Event , Desig="%1 Privacy"}},
            {"0100", new AuditEvent(){LockoutValue=1, LockoutCode="HIST_REC_TYPE_STATE", EventType=AuditType.Event , Desig="%1 Battery"}},
            {"0102", new AuditEvent(){LockoutValue=0, LockoutCode="HIST_REC_TYPE_STATE", EventType=AuditType.Event, Desig="%1 Battery"}}
        };
    }
}
