/*
 * Holds eleven integer limits for logs, clients, browser login and contacts, each set to a default
 * in the constructor. Every setter clamps its value: ten of them cap it at an upper bound, and
 * debuglog_Valid allows only 0 or 1. Each getter repeats the same clamp and writes the result back
 * into the field before returning it. Only the upper bound is enforced, so zero and negative
 * values pass through unchanged.
 */
namespace IxmeNo
{
    public class Limitations
    {
        private int     errorlog_capacity;
        private int     errorlog_filecount;
        private int     debuglog_valid;
        private int     debuglog_capacity;
        private int     debuglog_filecount;
        private int     client_regist;
        private int     client_connect;
        private int     browser_sessiontimeout;
        private int     browser_loginretry;
        private int     browser_logininterval;
        private int     contact_limit;

        /// <summary>
        /// The last four defaults go through the property setters and the rest go straight to the
        /// fields. Every default is already within its bound, so both routes store the same value.
        /// </summary>
        public Limitations()
        {
            errorlog_capacity = 10;
            errorlog_filecount = 5;
            debuglog_valid = 0;
            debuglog_capacity = 10;
            debuglog_filecount = 5;
            client_regist = 10;
            client_connect = 10;
            browser_SessionTimeout = 600;
            browser_LoginRetry = 3;
            browser_LoginInterval = 10;
            contact_Limit = 2000;
        }
       
        /// <summary>
        /// Capped at 99, like the other log and client counts. For example, setting 150 stores 99,
        /// while setting -5 stores -5 because there is no lower bound.
        /// </summary>
        public int errorlog_Capacity
        {
            get
            {
                // The getter caps the field again and writes the capped value back, so a value
                // over 99 reaching the field by any route comes back as 99.
                if (errorlog_capacity > 99)
                    errorlog_capacity = 99;
                return errorlog_capacity;
            }
            set
            {
                if (value > 99)
                    errorlog_capacity = 99;
                else
                    errorlog_capacity = value;
            }
        }

        public int errorlog_Filecount
        {
            get
            {
                if (errorlog_filecount > 99)
                    errorlog_filecount = 99;
                return errorlog_filecount;
            }
            set
            {
                if (value > 99)
                    errorlog_filecount = 99;
                else
                    errorlog_filecount = value;
            }
        }

        /// <summary>
        /// Works as a switch: 0 and 1 are kept, and any other value, such as 2 or -1, is stored as
        /// 0. The getter applies the same rule to the field.
        /// </summary>
        public int debuglog_Valid
        {
            get
            {
                if (debuglog_valid != 0 && debuglog_valid != 1)
                    debuglog_valid = 0;
                return debuglog_valid;
            }
            set
            {
                if (value != 0 && value != 1)
                    debuglog_valid = 0;
                else
                    debuglog_valid = value;
            }
        }

        public int debuglog_Capacity
        {
            get
            {
                if (debuglog_capacity > 99)
                    debuglog_capacity = 99;
                return debuglog_capacity;
            }
            set
            {
                if (value > 99)
                    debuglog_capacity = 99;
                else
                    debuglog_capacity = value;
            }
        }

        public int debuglog_Filecount
        {
            get
            {
                if (debuglog_filecount > 99)
                    debuglog_filecount = 99;
                return debuglog_filecount;
            }
            set
            {
                if (value > 99)
                    debuglog_filecount = 99;
                else
                    debuglog_filecount = value;
            }
        }

        /// <summary>
        /// Capped at 99 with no lower bound, so 0 or a negative value is stored as given.
        /// </summary>
        public int client_Regist
        {
            get
            {
                if (client_regist > 99)
                    client_regist = 99;
                return client_regist;
            }
            set
            {
                if (value > 99)
                    client_regist = 99;
                else
                    client_regist = value;
            }
        }

        public int client_Connect
        {
            get
            {
                if (client_connect > 99)
                    client_connect = 99;
                return client_connect;
            }
            set
            {
                if (value > 99)
                    client_connect = 99;
                else
                    client_connect = value;
            }
        }

        /// <summary>
        /// Capped at 9999, a four-digit limit rather than the two-digit one of the log and client
        /// counts. The default 600 is stored unchanged.
        /// </summary>
        public int browser_SessionTimeout
        {
            get
            {
                if (browser_sessiontimeout > 9999)
                    browser_sessiontimeout = 9999;
                return browser_sessiontimeout;
            }
            set
            {
                if (value > 9999)
                    browser_sessiontimeout = 9999;
                else
                    browser_sessiontimeout = value;
            }
        }

        /// <summary>
        /// Capped at 9, so setting 12 stores 9. The default is 3.
        /// </summary>
        public int browser_LoginRetry
        {
            get
            {
                if (browser_loginretry > 9)
                    browser_loginretry = 9;
                return browser_loginretry;
            }
            set
            {
                if (value > 9)
                    browser_loginretry = 9;
                else
                    browser_loginretry = value;
            }
        }

        /// <summary>
        /// Capped at 999, so 1500 becomes 999. The default 10 is kept.
        /// </summary>
        public int browser_LoginInterval
        {
            get
            {
                if (browser_logininterval > 999)
                    browser_logininterval = 999;
                return browser_logininterval;
            }
            set
            {
                if (value > 999)
                    browser_logininterval = 999;
                else
                    browser_logininterval = value;
            }
        }

        /// <summary>
        /// Capped at 9999. The default 2000 is within range and stored as is.
        /// </summary>
        public int contact_Limit
        {
            get
            {
                if (contact_limit > 9999)
                    contact_limit = 9999;
                return contact_limit;
            }
            set
            {
                if (value > 9999)
                    contact_limit = 9999;
                else
                    contact_limit = value;
            }
        }
    }
}
