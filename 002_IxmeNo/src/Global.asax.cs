/*
 * Prepares the application's file layout on startup and ends sessions. Application_Start creates
 * the data and demo-data directories when they are missing and, only when settings.ini does not
 * exist yet, writes a fixed set of default values into it, so an existing settings file is never
 * overwritten or extended. Session_End empties and abandons the ending session.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

namespace IxmeNo
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(Object sender, EventArgs e)
        {
            // create "data" directory if it does not exist
            if (!Directory.Exists(WebConst.DATA))
            {
                // CreateDirectory also creates any missing parent directories along the path.
                Directory.CreateDirectory(WebConst.DATA);
            }

            // create "demodata" directory if it does not exist
            if (!Directory.Exists(WebConst.DEMO_DATA))
            {
                Directory.CreateDirectory(WebConst.DEMO_DATA);
            }

            // create "settings.ini" file under "data" folder if it does not exist
            if (!File.Exists(WebConst.SETTINGS_INI))
            {
                // Defaults are written only when the file is first created; keys missing from an
                // existing file are not added later.
                IniFile _iniFile = new IniFile(WebConst.SETTINGS_INI); ;
                // Each call writes one key under a named section; every value is passed as a
                // string, so numbers are stored as text.
                _iniFile.IniWriteValue("errorlog", "Capacity", "10");
                _iniFile.IniWriteValue("errorlog", "Filecount", "5");
                _iniFile.IniWriteValue("debuglog", "Valid", "1");
                _iniFile.IniWriteValue("debuglog", "Capacity", "10");
                _iniFile.IniWriteValue("debuglog", "Filecount", "5");
                _iniFile.IniWriteValue("Client", "Regist", "10");
                _iniFile.IniWriteValue("Client", "Connect", "10");
                _iniFile.IniWriteValue("browser", "Session Timeout", "600");
                _iniFile.IniWriteValue("browser", "Login Retry", "3");
                _iniFile.IniWriteValue("browser", "Login Interval", "10");
                _iniFile.IniWriteValue("contact", "Limit", "2000");
                _iniFile.IniWriteValue("SMDR", "regist", "100000");
                _iniFile.IniWriteValue("LAN connect", "connect", "8");
                _iniFile.IniWriteValue("LAN connect", "retry", "15");
                _iniFile.IniWriteValue("LAN connect", "interval", "30");
                _iniFile.IniWriteValue("LAN connect", "wait", "10");
                _iniFile.IniWriteValue("RS232C connect", "connect", "1");
                _iniFile.IniWriteValue("RS232C connect", "retry", "15");
                _iniFile.IniWriteValue("RS232C connect", "interval", "30");
                _iniFile.IniWriteValue("WakeUp", "char", "timed reminder/no answer");
                _iniFile.IniWriteValue("WakeUp", "popup", "10");
                _iniFile.IniWriteValue("SoundSetting", "MaxValue", "999");
                _iniFile.IniWriteValue("WEBserver", "retry", "5");
                _iniFile.IniWriteValue("WEBserver", "interval", "30");
                _iniFile.IniWriteValue("WEBserver", "waittime", "20");
                _iniFile.IniWriteValue("Duplicate SMDR", "records", "150");
                _iniFile.IniWriteValue("CAS_WinService", "interval", "30");
                _iniFile.IniWriteValue("CAS_WinService", "retry", "5");
                _iniFile.IniWriteValue("CAS_WinService", "waittime", "20");
            }
        }

        protected void Application_End(Object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Raised only for in-process session state, when a session times out or is abandoned.
        /// </summary>
        protected void Session_End()
        {
            // Removes every stored item first, so nothing placed in the session stays reachable
            // through it while it is abandoned.
            Session.Clear();
            Session.Abandon();
        }
    }
}
