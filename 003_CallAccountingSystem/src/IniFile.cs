using System.Runtime.InteropServices;
using System.Text;
using System.IO;


//All the ini reading and writing methos are defined here

public partial class IniFile
{
    /// <summary>
    /// Full path of the INI file, passed straight to the Win32 profile APIs. A bare file name is
    /// resolved by Windows against its own directory, not the working directory.
    /// </summary>
    public string path;

   

    public IniFile(string INIPath) //constructor
    {
        path = INIPath;
    }

    /*
     * Method to write into ini file
     * 
     * Section - Section of the ini File e.g. [errorlog]
     * Key - value of the key to be defined in Section; (messages = ...)
     * Value - value for the key to be written in the ini file; (messages=100)
     */

    public void IniWriteValue(string Section, string Key, string Value)
    {
        WritePrivateProfileString(Section, Key, Value, this.path);        
    }

    /*
     * Method to read from ini file
     * 
     * Section - Section of the ini File e.g. [errorlog]
     * Key - value of the key to be defined in Section; (messages = ...)
     * Returns the value of the key. Here returns 100;
     */
    public string IniReadValue(string Section, string Key)
    {
        // The first read of a missing file writes this full set of defaults. Each
        // WritePrivateProfileString call creates the file or adds a line, so the caller's key is
        // then read back from the new file.
        if (File.Exists(this.path) != true) //Default Value
        {
            IniWriteValue("errorlog", "Capacity", "10");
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
            IniWriteValue("WakeUp", "popup", "10");
            // The key name ends in a trailing space exactly as written, and readers must use the
            // same spelling.
            IniWriteValue("SoundSetting", "MaxValue ", "999");

            IniWriteValue("WEBserver", "interval", "30");
            IniWriteValue("WEBserver", "retry", "3");
            IniWriteValue("WEBserver", "waittime", "30");
            IniWriteValue("Duplicate SMDR", "records", "150");

            IniWriteValue("CAS_WinService", "interval", "30");
            IniWriteValue("CAS_WinService", "retry", "5");
            IniWriteValue("CAS_WinService", "waittime", "20");
        }

        // Values longer than 254 characters are cut off. A missing key returns an empty string.
        StringBuilder ReturnValue = new StringBuilder(255);
        GetPrivateProfileString(Section, Key, "", ReturnValue, 255, this.path);
        return ReturnValue.ToString();
    }
}
