namespace LandaLio
{
    /// <summary>
    /// Tags below 0x8000 are fixed MAPI ids; higher ones are named-property ids.
    /// </summary>
    public enum NamedProperties
    {
        DEFERUNTILDATE = 0x000F,        // PR_DEFERRED_DELIVERY_TIME
        FORMNAME = 0x001A,              // the message class
        REMOTESTATUS = 0x8511,          // PidLidRemoteStatus, PSETID_Common
        BILLINGINFORMATION = 0x8535     // PSETID_Common
    }
}
