/*
 * Parses raw SMDR call-record lines from a PBX into this object's public fields, one line per
 * ProcessSMDR call. The caller first sets PBX_Number and can load recent records with
 * queryLatestSMDR so that repeated lines are spotted. ProcessSMDR then resets every field with
 * Initialize, checks the date and time against the configured date format, and slices an
 * 80-character line at fixed columns. From those fields it works out the call type, the contact
 * and section, the phone number and name, and the charge. Emergency_WakeUp_Check reads the
 * finished fields and sets static flags and a message. The static IsSMDRTypeA gate and the
 * duplicate cache persist across calls.
 */
using System;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// An instance holds only the result of the latest ProcessSMDR call, and each call overwrites
    /// the fields, so read the results before passing in the next line.
    /// </summary>
    public class ManipulateSMDR
    {
        private Settings objSettings;
        private Regex objRegex;
        private Regex objRegexOnlyDigit;
        private ContactList objContactList;
        private StartTimeCalculation objStartTimeCalculation;
        /// <summary>
        /// Read in the constructor for the duplicate-record limit and in Emergency_WakeUp_Check for
        /// the wake-up text.
        /// </summary>
        private IniFile objINI = new IniFile(ConstantValue.INIPath);
        private ChargeClass objChargeClass;
        private Log objLog = new Log(ConstantValue.INIPath);

        /// <summary>
        /// One cached table of recent raw_data strings per PBX, indexed by PBX_Number - 1, so PBX
        /// numbers start at 1. queryLatestSMDR fills a slot, and checkDuplicateSMDR clears it to
        /// null once the check window is used up.
        /// </summary>
        private DataTable[] duplicateTable = new DataTable[CallAccountingSystemWinService.MAX_LAN_CONNECT];
        /// <summary>
        /// Size of the duplicate check window: the number of rows queryLatestSMDR loads and the
        /// number of incoming lines checked against them.
        /// </summary>
        private int duplicateCounterMax;
        /// <summary>
        /// Counts lines checked against the cache. It is one counter per instance, not per PBX
        /// slot, and once it reaches duplicateCounterMax, checking stops and the current slot is
        /// released.
        /// </summary>
        private int duplicateCounter;
        /// <summary>
        /// Result of the latest duplicate check. When true, ProcessSMDR leaves the record unparsed.
        /// </summary>
        private bool duplicateSMDR;
        /// <summary>
        /// Sortable yyyyMMddHHmm form of the record time, set as a side effect of IsValidDateFormat
        /// and cleared by Initialize.
        /// </summary>
        private string sortDateTime;

        /// <summary>
        /// A type A line is split into fields only when its length is exactly this value.
        /// </summary>
        public const int MAXLENGTH_TYPE_A = 80;
        public const int MAXLENGTH_TYPE_B = 80;
        public const int MAXLENGTH_TYPE_C = 120;

        /// <summary>
        /// Static, so one setting governs every instance. While it is false, ProcessSMDR only marks
        /// each line as ERR_OTHERS.
        /// </summary>
        public static bool IsSMDRTypeA = false;
        /// <summary>
        /// Static output of Emergency_WakeUp_Check, shared by all instances and reset at the start
        /// of every call to it.
        /// </summary>
        public static string commMsg = "";
        public static bool IsEmergencyFound = false;
        public static bool IsWakeUpFound = false;

        /// <summary>
        /// Exposes the per-PBX cache array itself, so an assignment through this property replaces
        /// the whole array.
        /// </summary>
        public DataTable[] DuplicateTable
        {
            get
            {
                return duplicateTable;
            }
            set
            {
                duplicateTable = value;
            }
        }

        public int DuplicateCounterMax
        {
            get
            {
                return duplicateCounterMax;
            }
            set
            {
                duplicateCounterMax = value;
            }
        }

        public int DuplicateCounter
        {
            get
            {
                return duplicateCounter;
            }
            set
            {
                duplicateCounter = value;
            }
        }

        public bool DuplicateSMDR
        {
            get
            {
                return duplicateSMDR;
            }
            set
            {
                duplicateSMDR = value;
            }
        }

        public string SortDateTime
        {
            get
            {
                return sortDateTime;
            }
            set
            {
                sortDateTime = value;
            }
        }

        /// <summary>
        /// Values stored in Call_Type. Initialize and the parse failure path use -1 for a record
        /// with no type.
        /// </summary>
        private enum CALLTYPE
        {
            CALL_INCOMING_UNANS = 1,
            CALL_INCOMING_ANS = 2,
            CALL_OUTGOING = 3,
            CALL_OTHERS = 4
        }

        /// <summary>
        /// Values stored in Error. Initialize sets -1 for lines that were never classified, such as
        /// empty or duplicate lines. queryLatestSMDR loads only rows saved with 0.
        /// </summary>
        private enum ERRINFO
        {
            INFO_TYPE_A = 0,
            ERR_OTHERS = 1,
            ERR_ACC_BILL_INFO = 2,
            ERR_DATEFORMAT_ERR = 3
        }

        /// <summary>
        /// Set to 1 once a type A line has a valid date and time, even when no fields could be
        /// sliced from it afterwards.
        /// </summary>
        private int manipulated;
        private string receivedDate;
        private int error;
        private string raw_Data;
        private string pbx_Name;
        private string section;
        private string contact_Name;
        private string time;
        private string date;
        private int call_Type;
        /// <summary>
        /// Record time as a Windows file time from DateTime.ToFileTimeUtc, or 0 when the date did
        /// not parse.
        /// </summary>
        private long date_Time;
        private string ext;
        private string co;
        private string dial_Number;
        private string ring;
        private string duration;
        private string acc_Code;
        private string cd;
        private double call_Charges;
        /// <summary>
        /// Chosen by the caller and kept across Initialize when zero or positive. It selects the
        /// duplicate cache slot and is passed to the contact and charge lookups.
        /// </summary>
        private int pbx_Number;
        private string phone_Number;
        private string phone_Name;
        /// <summary>
        /// A string flag; every path in ProcessSMDR leaves it as "0".
        /// </summary>
        private string auto_Saved;

        public int Manipulated
        {
            set
            {
                manipulated = value;
            }

            get
            {
                return manipulated;
            }
        }

        public string ReceivedDate
        {
            set
            {
                receivedDate = value;
            }

            get
            {
                return receivedDate;
            }
        }

        public int Error
        {
            set
            {
                error = value;
            }

            get
            {
                return error;
            }
        }

        public string Raw_Data
        {
            set
            {
                raw_Data = value;
            }

            get
            {
                return raw_Data;
            }
        }

        public string PBX_Name
        {
            set
            {
                pbx_Name = value;
            }

            get
            {
                return pbx_Name;
            }
        }

        public string Section
        {
            set
            {
                section = value;
            }

            get
            {
                return section;
            }
        }

        public string Contact_Name
        {
            set
            {
                contact_Name = value;
            }

            get
            {
                return contact_Name;
            }
        }

        public string Time
        {
            set
            {
                time = value;
            }

            get
            {
                return time;
            }
        }

        public string Date
        {
            set
            {
                date = value;
            }

            get
            {
                return date;
            }
        }

        public int Call_Type
        {
            set
            {
                call_Type = value;
            }

            get
            {
                return call_Type;
            }
        }

        public long Date_Time
        {
            set
            {
                date_Time = value;
            }

            get
            {
                return date_Time;
            }
        }

        public string Ext
        {
            set
            {
                ext = value;
            }

            get
            {
                return ext;
            }
        }

        public string CO
        {
            set
            {
                co = value;
            }

            get
            {
                return co;
            }
        }

        public string Dial_Number
        {
            set
            {
                dial_Number = value;
            }

            get
            {
                return dial_Number;
            }
        }

        public string Ring
        {
            set
            {
                ring = value;
            }

            get
            {
                return ring;
            }
        }

        public string Duration
        {
            set
            {
                duration = value;
            }

            get
            {
                return duration;
            }
        }

        public string ACC_Code
        {
            set
            {
                acc_Code = value;
            }

            get
            {
                return acc_Code;
            }
        }

        public string CD
        {
            set
            {
                cd = value;
            }

            get
            {
                return cd;
            }
        }

        public double Call_Charges
        {
            set
            {
                call_Charges = value;
            }

            get
            {
                return call_Charges;
            }
        }

        public int PBX_Number
        {
            set
            {
                pbx_Number = value;
            }

            get
            {
                return pbx_Number;
            }
        }

        public string Phone_Number
        {
            set
            {
                phone_Number = value;
            }

            get
            {
                return phone_Number;
            }
        }

        public string Phone_Name
        {
            set
            {
                phone_Name = value;
            }

            get
            {
                return phone_Name;
            }
        }

        public string Auto_Saved
        {
            set
            {
                auto_Saved = value;
            }

            get
            {
                return auto_Saved;
            }
        }

        /// <summary>
        /// Creates the helper objects and compiles the two shared patterns, then reads the
        /// duplicate window size from the INI file.
        /// </summary>
        public ManipulateSMDR()
        {
            if (objSettings == null)
            {
                objSettings = new Settings();
            }
            if (objContactList == null)
            {
                objContactList = new ContactList();
            }
            if (objStartTimeCalculation == null)
            {
                objStartTimeCalculation = new StartTimeCalculation();
            }
            if (objChargeClass == null)
            {
                objChargeClass = new ChargeClass();
            }

            // Matches the 22-character start of a line: a two-digit x/x/x date, a space, HH:MM,
            // then either AM/PM or two blanks, then six whitespace characters. ProcessSMDR uses it
            // to recognise lines that open with a timestamp but are not 80 characters long.
            objRegex = new Regex("\\d{2}/\\d{2}/\\d{2}\\s\\d{2}:\\d{2}[AP\\s][M\\s]\\s{6}");
            // Whole-string digits only, used to accept or blank the account code.
            objRegexOnlyDigit = new Regex("^\\d+$");

            try
            {
                // Key "records" in section "Duplicate SMDR"; when Convert.ToInt32 throws
                // FormatException on the value, the window falls back to 150 records.
                duplicateCounterMax = Convert.ToInt32(objINI.IniReadValue("Duplicate SMDR", "records"));
            }
            catch (FormatException FEx)
            {
                duplicateCounterMax = 150;
                objLog.Debug("Manipulate SMDR", "Constructor", "228", "Invalid value in Limitation.ini");
                objLog.Error(FEx.Source, FEx.StackTrace, FEx.Message + " --> This is caused by invalid value in Limitation.ini");
            }
        }

        /// <summary>
        /// Parses one line into the fields. Error ends as -1 (empty or duplicate), 0 (parsed type
        /// A), 1 (not type A), 2 (timestamped line of another length) or 3 (bad date). Manipulated
        /// is 1 only for cases 0 and 2.
        /// </summary>
        public void ProcessSMDR(string initial_smdr)
        {
            objLog.Debug("Manipulate SMDR", "ProcessSMDR", "195", "Process SMDR : " + initial_smdr);

            //clear value of all properties
            Initialize();

            // An empty string skips everything, leaving the Initialize defaults: Error -1,
            // Call_Type -1, Manipulated 0.
            if (initial_smdr.Length > 0)
            {
                Manipulated = 0;
                Raw_Data = initial_smdr;
                // Local wall-clock time of receipt, formatted with the current culture.
                ReceivedDate = System.DateTime.Now.ToString();

                if (IsSMDRTypeA)
                {
                    objLog.Debug("Manipulate SMDR", "ProcessSMDR", "210", "Processing Type A SMDR.");
                    //populate duplicate SMDR setting
                    if (PBX_Number > 0)
                    {
                        // checkDuplicateSMDR compares against raw_Data, so Raw_Data must already
                        // be assigned above. It is only called for positive PBX numbers because it
                        // indexes the cache with pbx_Number - 1.
                        duplicateSMDR = checkDuplicateSMDR();
                    }
                    else
                    {
                        duplicateSMDR = false;
                    }
                    objLog.Debug("Manipulate SMDR", "ProcessSMDR", "262", "duplicate SMDR checking result for PBX " + pbx_Number + " is " + duplicateSMDR.ToString());

                    // A duplicate line is left with Error -1 and Manipulated 0, so it never
                    // reaches the stored set that queryLatestSMDR reads back.
                    if (!duplicateSMDR)
                    {
                        // The date is the first 8 columns and the time columns 9 to 15, both
                        // trimmed.
                        Date = GetDate(initial_smdr);
                        Time = GetTime(initial_smdr);

                        // Besides returning validity, this call sets sortDateTime and Date_Time,
                        // so they are only filled for lines that pass.
                        if (IsValidDateFormat(Date + " " + Time))
                        {
                            objLog.Debug("Manipulate SMDR", "ProcessSMDR", "218", "Date format is correct.");
                            // Marked as handled before the line's kind is known, so alarm lines
                            // and short timestamped lines also end with Manipulated 1.
                            Manipulated = 1;
                            Error = (int)ERRINFO.INFO_TYPE_A;

                            //check if message alarm
                            if (Regex.Match(initial_smdr, "MN ALM", RegexOptions.IgnoreCase).Success || Regex.Match(initial_smdr, "MJ ALM", RegexOptions.IgnoreCase).Success)
                            {
                                try
                                {
                                    // On alarm lines the text in columns 18 to 42 becomes the dial
                                    // number and also the phone number; no extension, duration or
                                    // charge is extracted.
                                    Dial_Number = initial_smdr.Substring(18, 25).Trim();
                                }
                                catch (ArgumentOutOfRangeException outOfRange)
                                {
                                    Dial_Number = "";
                                    objLog.Error(outOfRange.Source, outOfRange.StackTrace, outOfRange.Message);
                                }

                                //set as phone number
                                Phone_Number = Dial_Number;

                                // CD is still empty here, so the unanswered-incoming rule cannot
                                // match and the type comes only from how the alarm text starts.
                                Call_Type = GetCallType();

                                //set not to be auto saved
                                Auto_Saved = "0";
                            }
                            else
                            {
                                // Only exact 80-character lines have the fixed-column layout that
                                // the Get methods below slice.
                                if (initial_smdr.Length == MAXLENGTH_TYPE_A)
                                {
                                    try
                                    {
                                        // Column 21 is the last column of the extension field.
                                        // When it is blank the line is not split and the fields
                                        // keep their Initialize values, Call_Type -1 included.
                                        if (initial_smdr.Substring(21, 1) != " ")
                                        {
                                            Ext = GetExt(initial_smdr);
                                            CO = GetCO(initial_smdr);
                                            Dial_Number = GetDialNumber(initial_smdr);
                                            Ring = GetRing(initial_smdr);
                                            Duration = GetDuration(initial_smdr);
                                            ACC_Code = GetAccCode(initial_smdr);
                                            CD = GetCallCondition(initial_smdr);

                                            // Must run after Dial_Number and CD are set, because
                                            // it reads only those two.
                                            Call_Type = GetCallType();

                                            // Needs Ext and PBX_Number; it fills Section and
                                            // Contact_Name, which Emergency_WakeUp_Check later
                                            // reads.
                                            GetContactData();

                                            GetPhoneName_Number();

                                            // Last in the sequence because the charge depends on
                                            // Call_Type, Duration, Time, Date, CO and the
                                            // Phone_Number derived just above.
                                            Call_Charges = CalcCallCharge();

                                            //set not to be auto saved
                                            Auto_Saved = "0";
                                        }
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        // Any ArgumentOutOfRangeException escaping the block
                                        // blanks the sliced fields and the charge and sets the
                                        // type to -1. Section, Contact_Name and the phone fields
                                        // keep whatever was set before the throw.
                                        Ext = "";
                                        CO = "";
                                        Dial_Number = "";
                                        Ring = "";
                                        Duration = "";
                                        ACC_Code = "";
                                        CD = "";

                                        Call_Type = -1;
                                        Call_Charges = 0;

                                        //set not to be auto saved
                                        Auto_Saved = "0";
                                    }
                                }
                                else if (initial_smdr.Length > 22)
                                {
                                    try
                                    {
                                        // A line of another length that still starts with the
                                        // timestamp pattern is flagged as billing or account
                                        // information and left otherwise unparsed.
                                        if (objRegex.IsMatch(initial_smdr.Substring(0, 22)))
                                        {
                                            objLog.Debug("Manipulate SMDR", "ProcessSMDR", "276", "Bill Info and Account.");
                                            Error = (int)ERRINFO.ERR_ACC_BILL_INFO;
                                        }
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        //do not process the line
                                    }
                                }
                            }
                        }
                        else
                        {
                            objLog.Debug("Manipulate SMDR", "ProcessSMDR", "284", "Invalid date format.");
                            // Error 3 with Manipulated still 0; none of the other fields are
                            // parsed.
                            Error = (int)ERRINFO.ERR_DATEFORMAT_ERR;
                        }
                    }
                }
                else
                {
                    objLog.Debug("Manipulate SMDR", "ProcessSMDR", "290", "Others SMDR type.");
                    Error = (int)ERRINFO.ERR_OTHERS;
                }
            }
        }

        /// <summary>
        /// Returns the trimmed first 8 columns, or "" when the line is shorter than 8 characters.
        /// </summary>
        private string GetDate(string initSMDR)
        {
            string getDate = "";
            try
            {
                getDate = initSMDR.Substring(0, 8).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return date
            }
            return getDate;
        }

        /// <summary>
        /// Columns 9 to 15 trimmed. A 24-hour time such as 14:05 trims to 5 characters and a
        /// 12-hour time such as 02:05PM keeps 7, and IsValidDateFormat relies on that difference.
        /// </summary>
        private string GetTime(string initSMDR)
        {
            string getTime = "";
            try
            {
                getTime = initSMDR.Substring(9, 7).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return time
            }
            return getTime;
        }

        /// <summary>
        /// Columns 17 to 21, trimmed.
        /// </summary>
        private string GetExt(string initSMDR)
        {
            string getExt = "";
            try
            {
                getExt = initSMDR.Substring(17, 5).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return ext number
            }
            return getExt;
        }

        /// <summary>
        /// Columns 23 and 24, trimmed.
        /// </summary>
        private string GetCO(string initSMDR)
        {
            string getCO = "";
            try
            {
                getCO = initSMDR.Substring(23, 2).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return CO number
            }
            return getCO;
        }

        /// <summary>
        /// Columns 26 to 50, trimmed. GetCallType and GetPhoneName_Number interpret the markers and
        /// text in it.
        /// </summary>
        private string GetDialNumber(string initSMDR)
        {
            string getDialNum = "";
            try
            {
                getDialNum = initSMDR.Substring(26, 25).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return dialing number
            }
            return getDialNum;
        }

        private string GetRing(string initSMDR)
        {
            // Columns 52 to 55 must contain a digit, an apostrophe and two digits, as in 0'15. The
            // pattern is not anchored, so any field holding that sequence is kept whole; anything
            // else becomes "".
            Regex regex = new Regex("\\d'\\d\\d");

            string getRing = "";
            try
            {
                getRing = initSMDR.Substring(52, 4).Trim();
                if (!regex.IsMatch(getRing))
                {
                    getRing = "";
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return ring
            }

            return getRing;
        }

        private string GetDuration(string initSMDR)
        {
            // Columns 57 to 64, kept only when they contain the dd:dd'dd shape, as in 00:01'23,
            // because CalcCallCharge passes it on as the call length.
            Regex regex = new Regex("\\d\\d:\\d\\d'\\d\\d");

            string getDuration = "";
            try
            {
                getDuration = initSMDR.Substring(57, 8).Trim();
                if (!regex.IsMatch(getDuration))
                {
                    getDuration = "";
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return duration
            }

            return getDuration;
        }

        private string GetAccCode(string initSMDR)
        {
            string getAccCode = "";
            try
            {
                // Columns 66 to 75, kept only if every remaining character is a digit; an empty or
                // mixed code becomes "".
                getAccCode = initSMDR.Substring(66, 10).Trim();
                if (!objRegexOnlyDigit.IsMatch(getAccCode))
                {
                    getAccCode = "";
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return account code
            }

            return getAccCode;

        }

        private string GetCallCondition(string initSMDR)
        {
            string getCallCondition = "";
            try
            {
                // Columns 77 to 79 trimmed. GetCallType treats the value NA as an unanswered call.
                getCallCondition = initSMDR.Substring(77, 3).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                //do not return call codition
            }
            return getCallCondition;
        }

        /// <summary>
        /// Resets every result field before each line so that nothing from the previous record
        /// leaks into a partial parse.
        /// </summary>
        private void Initialize()
        {
            Manipulated = 0;
            ReceivedDate = "";
            Error = -1;
            Raw_Data = "";
            PBX_Name = "";
            Section = "";
            Contact_Name = "";
            Time = "";
            Date = "";
            Call_Type = -1;
            Date_Time = 0;
            Ext = "";
            CO = "";
            Dial_Number = "";
            Ring = "";
            Duration = "";
            ACC_Code = "";
            CD = "";
            Call_Charges = 0;

            // A zero or positive PBX number survives the reset so the caller's assignment carries
            // over to the next line; only negative values are normalised to -1.
            if (PBX_Number < 0)  //because of SMDR data save to local database
            {
                PBX_Number = -1;
            }

            Phone_Number = "";
            Phone_Name = "";
            Auto_Saved = "0";
            sortDateTime = "";
        }

        /// this method is created to check duplicate SMDR
        /// <summary> this method is called to check if raw SMDR is duplicate with recent SMDR
        /// </summary>
        /// <return>
        ///     true : raw SMDR is duplicate
        ///     false : raw SMDR is not the same with recent SMDR
        /// </return>

        public bool checkDuplicateSMDR()
        {
            // Scans the cached rows of this PBX for an exact match with raw_Data, appends a match
            // to the duplicate log file, then advances the shared window counter.
            bool result = false;
            //check duplicate SMDR if type A
            if (duplicateCounter < duplicateCounterMax)
            {
                // Checking happens only while the counter is inside the window; after that every
                // line is treated as new.
                objLog.Debug("ManipulateSMDR", "checkDuplicateSMDR", "594", "Start check duplicate SMDR");
                try
                {
                    // A null slot throws NullReferenceException here, which is swallowed below and
                    // counts as no match.
                    if (duplicateTable[pbx_Number - 1].Rows.Count > 0)
                    {
                        for (int count = 0; count < duplicateTable[pbx_Number - 1].Rows.Count; count++)
                        {
                            // Only the first column (raw_data) is compared, as an exact string;
                            // any difference in spacing makes the line count as new.
                            if (duplicateTable[pbx_Number - 1].Rows[count][0].ToString() == raw_Data)
                            {
                                result = true;
                                //backup log untuk duplicate smdr
                                try
                                {
                                    // The folder is created on first use so the StreamWriter can
                                    // open the log in append mode.
                                    if (!System.IO.Directory.Exists(ConstantValue.duplicateLogPath))
                                    {
                                        System.IO.Directory.CreateDirectory(ConstantValue.duplicateLogPath);
                                    }
                                    try
                                    {
                                        objLog.Debug("ManipulateSMDR", "checkDuplicateSMDR", "627", "writing duplicate log to file.");
                                        System.IO.StreamWriter backupLog = new System.IO.StreamWriter(ConstantValue.duplicateLog, true);
                                        backupLog.WriteLine(raw_Data);
                                        backupLog.Close();
                                        backupLog.Dispose();
                                    }
                                    catch (System.IO.IOException IOEx)
                                    {
                                        objLog.Error(IOEx.Source, IOEx.StackTrace, IOEx.Message);
                                    }
                                }
                                catch (System.IO.IOException IOEx)
                                {
                                    objLog.Error(IOEx.Source, IOEx.StackTrace, IOEx.Message);
                                }
                                // One match is enough, so the scan stops here.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // An empty table cannot match anything, so the window is closed at once
                        // and the slot is cleared just below.
                        duplicateCounter = duplicateCounterMax;
                    }
                }
                catch (System.NullReferenceException)
                {
                    //table not recorded, data not foubd
                }
            }

            // Example with a window of 150: calls 1 to 150 check and raise the counter to 150; the
            // next call skips checking and sets this PBX's slot to null.
            if (duplicateCounter < duplicateCounterMax)
            {
                objLog.Debug("ManipulateSMDR", "checkDuplicateSMDR", "634", "Duplicate counter value for PBX " + pbx_Number + " is " + duplicateCounter);
                duplicateCounter++;
            }
            else
            {
                if (duplicateTable[pbx_Number - 1] != null)
                {
                    objLog.Debug("ManipulateSMDR", "checkDuplicateSMDR", "641", "Clear duplicate table for PBX " + pbx_Number);
                    // Releasing the table means queryLatestSMDR has to run again, and the counter
                    // has to be lowered externally, before duplicates are checked again.
                    duplicateTable[pbx_Number - 1] = null;
                }
            }

            return result;
        }

        /// <summary> this method is called to load the recent SMDR of this PBX for duplicate checking
        /// <remarks>
        /// Query latest SMDR from SCS Database.
        /// This is to prevent duplicate SMDR
        /// </remarks>
        /// </summary>
        public void queryLatestSMDR()
        {
            // Loads the newest duplicateCounterMax stored raw lines of this PBX into its cache
            // slot; duplicateCounterMax and PBX_Number must be set first.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                // The connection password has to be set before Open for the encrypted database to
                // be readable.
                conn.SetPassword(ConstantValue.casPassWord);
                conn.Open();
                // Only rows stored as parsed type A records (error 0) with a known call type are
                // loaded, newest ID first, so the cache mirrors what ProcessSMDR would have
                // accepted.
                SQLiteDataAdapter adapter = new SQLiteDataAdapter("select " +
                                                                "raw_data " +
                                                                "from SMDR where " +
                                                                "PBX_number = " + pbx_Number.ToString() + " and error = 0 and call_type != -1 " +
                                                                "order by ID DESC " +
                                                                "limit " +
                                                                duplicateCounterMax, conn);

                DataSet dataSet = new DataSet("DS");
                try
                {
                    adapter.Fill(dataSet, "SMDR" + PBX_Number);
                }
                catch (SQLiteException Se)
                {
                    objLog.Error(Se.Source, Se.StackTrace, Se.Message);
                    // A service has no display for a message box, so the failure is only logged.
                    // Execution continues, and the slot receives a null table if Fill failed.
                }

                // PBX numbers 0 and below have no slot, so the queried rows are dropped.
                if (pbx_Number > 0)
                {
                    // If Fill failed, the named table does not exist in the DataSet and the slot
                    // receives null.
                    DuplicateTable[pbx_Number - 1] = dataSet.Tables["SMDR" + PBX_Number];
                    objLog.Debug("ManipulateSMDR", "queryLatestSMDR", "675", "Get latest " + duplicateCounterMax + " SMDR for PBX " + pbx_Number);
                }

                conn.Close();
            }
        }

        /// <summary> this method is called to check if string is valid date-time format
        /// <remarks>
        ///     <value name='initDate'>Date from SMDR, the expected format is Date + ' ' + Time</value>
        /// </remarks>
        /// </summary>
        /// <return>
        /// true : date-time format is VALID.
        /// false : date-time format is INVALID
        /// </return>
        private bool IsValidDateFormat(string initDate)
        {
            // Builds a ParseExact pattern from the configured date order plus a 24-hour or 12-hour
            // time part chosen by total length, and on success stores the parsed moment in
            // sortDateTime and Date_Time.
            bool result = false;
            string formatString = "";
            int smdrDateFormatSetup = Settings.SMDRDateFormat;

            // Each configured order maps to a two-digit-year pattern with slashes; a setting that
            // matches no case leaves the date part empty.
            switch (smdrDateFormatSetup)
            {
                case (int)SMDR_DATEFORMAT.MMDDYY:
                    {
                        formatString = "MM/dd/yy";
                        break;
                    }
                case (int)SMDR_DATEFORMAT.DDMMYY:
                    {
                        formatString = "dd/MM/yy";
                        break;
                    }
                case (int)SMDR_DATEFORMAT.YYMMDD:
                    {
                        formatString = "yy/MM/dd";
                        break;
                    }
                case (int)SMDR_DATEFORMAT.YYDDMM:
                    {
                        formatString = "yy/dd/MM";
                        break;
                    }
            }

            // An 8-character date, a space and a 5-character time such as 14:05 make 14
            // characters, hence HH:mm. A 7-character time such as 02:05PM makes 16 and takes the
            // hh:mmtt branch.
            if (initDate.Length == 14)
            {
                //24-hour format
                formatString = formatString.Insert(formatString.Length, " HH:mm");
            }
            else
            {
                //12-hour format
                formatString = formatString.Insert(formatString.Length, " hh:mmtt");
            }

            try
            {
                // en-GB is fixed so that the AM/PM designators and calendar do not depend on the
                // machine's culture.
                System.IFormatProvider provider = new System.Globalization.CultureInfo("en-GB", true);
                try
                {
                    // ParseExact needs the whole string to fit the pattern; for example, a day of
                    // 31 in a month with 30 days throws FormatException and returns false.
                    System.DateTime theDate = System.DateTime.ParseExact(initDate, formatString, provider);
                    sortDateTime = theDate.ToString("yyyyMMddHHmm");
                    // The same string is parsed again to produce the file-time value, so both
                    // outputs always describe the same moment.
                    Date_Time = System.DateTime.ParseExact(initDate, formatString, provider).ToFileTimeUtc();
                    result = true;
                }
                catch (FormatException theException)
                {
                    result = false;
                    objLog.Error(theException.Source, theException.StackTrace, theException.Message);
                }
                catch (ArgumentException ArgEx)
                {
                    result = false;
                    objLog.Error(ArgEx.Source, ArgEx.StackTrace, ArgEx.Message);
                }
            }
            catch (ArgumentException)
            {
                //do not return result, because result will se false as declared in the first statement
            }

            return result;
        }

        /// <summary>
        /// Asks the contact list for the section and contact of this PBX and extension, and
        /// overwrites the fields only with non-empty answers.
        /// </summary>
        private void GetContactData()
        {
            objContactList.GetContactSection(PBX_Number, Ext);

            if (objContactList.SectionName.Length > 0)
            {
                Section = objContactList.SectionName;
            }

            if (objContactList.ContactName.Length > 0)
            {
                Contact_Name = objContactList.ContactName;
            }

        }

        /// <summary>
        /// Classifies from the dial-number prefix and call condition, checked in order, so an
        /// earlier rule always wins.
        /// </summary>
        private int GetCallType()
        {
            int result = -1;

            try
            {
                // Example: Dial_Number <I>0212345 with CD NA gives 1. The same number with another
                // CD falls through to the next rule and gives 2. An empty dial number with NA also
                // counts as unanswered incoming.
                if ((Dial_Number.StartsWith("<I>") || Dial_Number.StartsWith("<D>") || Dial_Number.Trim().Equals("")) && (CD.Equals("NA")))
                {
                    result = (int)CALLTYPE.CALL_INCOMING_UNANS;
                }
                else if (Dial_Number.StartsWith("<I>") || Dial_Number.StartsWith("<F>") || Dial_Number.StartsWith("<D>") || Dial_Number.Trim().Equals(""))
                {
                    // <F> appears only here, so a forwarded call is always counted as answered
                    // incoming.
                    result = (int)CALLTYPE.CALL_INCOMING_ANS;
                }
                else if (Dial_Number.StartsWith("*") || Dial_Number.StartsWith("#") || Dial_Number.StartsWith("P") || Dial_Number.StartsWith(".") || Dial_Number.StartsWith("F") || Dial_Number.StartsWith("X") || char.IsNumber(Dial_Number, 0))
                {
                    // An outgoing call starts with a digit or one of * # P . F X; the empty case
                    // was caught above, so index 0 exists.
                    result = (int)CALLTYPE.CALL_OUTGOING;
                }
                else
                {
                    // Anything else, for example text starting with a letter outside that set or a
                    // < marker other than <I>, <D> or <F>, is CALL_OTHERS.
                    result = (int)CALLTYPE.CALL_OTHERS;
                }
            }
            catch (ArgumentException)
            {
                //do not return result
            }
            return result;
        }

        //check if the string of char is phone number
        private bool IsPhoneNumber(string dialNum)
        {
            // True only for a non-empty string with at least one digit whose characters are all
            // digits, '.', '*', '#' or 'X'. For example 0212*5 passes, while X# and 021-5 do not.
            bool result = true;
            bool containDigit = false;

            if (dialNum.Length > 0)
            {
                for (int count = 0; count < dialNum.Length; count++)
                {
                    if (char.IsNumber(dialNum[count]))
                    {
                        containDigit = true;
                        break;
                    }
                }

                if (containDigit)
                {
                    // The second pass runs only after a digit was found, so strings made only of
                    // the allowed symbols are still rejected.
                    for (int dialNumCount = 0; dialNumCount < dialNum.Length; dialNumCount++)
                    {
                        if (!char.IsNumber(dialNum[dialNumCount]) && !dialNum[dialNumCount].Equals('.') && !dialNum[dialNumCount].Equals('*') && !dialNum[dialNumCount].Equals('#') && !dialNum[dialNumCount].Equals('X'))
                        {
                            result = false;
                            break;
                        }
                    }
                }
                else
                {
                    result = false;
                }


                return result;
            }
            // The empty string counts as not a number, which also covers empty pieces produced by
            // Split.
            return false;
        }

        private bool IsFirstCharComply(char firstCharOfDialNum)
        {
            // Accepts the same first characters that GetCallType treats as outgoing, so that
            // cleanup only runs on dial strings that look like dialled numbers.
            bool result = false;

            if (char.IsNumber(firstCharOfDialNum) || firstCharOfDialNum.Equals('*') || firstCharOfDialNum.Equals('#') || firstCharOfDialNum.Equals('F') || firstCharOfDialNum.Equals('P') || firstCharOfDialNum.Equals('.') || firstCharOfDialNum.Equals('X'))
            {
                result = true;
            }

            return result;
        }

        private void GetPhoneName_Number()
        {
            // Splits the dial text into Phone_Number and Phone_Name, then lets the contact list
            // supply a stored name for the number.
            string thisDialNum = Dial_Number.Trim();
            bool notProcess = false;
            Phone_Name = "";
            Phone_Number = "";

            if (!thisDialNum.Equals(""))
            {
                // Reads the untrimmed field, so EXT is detected only when it sits at the very
                // start of the raw column text; such internal calls keep the full text as the
                // number and skip the name lookup.
                if (dial_Number.Length > 3)
                {
                    try
                    {
                        //assumed EXT.xx, it is internal call, not to be processed
                        if (dial_Number.Substring(0, 3) == "EXT")
                        {
                            Phone_Name = "";
                            Phone_Number = dial_Number;
                            notProcess = true;
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        Phone_Name = "";
                        Phone_Number = "";
                        notProcess = true;
                    }
                }

                if (!notProcess)
                {
                    // Other-type records keep the raw dial text as the number and return before
                    // the contact lookup.
                    if (Call_Type == (int)CALLTYPE.CALL_OTHERS)
                    {
                        Phone_Number = dial_Number;
                        return;
                    }

                    if (thisDialNum.Contains("<I>") || thisDialNum.Contains("<F>"))
                    {
                        // When both <I> and <F> occur, the one closer to the start is used; <D> is
                        // not handled here and goes to the branch for unmarked text.
                        int incomingMark = thisDialNum.IndexOf("<I>");
                        int forwardedMark = thisDialNum.IndexOf("<F>");

                        int priorityMark = 0;

                        if (incomingMark == -1)       //incoming mark is not found and this means forward mark found
                        {
                            priorityMark = forwardedMark;
                        }
                        else if (forwardedMark == -1)    //forwarded mark is not found and this means incoming mark found
                        {
                            priorityMark = incomingMark;
                        }
                        else                            //both incoming and forward mark is found in the dial number
                        {
                            //take the smallest index number, this will give highest priority to the found tag
                            if (incomingMark < forwardedMark)
                            {
                                priorityMark = incomingMark;    //higher priority
                            }
                            else
                            {
                                priorityMark = forwardedMark;   //lower priority
                            }
                        }

                        // Drops everything up to and including the chosen three-character marker,
                        // so <I>0212345 OFFICE becomes 0212345 OFFICE.
                        thisDialNum = thisDialNum.Remove(0, (priorityMark + 3));

                        if (thisDialNum.Length > 0)
                        {
                            try
                            {
                                if (thisDialNum.IndexOf(' ') >= 0)
                                {
                                    string firstPart = "";
                                    string secondPart = "";
                                    int spaceMark = 0;

                                    // Only the first and last space-separated pieces are tested;
                                    // the pieces in between go to whichever side is not the
                                    // number.
                                    string[] dialSplit = thisDialNum.Split(' ');

                                    //smdr data splitted check if first or last is phine number
                                    bool firsPartIsPhoneNum = IsPhoneNumber(dialSplit[0]);
                                    bool lastPartIsPhoneNum = IsPhoneNumber(dialSplit[dialSplit.Length - 1]);

                                    // With no number at either end, the whole remaining text
                                    // becomes the name and the number stays "".
                                    if (!firsPartIsPhoneNum && !lastPartIsPhoneNum)
                                    {
                                        Phone_Name = thisDialNum;
                                        Phone_Number = "";
                                    }
                                    else if (firsPartIsPhoneNum && !lastPartIsPhoneNum)
                                    {
                                        // The number is at the front and the name at the end:
                                        // 0212345 OFFICE gives number 0212345 and name OFFICE.
                                        spaceMark = thisDialNum.IndexOf(' ');
                                        firstPart = thisDialNum.Substring(0, spaceMark);
                                        secondPart = thisDialNum.Substring(spaceMark + 1, thisDialNum.Length - spaceMark - 1);
                                        Phone_Name = secondPart;
                                        Phone_Number = firstPart;
                                    }
                                    else
                                    {
                                        // Reached when the last piece is a number, including when
                                        // both ends are. The split is at the last space, so FRONT
                                        // DESK 0212345 gives name FRONT DESK and number 0212345.
                                        spaceMark = thisDialNum.LastIndexOf(' ');
                                        firstPart = thisDialNum.Substring(0, spaceMark);
                                        secondPart = thisDialNum.Substring(spaceMark + 1, thisDialNum.Length - spaceMark - 1);
                                        Phone_Name = firstPart;
                                        Phone_Number = secondPart;
                                    }
                                }
                                else
                                {
                                    // A single piece is either the number or the name, never both.
                                    if (IsPhoneNumber(thisDialNum))
                                    {
                                        Phone_Number = thisDialNum;
                                    }
                                    else
                                    {
                                        Phone_Name = thisDialNum;
                                    }
                                }
                            }
                            catch (ArgumentException Aex)
                            {
                                objLog.Error(Aex.Source, Aex.StackTrace, Aex.Message);
                            }
                        }
                    }
                    else
                    {
                        if (thisDialNum.Length > 0)
                        {
                            // Unmarked text that does not start like a dialled number, such as
                            // <D>0212345, leaves both fields empty, so no contact lookup happens.
                            if (IsFirstCharComply(thisDialNum[0]))
                            {
                                if (thisDialNum.Contains("="))
                                {
                                    // Keeps only what follows the first '=', so 9=0212345-12
                                    // becomes 0212345-12 before the dash step.
                                    int equalMark = thisDialNum.IndexOf("=");
                                    try
                                    {
                                        thisDialNum = thisDialNum.Remove(0, (equalMark + 1));
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        thisDialNum = "";
                                    }
                                }

                                if (thisDialNum.Contains("-"))
                                {
                                    // Keeps what precedes the first '-', so 0212345-12 becomes
                                    // 0212345; a leading dash leaves "".
                                    int dashMark = thisDialNum.IndexOf("-");
                                    try
                                    {
                                        thisDialNum = thisDialNum.Substring(0, dashMark);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        thisDialNum = "";
                                    }
                                }

                                // Strips any remaining characters outside digits and . * # X.
                                Phone_Number = extractNumber(thisDialNum);
                            }
                            else
                            {
                                // Cleared once more so that no partial value survives for text
                                // that does not start like a number.
                                Phone_Name = "";
                                Phone_Number = "";
                            }
                        }
                    }

                    if (Phone_Number != "")
                    {
                        // Only typed calls with a derived number are looked up; CALL_OTHERS
                        // returned earlier and -1 never matches.
                        if ((Call_Type == (int)CALLTYPE.CALL_INCOMING_ANS) || (Call_Type == (int)CALLTYPE.CALL_INCOMING_UNANS) || (Call_Type == (int)CALLTYPE.CALL_OUTGOING))
                        {
                            objContactList.GetPhoneName_Incoming(PBX_Number, Phone_Number, Phone_Name);

                            if (objContactList.PhoneName != "")
                            {
                                // The stored name replaces the parsed one only when the lookup
                                // found something; otherwise the name from the dial text stays.
                                phone_Name = objContactList.PhoneName;
                            }
                        }
                    }
                }
            }
        }

        private string extractNumber(string number)
        {
            // Removes disallowed characters in place; the index steps back after each removal so
            // the character that slides into that slot is checked too. Example: +62 21*5 becomes
            // 6221*5.
            for (int count = 0; count < number.Length; count++)
            {
                if (!char.IsNumber(number[count]) && !number[count].Equals('.') && !number[count].Equals('*') && !number[count].Equals('#') && !number[count].Equals('X'))
                {
                    number = number.Remove(count, 1);
                    count--;
                }
            }
            return number;
        }
        private double CalcCallCharge()
        {
            // Only outgoing calls are charged; every other type returns 0 without calling the
            // charge helpers.
            double callCharge = 0;
            string startTime_calc = "";
            string startDate_calc = "";
            if (Call_Type == (int)CALLTYPE.CALL_OUTGOING)
            {
                // The record carries the time the call is logged plus its length; the helper
                // derives the start date and time from those, and the rate lookup uses the start.
                objStartTimeCalculation.GetStartTimeCalculation(Duration, Time, Date);
                startTime_calc = objStartTimeCalculation.StartTime;
                startDate_calc = objStartTimeCalculation.StartDate;
                objChargeClass.GetCharge(Duration, startDate_calc, CO, PBX_Number, startTime_calc, Phone_Number);
                callCharge = objChargeClass.FinalCallCharge;
            }

            return callCharge;
        }

        public void Emergency_WakeUp_Check()
        {
            // Sets the shared static flags and message from the fields of the last processed
            // record, so ProcessSMDR must run first and the statics must be read before the next
            // call.
            IsEmergencyFound = false;
            IsWakeUpFound = false;
            commMsg = "";

            if (Call_Type == (int)CALLTYPE.CALL_OUTGOING)           //if call to
            {
                string emergencyPhoneNumber = "";
                emergencyPhoneNumber = Settings.emergencyNo;
                string[] emerCharSplit;

                if (emergencyPhoneNumber != null && emergencyPhoneNumber.Length > 0)
                {
                    try
                    {
                        // The configured list is comma-separated, and each entry is trimmed before
                        // the exact comparison with the derived Phone_Number.
                        emerCharSplit = emergencyPhoneNumber.Split(',');

                        for (int count = 0; count < emerCharSplit.Length; count++)
                        {
                            // A blank or single-space number never matches, even when the list
                            // contains an empty entry.
                            if (Phone_Number != "" && Phone_Number != " " && emerCharSplit[count].Trim().Equals(Phone_Number))
                            {
                                IsEmergencyFound = true;
                                string contactName = "";
                                if (Contact_Name.Length > 0)
                                {
                                    try
                                    {
                                        // Names longer than 19 characters are cut to 19; Substring
                                        // throws for shorter names, and the handler then uses the
                                        // full name.
                                        contactName = Contact_Name.Substring(0, 19);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        contactName = Contact_Name;
                                    }
                                }
                                else
                                {
                                    contactName = "";
                                }

                                // A caret-separated message of kind, extension, name, date and
                                // time ending in CRLF; a later wake-up match below replaces it.
                                commMsg = "Emergency^" + Ext + "^" + contactName + "^" + Date + "^" + Time + "\r\n";
                                objLog.Debug("Manipulate SMDR", "Emergency_WakeUp_Check", "769", "Sent message to Server GUI : " + commMsg);
                                break;
                            }
                        }
                    }
                    catch (ArgumentException ae)
                    {
                        objLog.Error(ae.Source, ae.StackTrace, ae.Message);
                    }
                }
            }

            if (Dial_Number != null)
            {
                string wakeUpChar = "";
                try
                {
                    // Wake-up detection compares the lowercased dial text with this INI value as
                    // read, so a value stored with capitals never matches.
                    wakeUpChar = objINI.IniReadValue("WakeUp", "char");
                }
                catch (Exception e)
                {
                    objLog.Error(e.Source, e.StackTrace, e.Message);
                    // Used only when reading the INI value throws, so the check still runs with a
                    // fixed text.
                    wakeUpChar = "timed reminder/no answer";
                }
                // The whole dial text must equal the wake-up text; this check runs for every call
                // type, not just outgoing ones.
                if (Dial_Number.ToLower() == wakeUpChar)
                {
                    IsWakeUpFound = true;
                    string contactName = "";

                    if (Contact_Name.Length > 0)
                    {
                        try
                        {
                            contactName = Contact_Name.Substring(0, 19);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            contactName = Contact_Name;
                        }
                    }
                    else
                    {
                        contactName = "";
                    }

                    commMsg = "WakeUp^" + Ext + "^" + contactName + "^" + Date + "^" + Time + "\r\n";
                    objLog.Debug("Manipulate SMDR", "Emergency_WakeUp_Check", "787", "Sent message to Server GUI : " + commMsg);
                }
            }
        }
    }
}
