using System.Text;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// This wraps the Win32 private-profile API. Every call opens the file at the given path, and a
/// path without a directory is resolved by Windows, not the current directory.
/// </summary>
public partial class IniFile
{
    // path
    public string path;   // ini file path
   


    #region " Construct "
    /// <summary>
    /// INIFile Constructor.
    ///
    /// <param name="INIPath"></param>
    ///  PATH = path and file name to the initialization file
    ///	Entry: = A string containing the key name to return
    ///	DefaultValue: = a default string to load if the entry is not found in the initialization file
    ///	Value= a TCHAR array value to recieve the string
    ///	            sizeof(Value)= the size of the input buffer
    ///	            
    /// EXAMPLE:  IniFile INI = new IniFile("c:\\mine.ini");
    /// </summary>
    ///
    public IniFile(string INIPath)
    {
        // The path is stored as given and is not checked until the first read or write.
        path = INIPath;
    }

    #endregion

    #region " IniFile Methods "
    /// <summary>
    /// Set a value in an INI file
    /// </summary>
    /// <param name="Section"></param>
    /// <param name="Key"></param>
    /// <param name="Value"></param>

    public void IniWriteValue(string Section, string Key, string Value)
    {
        // WritePrivateProfileString creates the file and the section if they are missing. A null
        // Value deletes the key.
        WritePrivateProfileString(Section, Key, Value, this.path);
    }

    /// <summary>
    /// Read value in ini file
    /// </summary>
    /// <param name="Section"></param>
    /// <param name="Key"></param>
    /// <returns></returns>
    public string IniReadValue(string Section, string Key)
    {
        // set default value in ini file
        if (!File.Exists(path))
        {
            // user information
            IniWriteValue("errorlog", "Capacity", "10");
            // These defaults are written only when the file is missing. A file that exists but
            // lacks some keys gets no defaults, and reads of those keys return an empty string.
            IniWriteValue("errorlog", "Filecount", "5");
            IniWriteValue("debuglog", "Valid", "1");
            IniWriteValue("debuglog", "Capacity", "10");
            IniWriteValue("debuglog", "Filecount", "5");
            IniWriteValue("Client", "Regist", "10");
            IniWriteValue("Client", "Connect", "10");
            IniWriteValue("browser", "Session Timeout", "600");
            IniWriteValue("browser", "Login Retry", "3");
            IniWriteValue("browser", "Login Interval", "10");
            IniWriteValue("contact", "Limit", "2000");
            IniWriteValue("SMDR", "regist", "100000");
            IniWriteValue("LAN connect", "connect", "8");
            IniWriteValue("LAN connect", "retry", "15");
            IniWriteValue("LAN connect", "interval", "30");
            IniWriteValue("LAN connect", "wait", "10");
            IniWriteValue("RS232C connect", "connect", "1");
            IniWriteValue("RS232C connect", "retry", "15");
            IniWriteValue("RS232C connect", "interval", "30");
            IniWriteValue("WakeUp", "char", "timed reminder/no answer");
            // 10 here makes PopOutCounter start at 0, allowing ten pop-ups.
            IniWriteValue("WakeUp", "popup", "10");
            // The key name has a trailing space, so a lookup of "MaxValue" without the space will
            // not find it.
            IniWriteValue("SoundSetting", "MaxValue ", "999");
            IniWriteValue("WEBserver", "interval", "30");
            IniWriteValue("WEBserver", "retry", "5");
            IniWriteValue("WEBserver", "waittime", "20");
            IniWriteValue("Duplicate SMDR", "records", "150");
            IniWriteValue("CAS_WinService", "interval", "30");
            IniWriteValue("CAS_WinService", "retry", "5");
            IniWriteValue("CAS_WinService", "waittime", "20");
        }


        // Values longer than 254 characters are truncated, because the buffer holds 255 including
        // the terminator.
        StringBuilder temp = new StringBuilder(255);

        // The default is empty, so a missing key and an empty value both return "". Callers that
        // convert the result must handle "".
        GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
        return temp.ToString();
    }
    #endregion
}
