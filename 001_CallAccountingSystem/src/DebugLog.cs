/// <summary>
/// debug log categories
/// </summary>
public enum DebugLog
{
    CasOption,
    CasMainFm,
    CasConnect,
    /// <summary>
    /// The first three members are 0 to 2; 3 is skipped and CasCommon continues from 5.
    /// </summary>
    CSV = 4,
    CasCommon,
    InitialDisplay,
    Multilingual,
    PopOutAlert,
    GUIOthers,
    CallCharge,
    CasWinServiceMain,
    WinServiceOthers,
    CasWinServiceInstall
}
