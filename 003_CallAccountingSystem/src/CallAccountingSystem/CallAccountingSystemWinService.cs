/*
 * Runs a Windows service that keeps call-record connections open to a set of PBXs, over LAN
 * sockets and RS-232C serial ports. OnStart reads connection limits from an INI file, sizes the
 * static slot arrays connectLan and connectRs232 once, and sends START_ALL_CONNECT to
 * ProcessRequest. ProcessRequest is the one dispatcher for start, stop, single-PBX and
 * settings-reload requests. InitializeConnections rebuilds listLANInfo and listRS232Info from the
 * SQLite pbx table and then starts worker threads, startConnectLAN and startConnectRS232C. Each
 * worker puts every PBX in slot PBX_Number minus 1, creates or updates its connection object, and
 * starts or restarts its Connect thread. It then calls Clear_LANConnections or Clear_RSConnections
 * to tear down slots whose settings are no longer listed. The static fields
 * PBX_TO_CONNECT_INDIVIDUAL, PBX_ID_TO_CONNECT and APP_STARTUP carry the request mode to the
 * workers, so the lists must be read and the flags set before a worker starts.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.ServiceProcess;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace CallAccountingSystem
{
    /// <summary>
    /// Main service class for CAS Web Server Window Service
    /// </summary>
    /// 

    public class CallAccountingSystemWinService : ServiceBase
    {
        public static ServerListener objListener = new ServerListener();
        public static int count = 0;

        /// <summary>
        /// Connection type tags stored in each connection object's Type. CONNECT_TYPE_LAN has the
        /// value 1, the same as ALL_CONNECT, so passing it to Clear_LANConnections or
        /// Clear_RSConnections selects their clear-all branch.
        /// </summary>
        public const int CONNECT_TYPE_LAN    = 1;
        public const int CONNECT_TYPE_RS232C = 0;

        /// <summary>
        /// Modes for Clear_LANConnections and Clear_RSConnections. SINGLE_CONNECT removes only
        /// slots whose settings no longer appear in the lists; ALL_CONNECT removes every occupied
        /// slot.
        /// </summary>
        public const int SINGLE_CONNECT = 0;
        public const int ALL_CONNECT = 1;
        
        /// <summary>
        /// Limits read from the INI file in OnStart. MAX_LAN_CONNECT and MAX_RS232C_CONNECT size
        /// the slot arrays and also cap how many table rows of each type ReadConnectionInfo takes.
        /// </summary>
        public static int  MAX_LAN_CONNECT;
        public static int  MAX_RS232C_CONNECT;
        public static int  MAX_SMDR_DATA;
        /// <summary>
        /// Retry counts and reconnect intervals. The intervals are kept in milliseconds: the INI
        /// gives seconds and OnStart multiplies them by 1000.
        /// </summary>
        public static int MAX_TIMES_RECONNECT_LAN;
        public static int MAX_TIMES_RECONNECT_RS232C;
        public static int MAX_INTERVAL_RECONNECT_LAN;
		public static int MAX_INTERVAL_RECONNECT_RS232C;

        /// <summary>
        /// LAN wait time in milliseconds, also the INI seconds value times 1000.
        /// </summary>
        public static int MAX_LAN_WAITTIME;

        /// <summary>
        /// Single-PBX mode. While the flag is true, a worker handles only the row whose PBX_Number
        /// text equals PBX_ID_TO_CONNECT, then clears the flag. APP_STARTUP stays true until the
        /// first all-PBX start has launched the serial worker, so later all-PBX starts restart only
        /// the LAN worker.
        /// </summary>
        public static bool PBX_TO_CONNECT_INDIVIDUAL = false;
        public static bool APP_STARTUP = true;
        public static int PBX_ID_TO_CONNECT = 0;

		/// <summary>
		/// Settings for one LAN PBX, copied as text from a pbx table row. Clear_LANConnections
		/// rebuilds this struct from a live connection and looks it up with List.Contains, which
		/// compares every field by value. A field added here must therefore also be filled there,
		/// or no live connection will match and each one is torn down.
		/// </summary>
		public struct CONNECT_INFO_LAN
		{
			public string PBXName;
			public string idx;
			public string ip;
			public string port;
			public string passwd;
		};

		/// <summary>
		/// Settings for one serial PBX. ReadConnectionInfo derives them from stored codes: baudRate
		/// is the actual rate, dataBits is 5 to 8, and stopBits is a System.IO.Ports.StopBits
		/// value. Clear_RSConnections compares them by value, like the LAN struct.
		/// </summary>
		public struct CONNECT_INFO_RS232C
		{
			public string PBXName;
			public string idx;
			public string comPortName;
			public int baudRate;
			public int parity;
			public int dataBits;
			public int stopBits;
		};

		/// <summary>
		/// Message ids taken by ProcessRequest. Values 0 to 8 request one PBX: 0 starts the serial
		/// worker and 1 to 8 start the LAN worker, each matching rows by PBX_Number text.
		/// ProcessRequest ignores any id without a case.
		/// </summary>
		public enum CONNECT_METHOD
		{
			START_CONNECT_PBX_0 = 0,
			START_CONNECT_PBX_1 = 1,
			START_CONNECT_PBX_2 = 2,
			START_CONNECT_PBX_3 = 3,
			START_CONNECT_PBX_4 = 4,
			START_CONNECT_PBX_5 = 5,
			START_CONNECT_PBX_6 = 6,
			START_CONNECT_PBX_7 = 7,
			START_CONNECT_PBX_8 = 8,

			STOP_ALL_LAN_CONNECT = 97,
			START_ALL_CONNECT = 98,
			STOP_ALL_CONNECT = 99,

            READ_DATEFORMAT_EMERGENCY = 50
		};

		/// <summary>
		/// Rebuilt by each ReadConnectionInfo call, then read by the worker threads,
		/// IsConnectionChanged and the single-mode clears. Rows beyond the MAX_ limits are never
		/// added.
		/// </summary>
		public static List<CONNECT_INFO_LAN> listLANInfo = new List<CONNECT_INFO_LAN>();
		public static List<CONNECT_INFO_RS232C> listRS232Info = new List<CONNECT_INFO_RS232C>();

		/// <summary>
		/// Connection slots indexed by PBX_Number minus 1. OnStart creates them only while both are
		/// null, so their lengths stay fixed for the process. The clear methods null the entries,
		/// never the arrays.
		/// </summary>
		public static ConnectLAN[] connectLan = null;
		public static ConnectRS232C[] connectRs232 = null;
        /// <summary>
        /// The current worker threads. At its end, a worker aborts itself only while the matching
        /// field still refers to it.
        /// </summary>
        public static Thread startConnectingLANs = null;
        public static Thread startConnectingRS = null;

		/// <summary>
		/// Path of the SQLite file, used in every "Data Source=" connection string below.
		/// </summary>
		public static string dbConnString = ConstantValue.databasePath;

		/// <summary>
		/// Stored baud codes 0 to 8. ReadConnectionInfo casts the code to this enum and strips the
		/// underscore from the member name, so code 4 gives "_9600" and then 9600. A code with no
		/// member formats as its own digits, so a stored 12 would become a rate of 12.
		/// </summary>
		private enum Baud_Rate
		{
			_300 = 0,
			_1200 = 1,
			_2400 = 2,
			_4800 = 3,
			_9600 = 4,
			_19200 = 5,
			_38400 = 6,
			_57600 = 7,
			_115200 = 8
		};

		/// <summary>
		/// Selects the range check in ValidateINIValue. The numbers are only switch keys, not INI
		/// positions.
		/// </summary>
		private enum INI_SECTION
		{
			MAX_SMDR            = 0,
			MAX_LAN_CONNECT     = 1,
			MAX_LAN_RETRY       = 2,
			MAX_LAN_INTERVAL    = 3,
            MAX_LAN_WAITTIME    = 4,
			MAX_RS_CONNECT      = 5,
			MAX_RS_RETRY        = 6,
			MAX_RS_INTERVAL     = 7
		}

		/// <summary>
		/// Stored data-length codes. The digit after the underscore in the member name is the bit
		/// count, so code 0 gives 8 and code 3 gives 5.
		/// </summary>
		private enum Length
		{
			_8Bits = 0,
			_7Bits = 1,
			_6Bits = 2,
			_5Bits = 3
		}

		/// <summary>
		/// Stored stop-bit codes. For codes 0 and 2, the second character of the name gives the
		/// count. Code 1, named _5Bits, stands for 1.5 and is mapped separately in
		/// ReadConnectionInfo.
		/// </summary>
		private enum StopBit
		{
			_1Bits = 0,
			_5Bits = 1,
			_2Bits = 2
		}

        /// <summary>
        /// Log for the service callbacks. Each static method creates its own Log from the same INI
        /// path, because it has no instance to use.
        /// </summary>
        private Log objLog = new Log(ConstantValue.INIPath);

        /// <summary>
        /// constructor that initializes the window service
        /// </summary>
        /// 
        public CallAccountingSystemWinService()
        {
            InitializeComponent();
            // Watches network availability for as long as the service object exists.
            // OnAvailabilityChanged acts only when availability turns false.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(OnAvailabilityChanged);
        }

        /// <summary>
        /// method invokes when service is started
        /// </summary>
        /// 
        protected override void OnStart(String[] args)
        {
            // @LogData: log info into ca_caw.log for on start
            objLog.Debug("Web Server Window service", "On Start", "165", "Starting Window service");

            // When the expiry check reports expired, no limits are read and no connection starts.
            // The closing "Started" line is still logged.
            if (!Expired())
            {
                IniFile limitation = new IniFile(ConstantValue.INIPath);

                Settings setting = new Settings();
                // Loads the emergency number and the SMDR date format before any connection
                // starts. READ_DATEFORMAT_EMERGENCY reloads the same two values later without a
                // restart.
                setting.GetEmergencyNo();
                setting.GetSMDRDateFormat();

                if (limitation != null)
                {
                    try
                    {
                        // Convert.ToInt32 throws FormatException on non-numeric text. Control then
                        // jumps to the catch below, so the limits after the failing one keep their
                        // earlier values.
                        MAX_SMDR_DATA = Convert.ToInt32(limitation.IniReadValue("SMDR", "regist"));

                        MAX_LAN_CONNECT = Convert.ToInt32(limitation.IniReadValue("LAN connect", "connect"));

                        MAX_RS232C_CONNECT = Convert.ToInt32(limitation.IniReadValue("RS232C connect", "connect"));

                        // The INI gives seconds, so interval=30 becomes 30000. ValidateINIValue
                        // then checks that value against 1000 to 9999000.
                        MAX_INTERVAL_RECONNECT_LAN = Convert.ToInt32(limitation.IniReadValue("LAN connect", "interval")) * 1000;
                          
                        MAX_INTERVAL_RECONNECT_RS232C = Convert.ToInt32(limitation.IniReadValue("RS232C connect", "interval")) * 1000;

                        MAX_TIMES_RECONNECT_LAN = Convert.ToInt32(limitation.IniReadValue("LAN connect", "retry"));
                           
                        MAX_TIMES_RECONNECT_RS232C = Convert.ToInt32(limitation.IniReadValue("RS232C connect", "retry"));
                           
                        MAX_LAN_WAITTIME = Convert.ToInt32(limitation.IniReadValue("LAN connect", "wait")) * 1000;
                        
                        // A single failed check replaces all eight limits with the defaults below,
                        // not only the bad one. For example, LAN retry=150 is above 99, so every
                        // limit is reset, including the valid ones.
                        if( !ValidateINIValue( INI_SECTION.MAX_SMDR , MAX_SMDR_DATA )
                            || !ValidateINIValue(INI_SECTION.MAX_LAN_CONNECT, MAX_LAN_CONNECT)
                            || !ValidateINIValue(INI_SECTION.MAX_LAN_INTERVAL, MAX_INTERVAL_RECONNECT_LAN)
                            || !ValidateINIValue(INI_SECTION.MAX_LAN_RETRY, MAX_TIMES_RECONNECT_LAN)
                            || !ValidateINIValue(INI_SECTION.MAX_RS_CONNECT, MAX_RS232C_CONNECT)
                            || !ValidateINIValue(INI_SECTION.MAX_RS_INTERVAL, MAX_INTERVAL_RECONNECT_RS232C)
                            || !ValidateINIValue(INI_SECTION.MAX_RS_RETRY, MAX_TIMES_RECONNECT_RS232C)
                            || !ValidateINIValue(INI_SECTION.MAX_LAN_WAITTIME, MAX_LAN_WAITTIME))
                        {
                            // @LogData: log info into ca_caw.log for on start
                            objLog.Debug("Web Server Window service", "On Start", "198", "Incorrect values from Limitation.ini.");
                            // Defaults: 100000 SMDR records, 8 LAN slots and 1 serial slot, 15
                            // retries each, 30-second reconnect intervals and a 10-second LAN
                            // wait.
                            MAX_SMDR_DATA = 100000;
                            MAX_LAN_CONNECT = 8;
                            MAX_INTERVAL_RECONNECT_LAN = 30000;
                            MAX_TIMES_RECONNECT_LAN = 15;
                            MAX_RS232C_CONNECT = 1;
                            MAX_INTERVAL_RECONNECT_RS232C = 30000;
                            MAX_TIMES_RECONNECT_RS232C = 15;
                            MAX_LAN_WAITTIME = 10000;
                        }
                    }
                    catch (FormatException e)
                    {
                        // @LogData: log error on start
                        objLog.Error( e.Source, e.StackTrace, e.Message );
                        // @LogData: log info into ca_caw.log for on start
                        objLog.Debug("Web Server Window service", "On Start", "212", "Error reading correct format from Limitation.ini.");
                    }

                    // After a FormatException no defaults are applied. Limits not yet read keep
                    // their earlier values, which are zero on a first start, and a zero limit
                    // gives an empty array here. The arrays are built only while both are null, so
                    // a later OnStart in the same process keeps the earlier lengths.
                    if (connectLan == null && connectRs232 == null)
                    {
                        connectLan = new ConnectLAN[MAX_LAN_CONNECT];

                        connectRs232 = new ConnectRS232C[MAX_RS232C_CONNECT];
                    }

                    // Reads the pbx table and starts the LAN worker. On this first start it also
                    // starts the serial worker.
                    ProcessRequest(Convert.ToInt32(CONNECT_METHOD.START_ALL_CONNECT));
                }
            }
            else
            {
                // @LogData: log info into ca_caw.log - if (Expired())
                objLog.Debug("Web Server Window service", "On Start", "226", "CA Call Account Expired");
            }

            // @LogData: log info into ca_caw.log for on start
            objLog.Debug("Web Server Window service", "On Start", "230", "Window service Started");
        }

        /// <summary>
        /// method invokes when service is stopped
        /// </summary>
        /// 
        protected override void OnStop()
        {
            // @LogData: log info into ca_caw.log for on stop
            objLog.Debug("Web Server Window service", "On Stop", "236", "Stopping Window service");

            // Clears both LAN and serial slots. For each PBX it closes the socket or port, aborts
            // the Connect thread if it is running or waiting, and writes a disconnected status.
            ProcessRequest(Convert.ToInt32(CONNECT_METHOD.STOP_ALL_CONNECT));
            
            // @LogData: log info into ca_caw.log for on stop
            objLog.Debug("Web Server Window service", "On Stop", "240", "Stopped Window service");
        }

        /// <summary>
        /// Only a loss of network availability is handled. Regaining it starts nothing here;
        /// reconnection comes from the restart at the end of this method.
        /// </summary>
        private void OnAvailabilityChanged(object sender, NetworkAvailabilityEventArgs args)
        {
            if (!args.IsAvailable)
            {
                objLog.Debug("Web Server Window service",
                             "OnAvailabilityChanged",
                             "263",
                             "Detected PC LAN Cable Is Unplugged.");

                // Clears every LAN slot. Serial connections keep running.
                ProcessRequest(Convert.ToInt32(CONNECT_METHOD.STOP_ALL_LAN_CONNECT));

                objLog.Debug("Web Server Window service",
                             "OnAvailabilityChanged",
                             "265",
                             "All LAN Connections Are Stopped.");

                // Blocks the event's thread for 8 seconds between the stop and the restart.
                System.Threading.Thread.Sleep(8000);

                PBX_TO_CONNECT_INDIVIDUAL = false;

                // APP_STARTUP is already false after OnStart, so this start relaunches only the
                // LAN worker and leaves the serial slots as they were.
                ProcessRequest(Convert.ToInt32(CONNECT_METHOD.START_ALL_CONNECT));

                objLog.Debug("Web Server Window service",
                             "OnAvailabilityChanged",
                             "269",
                             "Start All LAN Connections.");
            }
        }

		/// <summary>
		/// Gets the expiry state from IsExpired and logs it when true. OnStart uses the result to
		/// gate all connection work.
		/// </summary>
		private bool Expired()
		{
            IsExpired expCheck = new IsExpired();
            bool value = expCheck.Expire;
            if (value)
            {
                // @LogData: log info into ca_caw.log - if value
                objLog.Debug("Web Server Window service", "Expired", "254", "CA Call Account expired");
            }
            return value;
		}

        /// <summary>
        /// Range check for one limit. It runs after OnStart has converted seconds to milliseconds,
        /// and a section with no case returns false.
        /// </summary>
        private bool ValidateINIValue(INI_SECTION section, int val)
        {
            bool isValid = false;

            switch((int)section)
            {
                case (int)INI_SECTION.MAX_LAN_WAITTIME: //1 sec - 9999 sec (9999000)
                    if (val >= 1000 && val <= 9999000)
                           isValid = true;
                    break;

                case (int)INI_SECTION.MAX_SMDR:        //1 - 9999999
                    if (val >= 1 && val <= 9999999)
                           isValid = true;
                    break;

                case (int)INI_SECTION.MAX_LAN_CONNECT: //1 - 100000
                    if (val >= 1 && val <= 100000)
                           isValid = true;
                    break;

                case (int)INI_SECTION.MAX_LAN_RETRY:   //0 - 99
                    if (val >= 0 && val <= 99)
                           isValid = true;
                    break;

                case (int)INI_SECTION.MAX_LAN_INTERVAL: //1 sec - 9999 sec (9999000)
                    if (val >= 1000 && val <= 9999000)
                           isValid = true;
                    break;

                case (int)INI_SECTION.MAX_RS_CONNECT:    //1 - 100000
                    if (val >= 1 && val <= 100000)
                           isValid = true;
                    break;

                case (int)INI_SECTION.MAX_RS_RETRY:      //0 - 99
                    if (val >= 0 && val <= 99)
                           isValid = true;
                    break;

                case (int)INI_SECTION.MAX_RS_INTERVAL: //1 sec - 9999 sec (9999000)
                    if (val >= 1000 && val <= 9999000)
                           isValid = true;
                    break;
            }
            
            return isValid;
        }

		/// <summary>
		/// Turns a message id into the matching start, stop or reload action. A connection start
		/// refreshes the lists from the database and then hands off to worker threads, so this call
		/// returns before any connection is made.
		/// </summary>
		public static void ProcessRequest(int msgId)
		{
            Log objLog = new Log(ConstantValue.INIPath);
			Settings objSetting = new Settings();

			switch (msgId)
			{
				case (int)CONNECT_METHOD.START_ALL_CONNECT:
					//Start connection for all PBXs, also after a single-PBX request for an id
					//that is not configured (that request leaves the flag set)
					PBX_TO_CONNECT_INDIVIDUAL = false;
					InitializeConnections();
					break;
                case (int)CONNECT_METHOD.STOP_ALL_LAN_CONNECT:
				//Stop all LAN connections
					Clear_LANConnections(CONNECT_TYPE_LAN);
					break;
                case (int)CONNECT_METHOD.STOP_ALL_CONNECT:
					//Stop all existing connections (socket and serial port)
					Clear_LANConnections(CONNECT_TYPE_LAN);
					// CONNECT_TYPE_LAN has the value 1, the same as ALL_CONNECT, so both calls
					// here take their clear-all branch.
					Clear_RSConnections(CONNECT_TYPE_LAN);
					break;
				// Each single-PBX case sets the flag and the id before calling
				// InitializeConnections. That method reads the id to choose the serial worker for
				// 0 and the LAN worker for 1 to 8.
				case (int)CONNECT_METHOD.START_CONNECT_PBX_0:
					//Connect to Call Server PBX
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 0;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_1:
					//Initializes Connection for PBX1
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 1;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_2:
					//Initializes Connection for PBX2
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 2;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_3:
					//Initializes Connection for PBX3
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 3;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_4:
					//Initializes Connection for PBX4
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 4;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_5:
					//Initializes Connection for PBX5
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 5;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_6:
					//Initializes Connection for PBX6
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 6;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_7:
					//Initialize Connection for PBX7
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 7;
					InitializeConnections();
					break;
				case (int)CONNECT_METHOD.START_CONNECT_PBX_8:
					//Initializes Connection for PBX8
					PBX_TO_CONNECT_INDIVIDUAL = true;
					PBX_ID_TO_CONNECT = 8;
					InitializeConnections();
					break;
				// Reloads only the two settings values; no connection is touched.
				case (int)CONNECT_METHOD.READ_DATEFORMAT_EMERGENCY:
					//Reads DateFormat from database and
					//updates local variable to current value
					objSetting.GetSMDRDateFormat();

					//Reads EmergencyNo from database and
					//updates local variable to current value
					objSetting.GetEmergencyNo();
					break;
			}
		}  //end processRequest(Int32 msgId)

		/// <summary>
		/// Start the connection of all PBXs
		/// create connection object(ConnectLAN and ConnectRS232C) for each PBX
		/// start thread to connect:
		///	<list type="bullet">
		///		<item>call startConnectingLANs/startConnectingRS</item>
		///	</list>
		/// </summary>
		public static void InitializeConnections()
		{
            Log objLog = new Log(ConstantValue.INIPath);
            objLog.Debug("Web Server Window service", "InitializeConnections", "393", "Reading connection Info.");
			// The lists must be rebuilt before any worker starts, because the workers read only
			// the lists and never the table.
			ReadConnectionInfo();
            objLog.Debug("Web Server Window service", "InitializeConnections", "395", "Finish reading connection Info.");

			//To update a single PBX settings
			if ((PBX_ID_TO_CONNECT == 0) && PBX_TO_CONNECT_INDIVIDUAL)
			{
				//Initialise serialport
				startConnectingRS = new Thread(startConnectRS232C);
				// The workers are named "cRS" and "cLAN". Each Connect thread is named after its
				// PBX_Number.
				startConnectingRS.Name = "cRS";

				try
				{
					// Assigning a new Thread to the field means an older serial worker that is
					// still running will find the field changed and skip its self-abort.
					startConnectingRS.Start();

					// @LogData: log info into ca_caw.log
					objLog.Debug("Web Server Window service", "InitializeConnections", "406", "Thread for connecting individual RS232C started");
				}
				catch (ThreadStartException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
				catch (System.NullReferenceException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
				catch (ThreadStateException) { }
			}
			else if ((PBX_ID_TO_CONNECT > 0) && PBX_TO_CONNECT_INDIVIDUAL)
			{
				//To update a single PBX settings
				startConnectingLANs = new Thread(startConnectLAN);
				startConnectingLANs.Name = "cLAN";

				try
				{
					startConnectingLANs.Start();

					// @LogData: log info into ca_caw.log
					objLog.Debug("Web Server Window service", "InitializeConnections", "421", "Thread for connecting individual LAN started");
				}
				catch (ThreadStartException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
				catch (System.NullReferenceException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
				catch (ThreadStateException) { }
			}
			else
			{
				//To update all PBX
                startConnectingLANs = new Thread(startConnectLAN);
                startConnectingLANs.Name = "cLAN";

				try
				{
					// The all-PBX path always restarts the LAN worker. The flag is false here, so
					// PBX_ID_TO_CONNECT is not read.
					startConnectingLANs.Start();

					// @LogData: log info into ca_caw.log
					objLog.Debug("Web Server Window service", "InitializeConnections", "434", "Thread for connecting LAN started");
				}
				catch (ThreadStartException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
				catch (System.NullReferenceException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
                
                // The serial worker starts only on the first all-PBX start. APP_STARTUP is cleared
                // afterwards even when Start threw.
                if (APP_STARTUP)
				{
					//Initialise serialport
                    startConnectingRS = new Thread(startConnectRS232C);
                    startConnectingRS.Name = "cRS";

					try
					{
						startConnectingRS.Start();

						// @LogData: log info into ca_caw.log
						objLog.Debug("Web Server Window service", "InitializeConnections", "445", "Thread for connecting RS232-C started");
					}
					catch (ThreadStartException e)
					{
						// @LogData: log error thrown
						objLog.Error(e.Source, e.StackTrace, e.Message);
					}
					catch (System.NullReferenceException e)
					{
						// @LogData: log error thrown
						objLog.Error(e.Source, e.StackTrace, e.Message);
					}

					APP_STARTUP = false;
				}
			}
		}

        /// <summary>
        /// LAN worker. For each entry in listLANInfo it finds the slot, creates or refreshes the
        /// ConnectLAN object and makes sure a Connect thread runs for it. It then removes slots
        /// that are no longer configured.
        /// </summary>
        public static void startConnectLAN()
        {
            Log objLog = new Log(ConstantValue.INIPath);

            // @LogData: log info into ca_caw.log
            objLog.Debug("Web Server Window service", "startConnectLAN", "458", "Starting to connect to LAN");

            // An empty list means no LAN PBX is configured or the table could not be read. The
            // else branch then clears every LAN slot.
            if (listLANInfo.Count > 0)
            {
                for (int loop = 0; loop < listLANInfo.Count; loop++)
                {
                    int pbxIndex = 0;

                    if(PBX_TO_CONNECT_INDIVIDUAL)
                    {
                        // The match is on text, so id 3 matches a stored "3" but not "03". The
                        // slot is the id minus 1.
                        if(PBX_ID_TO_CONNECT.ToString().Equals(listLANInfo[loop].idx))
                            pbxIndex = PBX_ID_TO_CONNECT - 1;
                        else
                            continue;
                    }
                    else
                    {
                        // In all-PBX mode the slot is the stored number minus 1, so PBX_Number "3"
                        // uses connectLan[2]. Int32.Parse throws on non-numeric text.
                        pbxIndex =  Int32.Parse(listLANInfo[loop].idx) - 1;
                    }

                    // PBX_Number 0 is mapped to slot 0, the same slot as PBX_Number 1. A number
                    // above the array length (the LAN connection limit) has no slot and is skipped.
                    if (pbxIndex < 0)
                    {
                        pbxIndex = 0;
                    }
                    else if (pbxIndex >= connectLan.Length)
                    {
                        continue;
                    }

                    // An empty slot gets a new object holding the entry's settings. An occupied
                    // slot goes to IsConnectionChanged, which compares it with the list entry of
                    // the same PBX_Number and, if any setting differs, disconnects it and loads
                    // the new settings.
                    if (connectLan[pbxIndex] == null)
                    {
                        connectLan[pbxIndex] = new ConnectLAN();
                        connectLan[pbxIndex].Index = listLANInfo[loop].idx;
                        connectLan[pbxIndex].Type = (int)CONNECT_TYPE_LAN;
                        connectLan[pbxIndex].SetConnectionInfo(listLANInfo[loop].PBXName,
                            false,
                            listLANInfo[loop].ip,
                            listLANInfo[loop].port,
                            listLANInfo[loop].passwd);
                    }
                    else
                    {
                        IsConnectionChanged(ref connectLan[pbxIndex]);
                    }

                    if (connectLan[pbxIndex] != null)
                    {
                        // For a slot that is not connected, either the first Connect thread is
                        // started, or the existing one is aborted and replaced, depending on its
                        // state and on ReconnectNow.
                        if (!connectLan[pbxIndex].ConnectedStatus)
                        {
                            // A single-PBX request always allows the restart below, even when
                            // permitReconnect was cleared elsewhere.
                            if (PBX_TO_CONNECT_INDIVIDUAL == true)
                            {
                                connectLan[pbxIndex].permitReconnect = true;
                            }

                            if (connectLan[pbxIndex].ConnectThread == null)
                            {
                                try
                                {
                                    connectLan[pbxIndex].ConnectThread = new Thread(connectLan[pbxIndex].Connect);
                                    connectLan[pbxIndex].ConnectThread.Name = connectLan[pbxIndex].Index;
                                    connectLan[pbxIndex].ConnectThread.Start();
                                }
                                catch (Exception e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source, e.StackTrace, e.Message);
                                }
                            }
                            else
                            {
                                // A thread that is still Running has its PBX marked connected in
                                // the database. A Stopped or WaitSleepJoin thread has ReconnectNow
                                // cleared, so the block below replaces it.
                                if (connectLan[pbxIndex].ConnectThread.ThreadState == System.Threading.ThreadState.Running)
                                {
                                    connectLan[pbxIndex].UpdatedConnectStatusToDatabase(connectLan[pbxIndex].Index, true);
                                }
                                else if (connectLan[pbxIndex].ConnectThread.ThreadState == System.Threading.ThreadState.Stopped ||
                                         connectLan[pbxIndex].ConnectThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                                {
                                    connectLan[pbxIndex].ReconnectNow = false;
                                }

                                try
                                {
                                    // Every existing thread reaches this check. A Running thread
                                    // is aborted too when ReconnectNow is false, and is left alone
                                    // when it is true. A WaitSleepJoin thread is always aborted,
                                    // and is replaced only when permitReconnect is set.
                                    if (!connectLan[pbxIndex].ReconnectNow)
                                    {
                                        try
                                        {
                                            connectLan[pbxIndex].ConnectThread.Abort();
                                            connectLan[pbxIndex].ConnectThread = null;

                                            System.GC.Collect(System.GC.MaxGeneration);
                                            System.GC.WaitForPendingFinalizers();
                                        }
                                        catch (ThreadStateException e)
                                        {
                                            // @LogData: log error thrown
                                            objLog.Error(e.Source, e.StackTrace, e.Message);
                                        }

                                        // Without permitReconnect the slot has no Connect thread
                                        // until a later request comes.
                                        if (connectLan[pbxIndex].permitReconnect == true)
                                        {
                                            connectLan[pbxIndex].ConnectThread = new Thread(connectLan[pbxIndex].Connect);
                                            connectLan[pbxIndex].ConnectThread.Name = connectLan[pbxIndex].Index;
                                            connectLan[pbxIndex].ConnectThread.Start();
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source, e.StackTrace, e.Message);
                                }
                            }
                        }
                        else
                        {
                            // A slot that reports connected but has no socket gets a new Connect
                            // thread. The old thread reference is overwritten without an abort.
                            if (connectLan[pbxIndex].ClientSock == null)
                            {
                                try
                                {
                                    connectLan[pbxIndex].ConnectThread = new Thread(connectLan[pbxIndex].Connect);
                                    connectLan[pbxIndex].ConnectThread.Name = connectLan[pbxIndex].Index;
                                    connectLan[pbxIndex].ConnectThread.Start();
                                }
                                catch (Exception e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source, e.StackTrace, e.Message);
                                }
                            }
                            else
                            {
                                // Connected with a socket: only the database status and a log line
                                // are refreshed.
                                if (connectLan[pbxIndex].ConnectedStatus)
                                {
                                    connectLan[pbxIndex].UpdatedConnectStatusToDatabase(connectLan[pbxIndex].Index, true);
                                    objLog.Debug("Web Server Window service", "startConnectLAN", "642", "PBX: " + connectLan[pbxIndex].Index + " STATUS: 1");
                                }
                            }
                        }
                    }

                    // In single-PBX mode only the first matching entry is handled. Clearing the
                    // flag here ends the mode for the next request.
                    if (PBX_TO_CONNECT_INDIVIDUAL)
                    {
                        PBX_TO_CONNECT_INDIVIDUAL = false;
                        break;
                    }
                }

                // Removes slots whose settings match no entry in listLANInfo, such as a PBX
                // deleted from the table. Slots updated above match their entries and stay.
                Clear_LANConnections(SINGLE_CONNECT);
            }
            else
            {
                //To terminate the LAN connection if there is no LAN connection to be connect
                objLog.Debug("Web Server Window service", "startConnectLAN", "558", "No LAN connection to be connect");
                Clear_LANConnections(ALL_CONNECT);
            }

            // Only while this field still refers to the current thread: Abort then ends this
            // method with a ThreadAbortException, so the lines after it in the try are not
            // reached. A later request's thread that has replaced it is left running.
            if (startConnectingLANs == Thread.CurrentThread)
            {
                try
                {
                    startConnectingLANs.Abort();
                    startConnectingLANs = null;

                    System.GC.Collect(System.GC.MaxGeneration);
                    System.GC.WaitForPendingFinalizers();
                }
                catch (ThreadStateException e)
                {
                    // @LogData: log error thrown
                    objLog.Error(e.Source, e.StackTrace, e.Message);
                }
                catch (NullReferenceException) 
                { }

                // @LogData: log info into ca_caw.log
                objLog.Debug("Web Server Window service", "startConnectLAN", "566", "start connecting LANs thread terminated");
            }

            return;
        }

		/// <summary>
		/// Serial worker. It follows startConnectLAN step by step, using ConnectRS232C slots; the
		/// differences are noted below.
		/// </summary>
		public static void startConnectRS232C()
		{
			Log objLog = new Log(ConstantValue.INIPath);

			// @LogData: log info into ca_caw.log
            objLog.Debug("Web Server Window service", "startConnectRS232C", "580", "Starting to connect to RS");

			// An empty list clears every serial slot in the else branch.
			if (listRS232Info.Count > 0)
			{
                for (int loop = 0; loop < listRS232Info.Count; loop++)
                {
                    int pbxIndex = 0;

                    if(PBX_TO_CONNECT_INDIVIDUAL)
                    {
                        if(PBX_ID_TO_CONNECT.ToString().Equals(listRS232Info[loop].idx))
                            pbxIndex = PBX_ID_TO_CONNECT - 1;
						else
							continue;
                    }
                    else
						pbxIndex =  Int32.Parse(listRS232Info[loop].idx) - 1;

                    // PBX_Number 0, used by the single-PBX id 0, lands in slot 0. That is also the
                    // slot for PBX_Number 1. A number above the RS232-C connection limit has no slot.
                    if ( pbxIndex < 0 )
                    {
                        pbxIndex = 0;
                    }
                    else if (pbxIndex >= connectRs232.Length)
                    {
                        continue;
                    }

                    // New slots take the entry's port name and the rate, parity, data bits and
                    // stop bits that ReadConnectionInfo derived.
                    if (connectRs232[pbxIndex] == null)
                    {
                        connectRs232[pbxIndex] = new ConnectRS232C();
                        connectRs232[pbxIndex].Index = listRS232Info[loop].idx;
                        connectRs232[pbxIndex].Type = CONNECT_TYPE_RS232C;
                        connectRs232[pbxIndex].SetConnectionInfo(listRS232Info[loop].PBXName,
                            false,
                            listRS232Info[loop].comPortName,
                            listRS232Info[loop].baudRate,
                            listRS232Info[loop].parity,
                            listRS232Info[loop].dataBits,
                            listRS232Info[loop].stopBits);
                    }
                    else
                    {
                        // Compares the occupied slot with the list entry of the same PBX_Number
                        // and reloads its settings if any differ.
                        IsConnectionChanged(ref connectRs232[pbxIndex]);
                    }

                    if (connectRs232[pbxIndex] != null)
                    {
                        if (!connectRs232[pbxIndex].ConnectedStatus)
                        {
                            if (PBX_TO_CONNECT_INDIVIDUAL == true)
                            {
                                connectRs232[pbxIndex].permitReconnect = true;
                            }

                            if (connectRs232[pbxIndex].ConnectThread == null)
                            {
                                try
                                {
                                    connectRs232[pbxIndex].ConnectThread = new Thread(connectRs232[pbxIndex].Connect);
                                    connectRs232[pbxIndex].ConnectThread.Name = connectRs232[pbxIndex].Index;
                                    connectRs232[pbxIndex].ConnectThread.Start();
                                }
                                catch (Exception e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source, e.StackTrace, e.Message);
                                }
                            }
                            else
                            {
                                if (connectRs232[pbxIndex].ConnectThread.ThreadState == System.Threading.ThreadState.Running)
                                {
                                    connectRs232[pbxIndex].UpdatedConnectStatusToDatabase(connectRs232[pbxIndex].Index, true);
                                }
                                else if (connectRs232[pbxIndex].ConnectThread.ThreadState == System.Threading.ThreadState.Stopped ||
                                         connectRs232[pbxIndex].ConnectThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin )
                                {
                                    connectRs232[pbxIndex].ReconnectNow = false;
                                }

                                try
                                {
                                    if (!connectRs232[pbxIndex].ReconnectNow)
                                    {
                                        try
                                        {
                                            connectRs232[pbxIndex].ConnectThread.Abort();
                                            connectRs232[pbxIndex].ConnectThread = null;

                                            System.GC.Collect(System.GC.MaxGeneration);
                                            System.GC.WaitForPendingFinalizers();
                                        }
                                        catch (ThreadStateException e)
                                        {
                                            // @LogData: log error thrown
                                            objLog.Error(e.Source, e.StackTrace, e.Message);
                                        }

                                        if (connectRs232[pbxIndex].permitReconnect == true)
                                        {
                                            connectRs232[pbxIndex].ConnectThread = new Thread(connectRs232[pbxIndex].Connect);
                                            connectRs232[pbxIndex].ConnectThread.Name = connectRs232[pbxIndex].Index;
                                            connectRs232[pbxIndex].ConnectThread.Start();
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source, e.StackTrace, e.Message);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Where the LAN worker checks for a socket, this one checks
                                // whether the port is open. A closed port gets a new Connect
                                // thread; an open port gets a database status refresh. A null
                                // RsPort throws here, and the empty catch leaves the slot
                                // unchanged.
                                if (!connectRs232[pbxIndex].RsPort.IsOpen)
                                {
                                    try
                                    {
                                        connectRs232[pbxIndex].ConnectThread = new Thread(connectRs232[pbxIndex].Connect);
                                        connectRs232[pbxIndex].ConnectThread.Name = connectRs232[pbxIndex].Index;
                                        connectRs232[pbxIndex].ConnectThread.Start();
                                    }
                                    catch (Exception e)
                                    {
                                        // @LogData: log error thrown
                                        objLog.Error(e.Source, e.StackTrace, e.Message);
                                    }
                                }
                                else
                                {
                                    if (connectRs232[pbxIndex].ConnectedStatus)
                                    {
                                        connectRs232[pbxIndex].UpdatedConnectStatusToDatabase(connectRs232[pbxIndex].Index, true);

                                    }
                                }
                            }
                            catch (NullReferenceException) { }
                        }
                    }

                	// Same single-PBX exit as the LAN worker: only the first matching entry is
                	// handled.
                	if (PBX_TO_CONNECT_INDIVIDUAL)
                	{
                		PBX_TO_CONNECT_INDIVIDUAL = false;
                		break;
                	}
                }

				// Removes serial slots whose settings are not in listRS232Info.
				Clear_RSConnections(SINGLE_CONNECT);
			}
			else
			{
				objLog.Debug("Web Server Window service", "startConnectRS232C", "688", "No RS connection to be connect.");
				Clear_RSConnections(ALL_CONNECT);
			}

            // Same self-abort rule as the LAN worker: it applies only while startConnectingRS
            // still refers to this thread.
            if (startConnectingRS == Thread.CurrentThread)
            {
                try
                {
                    startConnectingRS.Abort();
                    startConnectingRS = null;

                    System.GC.Collect(System.GC.MaxGeneration);
                    System.GC.WaitForPendingFinalizers();
                }
                catch (ThreadStateException e)
                {
                    // @LogData: log error thrown
                    objLog.Error(e.Source, e.StackTrace, e.Message);
                }
                catch (NullReferenceException) { }

                objLog.Debug("Web Server Window service", "startConnectRS232C", "696", "start connecting RS thread terminated.");
            }

			return;
		}

        /// <summary>
		/// method read pbx connection info and store in list
		/// Define variables of type CONNECT_INFO as listLANInfo and listRS232Info.
		/// Read connection info from database and store in listLANInfo, listRS232Info.
		/// </summary>
        public static void ReadConnectionInfo()
        {
            Log objLog = new Log(ConstantValue.INIPath);
            
            // The counters start at 1, so the checks below admit exactly MAX_LAN_CONNECT LAN rows
            // and MAX_RS232C_CONNECT serial rows, in query order. With 8 allowed, the ninth LAN
            // row finds the counter at 9 and is skipped.
            int maxPBXConnectLan = 1;
            int maxPBXConnectRS = 1;

			CONNECT_INFO_LAN lanInfo;
			CONNECT_INFO_RS232C rs232Info;

			System.Net.IPAddress ipVerify;

            DataSet objDataSet = new DataSet();
            SQLiteDataAdapter objDataAdapter = null;

            SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + dbConnString);

            // The lists are emptied before the read, so a failed read leaves them empty and the
            // workers then clear every slot.
            listLANInfo.Clear();
			listRS232Info.Clear();

			//read lan info
			string valueToVerify = "";
            // Rows with an empty Name are left out; every other row becomes a LAN or a serial
            // entry below.
            string selectClause = "SELECT * FROM pbx WHERE Name != \"\"";
            
            //To fill dataset with data from database.
            try
            {
                // System.Data.SQLite needs the password set before Open to read an encrypted file.
                objConnection.SetPassword(ConstantValue.casPassWord);

                objConnection.Open();

                using (objDataAdapter = new SQLiteDataAdapter(selectClause, objConnection))
                {
                    objDataSet.Clear();
                    try
                    {
                        // If Open or Fill fails, the DataSet has no "PBX" table. Tables["PBX"]
                        // then returns null, and the row count below throws the
                        // NullReferenceException caught at the end of this method.
                        objDataAdapter.Fill(objDataSet, "PBX");
                    }
                    catch (SQLiteException e)
                    {
                        // @LogData: log error thrown
                        objLog.Error(e.Source, e.StackTrace, e.Message);
                        objLog.Debug("Web Server Window service", "ReadConnectionInfo", "745", "No such tables exist.");
                    }
                }
                objConnection.Close();
            }
            catch (SQLiteException e)
            {
                objLog.Error(e.Source, e.StackTrace, e.Message);
                objLog.Debug("Web Server Window service", "ReadConnectionInfo", "912", "Fail to open database for reading connection info.");
            }
            finally
            {
                // Dispose runs whether or not Open succeeded.
                objConnection.Dispose();
            }

            try
            {
                //To read PBX info to connect according to stored settings in database.
                int pbxCount = objDataSet.Tables["PBX"].Rows.Count;

                if (pbxCount > 0)
                {
                    for (int loop = 0; loop < pbxCount; loop++)
                    {
						valueToVerify = "";
						valueToVerify = objDataSet.Tables["PBX"].Rows[loop]["ip"].ToString();

						// The ip column decides the type. Text that IPAddress.TryParse accepts
						// makes a LAN entry; anything else, an empty value included, makes a
						// serial entry.
						if (System.Net.IPAddress.TryParse(valueToVerify, out ipVerify))
						{
							//valid LAN info
							if (maxPBXConnectLan <= MAX_LAN_CONNECT)
							{
								lanInfo.PBXName = objDataSet.Tables["PBX"].Rows[loop]["Name"].ToString();
				                lanInfo.idx = objDataSet.Tables["PBX"].Rows[loop]["PBX_Number"].ToString();
				                lanInfo.ip = objDataSet.Tables["PBX"].Rows[loop]["ip"].ToString();
				                lanInfo.port = objDataSet.Tables["PBX"].Rows[loop]["Port_LAN"].ToString();
								lanInfo.passwd = objDataSet.Tables["PBX"].Rows[loop]["Password"].ToString();
								
								// lanInfo is a struct, so Add stores a copy, and reusing the local
								// for the next row leaves earlier entries unchanged.
								listLANInfo.Add(lanInfo);

								maxPBXConnectLan++;
							}
						}
						else
						{
							//valid RS232-C info
							if (maxPBXConnectRS <= MAX_RS232C_CONNECT)
							{
                                rs232Info.PBXName = objDataSet.Tables["PBX"].Rows[loop]["Name"].ToString();
                                rs232Info.idx = objDataSet.Tables["PBX"].Rows[loop]["PBX_Number"].ToString();
                                // Port_RS holds the port number, so a stored 3 gives "COM3".
                                rs232Info.comPortName = "COM" + objDataSet.Tables["PBX"].Rows[loop]["Port_RS"].ToString();

                                int num = Convert.ToInt32(objDataSet.Tables["PBX"].Rows[loop]["baud_rate"].ToString());
                                rs232Info.baudRate = Convert.ToInt32(((Baud_Rate)num).ToString().Replace("_", string.Empty));

                                // Parity is kept as the stored number and passed to ConnectRS232C
                                // unchanged.
                                rs232Info.parity = Convert.ToInt32(objDataSet.Tables["PBX"].Rows[loop]["Parity"].ToString());

                                Length length = (Length)Convert.ToInt32(objDataSet.Tables["PBX"].Rows[loop]["Length"].ToString());
                                // The data bits are the digit after the underscore, so a stored 1
                                // gives "_7Bits" and then 7.
                                rs232Info.dataBits = Convert.ToInt32(length.ToString().Substring(1, 1));

                                StopBit stopBit = (StopBit)Convert.ToInt32(objDataSet.Tables["PBX"].Rows[loop]["Stop_Bit"].ToString());
                                // For example, a stored 2 gives "_2Bits", which becomes 2, and a
                                // stored 0 gives 1. A stored 1 (1.5 stop bits) gives "_5Bits",
                                // whose SerialPort value is StopBits.OnePointFive.
                                rs232Info.stopBits = Convert.ToInt32(stopBit.ToString().Substring(1, 1));
                                if (stopBit == StopBit._5Bits)
                                    rs232Info.stopBits = (int)System.IO.Ports.StopBits.OnePointFive;

								// Every field of rs232Info has been assigned above, which the
								// compiler requires before this struct local can be used.
								listRS232Info.Add(rs232Info);

								maxPBXConnectRS++;
							}
						}
                    }
                }
                else
                {
                    //update all Valid = 0
                    objLog.Debug("Web Server Window service", "ReadConnectionInfo", "797", "No PBX connections info available.");

                    // Reached only when the query returned no named rows. Every PBX row is marked
                    // invalid and its Last_Date blanked, on a new connection because the first one
                    // has been disposed.
                    using (SQLiteConnection dbKonektion = new SQLiteConnection("Data Source=" + dbConnString))
                    {
                        using (SQLiteCommand dbKomando = dbKonektion.CreateCommand())
                        {
                            try
                            {
                                dbKonektion.SetPassword(ConstantValue.casPassWord);

                                dbKonektion.Open();

                                dbKomando.CommandText = "UPDATE PBX SET Valid ='0', Last_Date=''";
                                
                                try
                                {
                                    dbKomando.ExecuteNonQuery();
                                }
                                catch (SQLiteException e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source, e.StackTrace, e.Message);
                                }

                                dbKonektion.Close();
                            }
                            catch (SQLiteException e)
                            {
                                // @LogData: log error thrown
                                objLog.Error(e.Source, e.StackTrace, e.Message);
                                objLog.Debug("Web Server Window service", "ReadConnectionInfo", "1006", "Failed to update Valid column = 0 for all connections.");
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException e)
            {
                // @LogData: log error thrown
                objLog.Error(e.Source, e.StackTrace, e.Message);
            }

            // The DataSet is released on every path, including after the caught
            // NullReferenceException.
            objDataSet.Dispose();

		}

        /// <summary>
        /// Tears down LAN slots. SINGLE_CONNECT takes only those whose current settings are missing
        /// from listLANInfo; ALL_CONNECT takes every occupied slot. For each, the socket is closed,
        /// a Running or WaitSleepJoin Connect thread is aborted, the PBX is marked disconnected in
        /// the database and the slot is nulled.
        /// </summary>
        public static void Clear_LANConnections(int type)
        {
            Log objLog = new Log(ConstantValue.INIPath);

            switch (type)
            {
                //terminate a single LAN connection
                case SINGLE_CONNECT:
                    objLog.Debug("Web Server Window service", "Clear_LANConnections", "814", "Clear single LAN connection");

                    // This branch reads connectLan without a null check; the array exists once
                    // OnStart has built it.
                    for (int loop = 0; loop < connectLan.Length; loop++)
                    {
                        if (connectLan[loop] != null)
                        {
                            CONNECT_INFO_LAN connLancInfo = new CONNECT_INFO_LAN();
                            connLancInfo.PBXName = connectLan[loop].PBX_Name;
                            connLancInfo.idx = connectLan[loop].Index; 
                            connLancInfo.ip = connectLan[loop].IpAddress;
                            connLancInfo.port = connectLan[loop].IpPort;
                            connLancInfo.passwd = connectLan[loop].IpPassword;

                            // Contains compares the rebuilt struct field by field with each list
                            // entry. A PBX whose number, name, address, port or password no longer
                            // appears in the table is removed here.
                            if (!listLANInfo.Contains(connLancInfo))
                            {
                                try
                                {
                                    if (connectLan[loop].ClientSock != null)
                                    {
                                        // The socket is closed before the thread is aborted, so a
                                        // blocked read ends promptly. The field is cleared first,
                                        // so that read does not take the session for one the PBX
                                        // ended and ask to reconnect.
                                        Socket clientSock = connectLan[loop].ClientSock;
                                        connectLan[loop].ClientSock = null;
                                        clientSock.Close();

                                        // @LogData: log info into ca_caw.log
                                        objLog.Debug("Web Server Window service", "Clear_LANConnections", "833", "PBX " + Convert.ToString(loop + 1) + " connection cleared.");
                                    }

                                    if (connectLan[loop].ConnectThread != null)
                                    {
                                        // Threads in other states, such as Stopped, are not
                                        // aborted; their reference goes away with the slot below.
                                        if (connectLan[loop].ConnectThread.ThreadState == System.Threading.ThreadState.Running ||
                                            connectLan[loop].ConnectThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                                        {
                                            try
                                            {
                                                connectLan[loop].ConnectThread.Abort();

                                                connectLan[loop].ConnectThread = null;
                                            }
                                            catch (ThreadStateException e)
                                            {
                                                // @LogData: log error thrown
                                                objLog.Error(e.Source, e.StackTrace, e.Message);
                                            }
                                            catch (ThreadAbortException) { }
                                        }
                                    }

                                    // The disconnected status is written even when the slot had no
                                    // socket or thread.
                                    connectLan[loop].UpdatedConnectStatusToDatabase(connectLan[loop].Index, false);
                                    objLog.Debug("Web Server Window service", "Clear_LANConnections(ONE)", "1077", "PBX: " + connectLan[loop].Index + " STATUS: 0");

                                    connectLan[loop] = null;
                                }
                                catch (NullReferenceException e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source, e.StackTrace, e.Message);
                                }
                            }
                        }
                    }
                    break;

                //terminate all LAN connection
                case ALL_CONNECT:
                    objLog.Debug("Web Server Window service", "Clear_LANConnections", "849", "Clear all LAN connection");

                    // This branch tolerates a null array, for example when a stop request arrives
                    // before OnStart has built the slots.
                    if (connectLan != null)
                    for (int loop = 0; loop < connectLan.Length; loop++)
                    {
                        if (connectLan[loop] != null)
                        {
                            try
                            {
                                if (connectLan[loop].ClientSock != null)
                                {
                                    // Cleared before the close, as in the single clear above.
                                    Socket clientSock = connectLan[loop].ClientSock;
                                    connectLan[loop].ClientSock = null;
                                    clientSock.Close();
                                }

                                if (connectLan[loop].ConnectThread != null)
                                {
                                    if (connectLan[loop].ConnectThread.ThreadState == System.Threading.ThreadState.Running ||
                                        connectLan[loop].ConnectThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                                    {
                                        try
                                        {
                                            connectLan[loop].ConnectThread.Abort();

                                            connectLan[loop].ConnectThread = null;
                                        }
                                        catch (ThreadStateException e) 
                                        {
                                            // @LogData: log error thrown
                                            objLog.Error(e.Source, e.StackTrace, e.Message);
                                        }
                                        catch (ThreadAbortException) { }
                                    }
                                }

                                connectLan[loop].UpdatedConnectStatusToDatabase(connectLan[loop].Index, false);
                                objLog.Debug("Web Server Window service", "Clear_LANConnections(ALL)", "1129", "PBX: " + connectLan[loop].Index + " STATUS: 0");

                                connectLan[loop] = null;
                            }
                            catch (NullReferenceException e)
                            {
                                // @LogData: log error thrown
                                objLog.Error(e.Source, e.StackTrace, e.Message);
                            }
                        }
                    }

                    // @LogData: log info into ca_caw.log
                    objLog.Debug("Web Server Window service", "Clear_LANConnections", "876", "All LAN connections have been cleared.");
                    break;
            }

            // Forces a full collection after connection objects are dropped, in both modes.
            System.GC.Collect(System.GC.MaxGeneration);
            System.GC.WaitForPendingFinalizers();

            return;
        }

        /// <summary>
        /// Serial counterpart of Clear_LANConnections with the same two modes. It closes the
        /// SerialPort instead of a socket.
        /// </summary>
        public static void Clear_RSConnections(int type)
        {
            Log objLog = new Log(ConstantValue.INIPath);

			switch (type)
			{
				//terminate single serial port connection
				case SINGLE_CONNECT:
					objLog.Debug("Web Server Window service", "Clear_RSConnections", "894", "Clear single RS232-C connection");

					for (int loop = 0; loop < connectRs232.Length; loop++)
					{
						if (connectRs232[loop] != null)
						{
							CONNECT_INFO_RS232C connRS232cInfo = new CONNECT_INFO_RS232C();
							connRS232cInfo.PBXName = connectRs232[loop].PBX_Name;
							connRS232cInfo.idx = connectRs232[loop].Index; 
							connRS232cInfo.comPortName = connectRs232[loop].SerialPortName;
							connRS232cInfo.baudRate = connectRs232[loop].BaudRate;
							connRS232cInfo.parity = connectRs232[loop].ParityBit;
							connRS232cInfo.dataBits = connectRs232[loop].DataBit;
							connRS232cInfo.stopBits = connectRs232[loop].StopBit;

							// The same value comparison as in the LAN clear, over number, name,
							// port name, rate, parity, data bits and stop bits.
							if (!listRS232Info.Contains(connRS232cInfo))
							{
								try
								{
									if (connectRs232[loop].RsPort != null)
									{
										// The port is closed first and its field nulled
										// afterwards, and the log line names the zero-based slot.
										// The LAN clear logs slot plus 1.
										connectRs232[loop].RsPort.Close();

										// @LogData: log info into ca_caw.log
										objLog.Debug("Web Server Window service", "Clear_RSConnections", "915", "PBX " + loop + " connection cleared.");

										connectRs232[loop].RsPort = null;
									}

									if (connectRs232[loop].ConnectThread != null)
									{
										if (connectRs232[loop].ConnectThread.ThreadState == System.Threading.ThreadState.Running||
											connectRs232[loop].ConnectThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
										{
											try
											{
												connectRs232[loop].ConnectThread.Abort();

												connectRs232[loop].ConnectThread = null;
											}
											catch (ThreadStateException e)
											{
											    // @LogData: log error thrown
											    objLog.Error(e.Source, e.StackTrace, e.Message);
											}
											catch (ThreadAbortException) { }
										}
									}

                                    // As in the LAN clear, the disconnected status is written
                                    // whether or not a port or thread existed.
                                    connectRs232[loop].UpdatedConnectStatusToDatabase(connectRs232[loop].Index, false);

									connectRs232[loop] = null;
								}
								catch (NullReferenceException) { }
							}
						}
					}
					break;

				//terminate all serial port connection
				case ALL_CONNECT:
					objLog.Debug("Web Server Window service", "Clear_RSConnections", "931", "Clear all RS232-C connection");

					if (connectRs232 != null)
                    for (int loop = 0; loop < connectRs232.Length; loop++)
                    {
                        if (connectRs232[loop] != null)
                        {
                            try
                            {
                                // Same order as the single branch: close the port, abort a running
                                // or waiting thread, write the status, then null the slot.
                                if (connectRs232[loop].RsPort != null)
                                {
                                    connectRs232[loop].RsPort.Close();

                                    connectRs232[loop].RsPort = null;
                                }

                                if (connectRs232[loop].ConnectThread != null)
                                {
                                    if (connectRs232[loop].ConnectThread.ThreadState == System.Threading.ThreadState.Running||
										connectRs232[loop].ConnectThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                                    {
                                        try
                                        {
                                            connectRs232[loop].ConnectThread.Abort();

                                            connectRs232[loop].ConnectThread = null;
                                        }
                                        catch (ThreadStateException e) 
                                        {
                                            // @LogData: log error thrown
                                            objLog.Error(e.Source, e.StackTrace, e.Message);
                                        }
                                        catch (ThreadAbortException) { }
                                    }
                                }

                                connectRs232[loop].UpdatedConnectStatusToDatabase(connectRs232[loop].Index, false);

                                connectRs232[loop] = null;
                            }
                            catch (NullReferenceException e)
                            {
                                // @LogData: log error thrown
                                objLog.Error(e.Source, e.StackTrace, e.Message);
                            }
                        }
                    }

					// @LogData: log info into ca_caw.log
					objLog.Debug("Web Server Window service", "Clear_RSConnections", "957", "All RS232-C connection have been cleared.");
					break;
			}

			// Forces a full collection after the dropped serial objects, in both modes.
			System.GC.Collect(System.GC.MaxGeneration);
			System.GC.WaitForPendingFinalizers();

			return;
		}

		/// <summary>
		/// Compares one live LAN connection with the list entries that have the same PBX_Number. If
		/// the address, port, password or name differs, it disconnects the object and loads the new
		/// settings into the same object, which stays in its slot; reconnecting is left to the
		/// calling worker.
		/// </summary>
		public static void IsConnectionChanged(ref ConnectLAN connectLan)
		{
			Log objLog = new Log(ConstantValue.INIPath);

			objLog.Debug("Web Server Window service", "IsConnectionChanged", "972", "Checking change in LAN connection info.");
				
			// With an empty list nothing is compared.
			if (listLANInfo.Count > 0)
			{
				try
				{
					string pbxName = connectLan.PBX_Name;
					string pbxIndex = connectLan.Index;
					string pbxAddress = connectLan.IpAddress;
					string pbxPort = connectLan.IpPort;
					string pbxPassword = connectLan.IpPassword;

					for (int loop = 0; loop < listLANInfo.Count; loop++)
					{
						// Entries are matched by number text. The loop stops at the first matching
						// entry whose settings differ; an entry with identical settings changes
						// nothing.
						if (listLANInfo[loop].idx.CompareTo(pbxIndex) == 0)
						{
							if (listLANInfo[loop].ip.CompareTo(pbxAddress) != 0 ||
								listLANInfo[loop].port.CompareTo(pbxPort) != 0 ||
								listLANInfo[loop].passwd.CompareTo(pbxPassword) != 0 ||
								listLANInfo[loop].PBXName.CompareTo(pbxName) != 0)
							{
								// @LogData: log info into ca_caw.log
								objLog.Debug("Web Server Window service", "IsConnectionChanged", "994", "Connection info for PBX " + Convert.ToString(loop + 1) + "have been changed.");
									
								// The log line above names the list position plus 1, which need
								// not equal the PBX_Number. Disconnect runs before the new
								// settings are stored.
								connectLan.Disconnect();

								try
								{
                                    // Passes false as the second argument, as when startConnectLAN
                                    // first created the slot.
                                    connectLan.SetConnectionInfo(listLANInfo[loop].PBXName,
										false,
										listLANInfo[loop].ip,
										listLANInfo[loop].port,
										listLANInfo[loop].passwd);
								}
								catch (NullReferenceException e)
                                {
                                    // @LogData: log error thrown
                                    objLog.Error(e.Source + "CallAccountingSystemWinService - Ln1138", e.StackTrace, e.Message);
								}

								break;
							}
						}
					}
				}
				catch (NullReferenceException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
			}

			return;
		}

		/// <summary>
		/// Same as the LAN version, comparing port name, baud rate, parity, data bits, stop bits
		/// and name.
		/// </summary>
		public static void IsConnectionChanged(ref ConnectRS232C connectRS)
		{
			Log objLog = new Log(ConstantValue.INIPath);

			objLog.Debug("Web Server Window service", "IsConnectionChanged", "1014", "Checking change in RS232-C connection info.");
				
			if (listRS232Info.Count > 0)
			{
				try
				{
					string pbxName = connectRS.PBX_Name;
					string pbxIndex = connectRS.Index; 
					string pbxComPortName = connectRS.SerialPortName;
					int pbxBaudRate = connectRS.BaudRate;
					int pbxDataBit = connectRS.DataBit;
					int pbxParityBit = connectRS.ParityBit;
					int pbxStopBit = connectRS.StopBit;

					for (int loop = 0; loop < listRS232Info.Count; loop++)
					{
						// Matching is by number text, as in the LAN version. The integer settings
						// use Int32.CompareTo, which returns 0 only for equal values.
						if (listRS232Info[loop].idx.CompareTo(pbxIndex) == 0)
						{
							if (listRS232Info[loop].comPortName.CompareTo(pbxComPortName) != 0 ||
								listRS232Info[loop].baudRate.CompareTo(pbxBaudRate) != 0 ||
								listRS232Info[loop].parity.CompareTo(pbxParityBit) != 0 ||
								listRS232Info[loop].dataBits.CompareTo(pbxDataBit) != 0 ||
								listRS232Info[loop].stopBits.CompareTo(pbxStopBit) != 0 ||
								listRS232Info[loop].PBXName.CompareTo(pbxName) != 0)
							{
								// @LogData: log info into ca_caw.log
								objLog.Debug("Web Server Window service", "IsConnectionChanged", "1035", "Connection info for PBX " + loop + "have been changed.");

								// This log line gives the zero-based list position. Unlike the LAN
								// version, a NullReferenceException from SetConnectionInfo goes to
								// the outer catch and ends the loop.
								connectRS.Disconnect();

								connectRS.SetConnectionInfo(listRS232Info[loop].PBXName,
									false,
									listRS232Info[loop].comPortName,
									listRS232Info[loop].baudRate,
									listRS232Info[loop].parity,
									listRS232Info[loop].dataBits,
									listRS232Info[loop].stopBits);

								break;
							}
						}
					}
				}
				catch (NullReferenceException e)
				{
					// @LogData: log error thrown
					objLog.Error(e.Source, e.StackTrace, e.Message);
				}
			}

			return;
		}

        #region class constructors

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components only when called through Dispose(), then lets
            // ServiceBase release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            return;
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "CACallAccountWebServer";
            return;
        }

        #endregion

        #endregion class constructors
    }
}
