using System;
using System.IO;

/// <summary>
/// Every path is built from the folder of the executable, so the files live beside it. Folder
/// paths end with a backslash so that callers can append a file name directly. The databases are
/// opened by native SQLite, so their paths are built with the real separator.
/// </summary>
public static class ConstantValue
{
    public readonly static string startupPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
    public readonly static string databasePath_backup = startupPath + "\\demo_cas.db.bak";
    public readonly static string duplicateLogPath = startupPath + "\\Log\\Error\\";
    public readonly static int expireDate = 103366088;
    public readonly static string duplicateLog = startupPath + "\\Log\\Error\\Duplicate_SMDR.log";
    public readonly static string casPassWord = "1234";
    public readonly static string INIEx = "C:\\WINDOWS\\system32\\$syssettings.ini$";
    public readonly static string INIPath = startupPath + "\\Limitation.ini";
    public readonly static string databasePath = Path.Combine(startupPath, "cas.db");
    public readonly static string autoSavePath = startupPath;
    public readonly static string Sound = startupPath + "\\Big Alarm Tone_5 x 5.wav";
    public readonly static string databasePath_demo = Path.Combine(startupPath, "demo_cas.db");
    public readonly static string debugLogPath = startupPath + "\\Log\\Debug\\";
    public readonly static string errorLogPath = startupPath + "\\Log\\Error\\WebServer\\";
    public readonly static string version = "V1.0.5.2";
}
