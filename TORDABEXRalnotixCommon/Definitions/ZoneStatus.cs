namespace TORDABEX.Ralnotix.Common.Definitions
{
    /// <summary>
    /// Unknown is 0, so a default ZoneStatus means no state known.
    /// </summary>
    public enum ZoneStatus
    {
        Unknown = 0,
        Ready = 1,
        Armed = 2,
        Alarmed = 3,
        Bypassed = 4,
        Open = 5,
        Tamper = 6,
        Trouble = 7,
        // Names under which RalnotixIconManager and ZalraLiaBackgroundPlugin read the same states.
        InAlarm = Alarmed, Tampered = Tamper,
        UNKNOWN = Unknown, READY = Ready, ARMED = Armed, INALARM = Alarmed, BYPASSED = Bypassed, OPEN = Open, TAMPER = Tamper, TROUBLE = Trouble
    }
}
