namespace CallAccountingSystem.SpecialServices
{
}

namespace CallAccountingSystem
{
    /// <summary>
    /// Order of the date in an SMDR line (settings.DateFormat).
    /// </summary>
    public enum SMDR_DATEFORMAT
    {
        MMDDYY = 0,
        DDMMYY = 1,
        YYMMDD = 2,
        YYDDMM = 3
    }
}
