using System.Windows.Forms;

/// <summary>
/// Every path is built from Application.StartupPath, so the files live beside the running
/// executable. Folder paths end with a backslash so that callers can append a file name directly.
/// </summary>
public static class ConstantValue
{
    public readonly static string databasePath_backup = Application.StartupPath + "\\demo_cas.db.bak";
    public readonly static string duplicateLogPath = Application.StartupPath + "\\Log\\Error\\";
    public readonly static int expireDate = 103366088;
    public readonly static string duplicateLog = Application.StartupPath + "\\Log\\Error\\Duplicate_SMDR.log";
    public readonly static string casPassWord = "1234";
    public readonly static string INIEx = "C:\\WINDOWS\\system32\\$syssettings.ini$";
    public readonly static string INIPath = Application.StartupPath + "\\Limitation.ini";
    public readonly static string databasePath = Application.StartupPath + "\\cas.db";
    public readonly static string autoSavePath = Application.StartupPath;
    public readonly static string Sound = Application.StartupPath + "\\Big Alarm Tone_5 x 5.wav";
    public readonly static string databasePath_demo = Application.StartupPath + "\\demo_cas.db";
    public readonly static string debugLogPath = Application.StartupPath + "\\Log\\Debug\\";
    public readonly static string errorLogPath = Application.StartupPath + "\\Log\\Error\\WebServer\\";
    public readonly static string version = "V1.0.5.2";
}
