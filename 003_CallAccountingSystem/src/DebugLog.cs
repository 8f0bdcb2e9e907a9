// Program areas for debug logging
public enum DebugLog : int
{
    CasOption = 0,
    CasMainFm = 1,
    CasConnect = 2,
    /// <summary>
    /// No member has the value 3, so the numbers do not form a contiguous range.
    /// </summary>
    CSV = 4,
    CasCommon = 5,
    InitialDisplay = 6,
    Multilingual = 7,
    PopOutAlert = 8,
    GUIOthers = 9,
    CallCharge = 10,
    CasWinServiceMain = 11,
    WinServiceOthers = 12,
    CasWinServiceInstall = 13,
}
