/*
 * Opens a serial link to a PBX, reads call records from it line by line and stores each line in an
 * SQLite table. SetConnectionInfo stores the port settings. Connect builds a SerialPort from them
 * and retries until both DSR and CTS are held, then wires DataReceived to WaitForData and
 * PinChanged to RsPort_PinChanged. Those two handlers run on the port's event threads. When they
 * see both line signals drop they call Disconnect, which closes and drops the port, and then call
 * CallAccountingSystemWinService.ProcessRequest(0) unless ConnectedStatus is set or a Connect loop
 * is running. WaitForData writes each line either as parsed fields or as a raw error row, then
 * trims the table when it grows past MAX_SMDR_DATA, holding a lock shared by every instance while
 * it does so.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace CallAccountingSystem
{
    /// <summary>
    /// Contain every properties and method use to connect to PBX via RS-232C protocol.
    /// </summary>
    public class ConnectRS232C : Connection
    {
        #region Properties

        /// <summary>
        /// The open port, or null when none exists. Disconnect sets it to null and Connect creates
        /// a new one only while it is null, so each reconnection gets a fresh SerialPort built with
        /// the stored settings. WaitForData and the pin handler read it from serial event threads
        /// while Disconnect may clear it.
        /// </summary>
        public SerialPort rsPort;
        public SerialPort RsPort
        {
            get
            {
                return rsPort;
            }
            set
            {
                rsPort = value;
            }
        }

        /// <summary>
        /// Passed unchanged to the SerialPort constructor. A null or empty name makes the
        /// constructor throw an ArgumentException, while a name with no device behind it fails at
        /// Open with an IOException.
        /// </summary>
        public string serialPortName;
        public string SerialPortName
        {
            get
            {
                return serialPortName;
            }
            set
            {
                serialPortName = value;
            }
        }

        /// <summary>
        /// Passed to the SerialPort constructor; zero or less makes it throw
        /// ArgumentOutOfRangeException, which the unlimited retry loop catches as an
        /// ArgumentException.
        /// </summary>
        public int baudRate;
        public int BaudRate
        {
            get
            {
                return baudRate;
            }
            set
            {
                baudRate = value;
            }
        }

        /// <summary>
        /// Cast straight to System.IO.Ports.Parity in Connect, so it holds the enum's number: 0
        /// None, 1 Odd, 2 Even, 3 Mark, 4 Space. Any other value is rejected by the constructor.
        /// </summary>
        public int parityBit;
        public int ParityBit
        {
            get
            {
                return parityBit;
            }
            set
            {
                parityBit = value;
            }
        }

        /// <summary>
        /// SerialPort accepts only 5 to 8 data bits; other values are rejected when Connect builds
        /// the port.
        /// </summary>
        public int dataBit;
        public int DataBit
        {
            get
            {
                return dataBit;
            }
            set
            {
                dataBit = value;
            }
        }

        /// <summary>
        /// Cast to StopBits in Connect; 0, which is StopBits.None, is rejected by SerialPort with
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int stopBit;
        public int StopBit
        {
            get
            {
                return stopBit;
            }
            set
            {
                stopBit = value;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Sets RS-232C connection info.
        /// </summary>
        /// <param name="pbxName">PBX Name</param>
        /// <param name="connected">connection is connected or not</param>
        /// <param name="portName">serial port name</param>
        /// <param name="rate">baud rate</param>
        /// <param name="parity">parity bit</param>
        /// <param name="dtBit">data bit</param>
        /// <param name="stBit">stop bit</param>
        public void SetConnectionInfo(string pbxName, bool connected, string portName,
            int rate, int parity, int dtBit, int stBit)
        {
            // Only stores values and does not touch an existing RsPort. New settings take effect
            // at the next Connect after Disconnect has cleared the port.
            PBX_Name = pbxName;
            ConnectedStatus = connected;
            SerialPortName = portName;
            BaudRate = rate;
            ParityBit = parity;
            DataBit = dtBit;

            // Stored as read (1, 2 or 3 are the StopBits values), so the connection still matches
            // its listRS232Info entry in Clear_RSConnections.
            StopBit = stBit;

            objLog.Debug(ConstantValue.serviceName, "SetConnectionInfo", "323", "Set RS232-C connection info for PBX Name : " + pbxName);
        }

        /// <summary>
        /// Per-instance logger built from the service's INI path; every log call in this class goes
        /// through it.
        /// </summary>
        Log objLog = new Log(ConstantValue.INIPath);

        /// <summary>
        /// One parser per connection, reused for every line WaitForData stores. Each ProcessSMDR
        /// call refills the values that are then copied into the insert parameters.
        /// </summary>
        ManipulateSMDR objManipulate = new ManipulateSMDR();

        /// <summary>
        /// Connects to PBX via RS-232C protocol.
        /// </summary>
        public void Connect()
        {
            // MAX_TIMES_RECONNECT_RS232C picks the mode. 0 loops until a connection succeeds. Any
            // other value N runs attempts 0 through N, so N + 1 tries: for N = 2 that is tries 0,
            // 1 and 2, with a GUI disconnect message after the third failure. A negative N runs no
            // attempt at all. Each failure sleeps MAX_INTERVAL_RECONNECT_RS232C before the next
            // try.
            objLog.Debug(ConstantValue.serviceName, "Connect", "331", "Start connecting to PBX via RS232-C");
            //Connect to SMDR source with unlimited retry attempts.
            if (CallAccountingSystemWinService.MAX_TIMES_RECONNECT_RS232C == 0)
            {
                while (true)
                {
                    objLog.Debug(ConstantValue.serviceName, "Connect", "338", "Re-connecting to PBX via RS232-C, attempt number is unlimited.");
                    // ReconnectNow stays true for the whole loop and is cleared only after it
                    // ends. The pin and data handlers check it, so they do not call
                    // ProcessRequest(0) while this loop is still trying.
                    ReconnectNow = true;
                    try
                    {
                        // A port left over from a failed Open, for example when access was
                        // refused, is reused; one removed by Disconnect is rebuilt from the stored
                        // settings.
                        if (RsPort == null)
                        {
                            // A bad baud rate, parity, data bit count, stop bit value or port name
                            // makes this constructor throw an ArgumentException or a subclass of
                            // it. That is caught below with a wait and another try, and RsPort
                            // stays null.
                            RsPort = new SerialPort(SerialPortName, BaudRate, (Parity)ParityBit, DataBit, (StopBits)StopBit);
                        }

                        if (RsPort != null)
                        {
                            // Open throws IOException when the named port does not exist and
                            // UnauthorizedAccessException when it is already in use; both are
                            // handled below.
                            RsPort.Open();
                            // An open port is not enough: the other end must also hold both DSR
                            // and CTS. If either is low, the thrown IOException sends this attempt
                            // through the same catch as a failed Open, which closes and drops the
                            // port.
                            if ((RsPort.DsrHolding == true) && (RsPort.CtsHolding == true))
                            {
                                // DTR and RTS are raised only once both of the peer's lines have
                                // been seen held.
                                RsPort.DtrEnable = true;
                                RsPort.RtsEnable = true;

                                // Handlers are attached only on success. A failed attempt either
                                // drops the port through Disconnect or never reached this point,
                                // so each SerialPort gets one subscription of each handler. Both
                                // handlers fire on threads owned by the port, not on this loop's
                                // thread.
                                RsPort.DataReceived += new SerialDataReceivedEventHandler(WaitForData);

                                RsPort.PinChanged += new SerialPinChangedEventHandler(RsPort_PinChanged);

                                // Records the connected state for this connection's Index before
                                // leaving the loop.
                                UpdatedConnectStatusToDatabase(Index, true);
                                objLog.Debug(ConstantValue.serviceName, "Connect", "359", "Connected to PBX via RS232-C");
                                break;
                            }
                            else
                            {
                                throw new System.IO.IOException();
                            }
                        }
                    }
                    catch (System.IO.IOException ioex)
                    {
                        objLog.Error(ioex.Source, ioex.StackTrace, ioex.Message);
                        // Disconnect closes the half-opened port and sets RsPort to null, so the
                        // next try builds a new SerialPort.
                        if (RsPort != null)
                        {
                            Disconnect();
                        }
                        Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_RS232C);
                    }
                    catch (ArgumentException argex)
                    {
                        // No Disconnect here: when the constructor threw, RsPort is still null and
                        // the next pass simply builds it again.
                        objLog.Error(argex.Source, argex.StackTrace, argex.Message);
                        Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_RS232C);
                    }
                    catch (UnauthorizedAccessException unauthEx)
                    {
                        // The port is held by another program: it is tried again after the wait.
                        objLog.Error(unauthEx.Source, unauthEx.StackTrace, unauthEx.Message);
                        Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_RS232C);
                    }
                }
            }
            //Connect to SMDR source with retry attempt.
            else
            {
                for (int i = 0; i <= CallAccountingSystemWinService.MAX_TIMES_RECONNECT_RS232C; i++)
                {
                    objLog.Debug(ConstantValue.serviceName, "Connect", "391", "Re-connecting to PBX via RS232-C, attempt number is " + i.ToString());

                    ReconnectNow = true;
                    try
                    {
                        // Same open-and-check sequence as the unlimited loop; only the failure
                        // accounting differs.
                        if (RsPort == null)
                        {
                            RsPort = new SerialPort(SerialPortName, BaudRate, (Parity)ParityBit, DataBit, (StopBits)StopBit);
                        }

                        if (RsPort != null)
                        {
                            RsPort.Open();
                            if ((RsPort.DsrHolding == true) && (RsPort.CtsHolding == true))
                            {
                                RsPort.DtrEnable = true;
                                RsPort.RtsEnable = true;

                                RsPort.DataReceived += new SerialDataReceivedEventHandler(WaitForData);

                                RsPort.PinChanged += new SerialPinChangedEventHandler(RsPort_PinChanged);

                                UpdatedConnectStatusToDatabase(Index, true);
                                objLog.Debug(ConstantValue.serviceName, "Connect", "412", "Connected to PBX via RS232-C");
                                // permitReconnect records whether this bounded run ended in
                                // success (true) or ran out of attempts (false).
                                permitReconnect = true;
                                break;
                            }
                            else
                            {
                                throw new System.IO.IOException();
                            }
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        // Only the last attempt, where i equals the limit, reports the loss to the
                        // GUI client as disconnectStatus^Index followed by ConstantValue.delimiter
                        // and clears permitReconnect. Earlier failures just wait and retry.
                        if (i == CallAccountingSystemWinService.MAX_TIMES_RECONNECT_RS232C)
                        {
                            CallAccountingSystemWinService.objListener.SendMessageToClient(ConstantValue.disconnectStatus + "^"
                                + Index + ConstantValue.delimiter);
                            objLog.Debug(ConstantValue.serviceName, "Connect", "428", "Fail to reconnect via RS232-C");
                            objLog.Debug(ConstantValue.serviceName, "Connect", "429", "Send message :\"" + ConstantValue.disconnectStatus
                                + "^" + Index + "\\r\\n\" to Server GUI");
                            permitReconnect = false;
                        }
                        if (RsPort != null)
                        {
                            Disconnect();
                        }
                        Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_RS232C);
                    }
                    catch (UnauthorizedAccessException unauthEx)
                    {
                        // A port held by another program counts as a failed attempt, as above.
                        objLog.Error(unauthEx.Source, unauthEx.StackTrace, unauthEx.Message);
                        // Unlike the IOException path, the port is not disconnected, so the next
                        // try reopens the same SerialPort object.
                        if (i == CallAccountingSystemWinService.MAX_TIMES_RECONNECT_RS232C)
                        {
                            CallAccountingSystemWinService.objListener.SendMessageToClient(ConstantValue.disconnectStatus + "^"
                                + Index + ConstantValue.delimiter);
                            permitReconnect = false;
                        }
                        Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_RS232C);
                    }
                }
            }
            // Reached after success or after every attempt failed. Clearing ReconnectNow lets the
            // event handlers call ProcessRequest(0) again.
            ReconnectNow = false;
        }

        /// <summary>
        /// Disconnects RS-232C connection.
        /// </summary>
        public void Disconnect()
        {
            // Works when no port exists or when it is already closed. Close is attempted only on
            // an open port, an IOException from it is logged rather than thrown, and the port is
            // then dropped and its stored status set to false.
            if (RsPort != null)
            {
                if (RsPort.IsOpen)
                {
                    try
                    {
                        RsPort.Close();
                        objLog.Debug(ConstantValue.serviceName, "Disconnect", "463", "Disconnect RS232-C connection.");
                    }
                    catch (System.IO.IOException ioex)
                    {
                        objLog.Error(ioex.Source, ioex.StackTrace, ioex.Message);
                    }
                }
                // Dropping the reference is what makes Connect build a new SerialPort, and it is
                // also why WaitForData works on a local copy.
                RsPort = null;

                UpdatedConnectStatusToDatabase(Index, false);
            }

            // The full collection and the wait for finalizers run on every call, even when there
            // was no port to close.
            System.GC.Collect(System.GC.MaxGeneration);
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// An event that fires when any PIN state is changed.
        /// </summary>
        /// <param name="sender">The caller object references to this callback event.</param>
        /// <param name="e">Event arguments referenced to the callee</param>
        /// <remarks>
        /// "pin changed" could be occured when 
        /// 1) serial cable is removed.
        /// 2) serial cable is plugged in.
        /// 3) PBX turning on.
        /// </remarks>
        public void RsPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {            
            // Acts only when CTS and DSR are both low; a change that leaves either one held is
            // ignored.
            if (RsPort != null)
            {
                if ((RsPort.CtsHolding == false) && (RsPort.DsrHolding == false))
                {
                    Disconnect();
                    // ProcessRequest(0) is called only when ConnectedStatus is false and no
                    // Connect loop is running; otherwise the port is just closed and dropped.
                    if (ConnectedStatus == false && ReconnectNow == false)
                    {
                        CallAccountingSystemWinService.ProcessRequest(0);
                        objLog.Debug(ConstantValue.serviceName, "RsPort_PinChanged", "495", "RS232C cable is unplugged. Reconnection starts.");
                        return;
                    }
                }
            }            
        }

        /// <summary>
        /// Static, so the database section of WaitForData handles one line at a time across every
        /// ConnectRS232C instance, not only per port.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// Receives SMDR via RS-232C protocol.
        /// This function called from "RSPort_DataReceived" delegate.
        /// </summary>
        /// <param name="sender">The caller object references to this callback event.</param>
        /// <param name="e">Event arguments referenced to the callee</param>
        /// <remarks>
        /// "data received" could be occured when
        /// 1) serial cable is removed.
        /// 2) serial cable is plugged in.
        /// We need to disconnect and start reconnection process everytime "SMDR" is not found.      
        /// </remarks>
        public void WaitForData(object sender, SerialDataReceivedEventArgs e)
        {
            // Each DataReceived event pauses one second on the port's event thread before any
            // check or read.
            Thread.Sleep(1000);

            // A pin event on another thread may set RsPort to null at any time, so this handler
            // keeps its own reference; a port closed meanwhile throws InvalidOperationException.
            SerialPort port = RsPort;
            // Null means Disconnect has already run, so there is nothing to read.
            if (port == null)
            {
                return;
            }

            try
            {
                // Same both-lines-low test as the pin handler. If the condition after Disconnect
                // fails, the method does not return and goes on to ReadLine on the now closed
                // port, which ends in the InvalidOperationException branch of the read.
                if ((port.CtsHolding == false) && (port.DsrHolding == false))
                {
                    Disconnect();
                    if (ConnectedStatus == false && ReconnectNow == false)
                    {
                        CallAccountingSystemWinService.ProcessRequest(0);
                        objLog.Debug(ConstantValue.serviceName, "WaitForData", "530", "RS232C cable is unplugged or no power input. Reconnection starts.");
                        return;
                    }
                }
            }
            catch (InvalidOperationException invalid)
            {
                // A port closed between taking the copy and checking its lines ends the handler
                // here without reading.
                objLog.Error(invalid.Source, invalid.StackTrace, invalid.Message);
                return;
            }
            catch (System.IO.IOException ioex)
            {
                // An IOException while reading the line states is handled like lost signals: the
                // port is closed and dropped, and ProcessRequest(0) may be called.
                objLog.Error(ioex.Source, ioex.StackTrace, ioex.Message);
                Disconnect();
                if (ConnectedStatus == false && ReconnectNow == false)
                {
                    CallAccountingSystemWinService.ProcessRequest(0);
                }
                return;
            }

            //Pass data to method that can dummp the data out
            string srxMessage = "";
            try
            {
                // ReadLine blocks until the port's NewLine text arrives or its ReadTimeout runs
                // out; the returned text leaves out the NewLine itself.
                srxMessage = port.ReadLine();
            }
            catch (System.IO.IOException ioex)
            {
                // An I/O error leaves srxMessage empty, so control falls to the final branch,
                // which disconnects if RsPort is still set.
                objLog.Error(ioex.Source, ioex.StackTrace, ioex.Message);
            }
            catch (InvalidOperationException invnex)
            {
                // A closed port lands here, including one closed by Disconnect in the check above.
                // The GUI client is told disconnectStatus^Index, the port is dropped if still set,
                // and srxMessage stays empty, so nothing is stored.
                objLog.Error(invnex.Source, invnex.StackTrace, invnex.Message);
                objLog.Debug(ConstantValue.serviceName, "WaitForData", "564", "Send message :\"" + ConstantValue.disconnectStatus + "^" + Index + "\\r\\n\" to Server GUI");
                CallAccountingSystemWinService.objListener.SendMessageToClient(ConstantValue.disconnectStatus + "^" + Index + ConstantValue.delimiter);
                if (RsPort != null)
                {
                    Disconnect();
                }
            }
            catch (TimeoutException tme)
            {
                // Possible only when a ReadTimeout is set on the port; it is handled the same way
                // as a closed port.
                objLog.Error(tme.Source, tme.StackTrace, tme.Message);
                objLog.Debug(ConstantValue.serviceName, "WaitForData", "574", "Send message :\"" + ConstantValue.disconnectStatus + "^" + Index + "\\r\\n\" to Server GUI");
                CallAccountingSystemWinService.objListener.SendMessageToClient(ConstantValue.disconnectStatus + "^" + Index + ConstantValue.delimiter);
                if (RsPort != null)
                {
                    Disconnect();
                }
            }

            // Only a non-empty line reaches the database.
            if (srxMessage.Length > 0)
            {
                // The lock is taken before the try, so the finally releases only a lock that is
                // held.
                Monitor.Enter(locker);
                try
                {
                    objLog.Debug(ConstantValue.serviceName, "WaitForData", "588", "RS232-C Start writing SMDR to database.");
                    using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + CallAccountingSystemWinService.dbConnString))
                    {
                        try
                        {
                            // With System.Data.SQLite, SetPassword has to come before Open for the
                            // database to be opened with that password.
                            conn.SetPassword(ConstantValue.casPassWord);
                            conn.Open();
                            // One serializable transaction covers the single insert for this line.
                            // It is committed below whether or not the insert worked.
                            System.Data.SQLite.SQLiteTransaction myTransaction = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);

                            // Both branches below bind the same 24 named parameters, so a column
                            // added here needs a parameter in each branch.
                            string sql4 = "INSERT INTO smdr ";
                            sql4 += "(SortDateTime,Manipulated, Receive_Date, Error, Raw_Data, PBX_Name, Section, Contact_Name, Time, Date, Call_Type, Datetime, Ext, ";
                            sql4 += "CO, Dial_number, Ring, Duration, ACC_code, CD, Call_charges, PBX_Number, Phone_Number, Phone_Name, Auto_Saved) ";
                            sql4 += "VALUES (@sortDateTime,@manipulated, @received_Date, @error, @rawData, @pbxName, @section, @contactName, @time, @date, @callType, @dateTime, @ext, ";
                            sql4 += "@co, @dialNum, @ring, @duration, @accCode, @cd, @callCharges, @pbxNumber, @phoneNumber, @phoneName, @autoSaved) ";

                            System.Data.SQLite.SQLiteCommand insertCmd = new System.Data.SQLite.SQLiteCommand(sql4, conn, myTransaction);

                            // Trailing delimiters are removed before parsing and before the raw
                            // text is stored. TrimEnd strips any run of delimiter1's characters
                            // from the end, while the second case removes every occurrence of
                            // delimiter anywhere in the line.
                            if (srxMessage.EndsWith(ConstantValue.delimiter1))
                            {
                                srxMessage = srxMessage.TrimEnd(ConstantValue.delimiter1.ToCharArray());
                            }
                            else if (srxMessage.EndsWith(ConstantValue.delimiter))
                            {
                                srxMessage = srxMessage.Replace(ConstantValue.delimiter, string.Empty);
                            }
                            #region check for valid SMDR format
                            // Four kinds of lines are kept as raw error rows instead of being
                            // parsed: form-feed lines with or without "Cost", lines with 80
                            // hyphens in a row, and lines containing a fixed command string. Any
                            // other line goes to ProcessSMDR.
                            bool validSMDR = true;

                            System.Text.RegularExpressions.Match costMatch =
                                System.Text.RegularExpressions.Regex.Match(srxMessage,
                                                                        "Cost",
                                                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            System.Text.RegularExpressions.Match huasungFormatMatch =
                                System.Text.RegularExpressions.Regex.Match(srxMessage,
                                                                        "-{80}",
                                                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            // A line starting with a form feed is never parsed. Whether it also
                            // contains "Cost", in any case, only decides the static IsSMDRTypeA
                            // flag, which keeps its value for later lines and for every instance.
                            // The other two tests are reached only when the line does not start
                            // with a form feed.
                            if (costMatch.Success == false && srxMessage.StartsWith("\f"))
                            {
                                ManipulateSMDR.IsSMDRTypeA = true;
                                validSMDR = false;
                            }
                            else if (costMatch.Success == true && srxMessage.StartsWith("\f"))
                            {
                                ManipulateSMDR.IsSMDRTypeA = false;
                                validSMDR = false;
                            }
                            else if (huasungFormatMatch.Success == true)
                            {
                                // Example: a line of exactly 80 hyphens, or a longer line
                                // containing such a run, matches here.
                                validSMDR = false;
                            }
                            else if (srxMessage.IndexOf("AT&F0Q0E0V1S0=1X0&D0") != -1)
                            {
                                validSMDR = false;
                            }
                            if (validSMDR == true)
                            {

                                // Index must convert to Int32. A FormatException here is not among
                                // the caught types, so it leaves the handler once the finally has
                                // released the lock.
                                objManipulate.PBX_Name = PBX_Name;
                                objManipulate.PBX_Number = Convert.ToInt32(Index);
                                // ProcessSMDR fills the parser fields read by the bindings that
                                // follow, so it has to run first.
                                objManipulate.ProcessSMDR(srxMessage); //Set common valriables
                                insertCmd.Parameters.Add("@manipulated", System.Data.DbType.Int32).Value = objManipulate.Manipulated;
                                insertCmd.Parameters.Add("@received_Date", System.Data.DbType.String).Value = objManipulate.ReceivedDate;
                                insertCmd.Parameters.Add("@error", System.Data.DbType.Int32).Value = objManipulate.Error;
                                insertCmd.Parameters.Add("@rawData", System.Data.DbType.String).Value = objManipulate.Raw_Data;
                                // The PBX name and PBX number come from this connection, not from
                                // the parser.
                                insertCmd.Parameters.Add("@pbxName", System.Data.DbType.String).Value = PBX_Name;
                                insertCmd.Parameters.Add("@section", System.Data.DbType.String).Value = objManipulate.Section;
                                insertCmd.Parameters.Add("@contactName", System.Data.DbType.String).Value = objManipulate.Contact_Name;
                                insertCmd.Parameters.Add("@time", System.Data.DbType.String).Value = objManipulate.Time;
                                insertCmd.Parameters.Add("@date", System.Data.DbType.String).Value = objManipulate.Date;
                                insertCmd.Parameters.Add("@callType", System.Data.DbType.Int32).Value = objManipulate.Call_Type;
                                insertCmd.Parameters.Add("@dateTime", System.Data.DbType.String).Value = objManipulate.Date_Time;
                                insertCmd.Parameters.Add("@ext", System.Data.DbType.String).Value = objManipulate.Ext;
                                insertCmd.Parameters.Add("@co", System.Data.DbType.String).Value = objManipulate.CO;
                                insertCmd.Parameters.Add("@dialNum", System.Data.DbType.String).Value = objManipulate.Dial_Number;
                                insertCmd.Parameters.Add("@ring", System.Data.DbType.String).Value = objManipulate.Ring;
                                insertCmd.Parameters.Add("@duration", System.Data.DbType.String).Value = objManipulate.Duration;
                                insertCmd.Parameters.Add("@accCode", System.Data.DbType.String).Value = objManipulate.ACC_Code;
                                insertCmd.Parameters.Add("@cd", System.Data.DbType.String).Value = objManipulate.CD;
                                insertCmd.Parameters.Add("@callCharges", System.Data.DbType.Double).Value = objManipulate.Call_Charges;
                                insertCmd.Parameters.Add("@pbxNumber", System.Data.DbType.String).Value = Index;
                                insertCmd.Parameters.Add("@phoneNumber", System.Data.DbType.String).Value = objManipulate.Phone_Number;
                                insertCmd.Parameters.Add("@phoneName", System.Data.DbType.String).Value = objManipulate.Phone_Name;
                                insertCmd.Parameters.Add("@autoSaved", System.Data.DbType.Int32).Value = objManipulate.Auto_Saved;
                                insertCmd.Parameters.Add("@sortDateTime", System.Data.DbType.String).Value = objManipulate.SortDateTime;

                                //Write data to database
                                try
                                {
                                    // A failed insert is only logged; the method still goes on to
                                    // the emergency check and the commit.
                                    insertCmd.ExecuteNonQuery();
                                }
                                catch (System.Data.SQLite.SQLiteException sqlex)
                                {
                                    objLog.Error(sqlex.Source, sqlex.StackTrace, sqlex.Message);
                                }

                                // The check runs after the insert. Its results come back through
                                // static ManipulateSMDR fields, which are reset after sending so
                                // the next line starts clear.
                                objManipulate.Emergency_WakeUp_Check();

                                if (ManipulateSMDR.IsEmergencyFound == true || ManipulateSMDR.IsWakeUpFound == true)
                                {
                                    // The GUI client receives the message exactly as
                                    // ManipulateSMDR.commMsg holds it, followed by CR LF.
                                    CallAccountingSystemWinService.objListener.SendMessageToClient(ManipulateSMDR.commMsg + "\r\n");
                                    objLog.Debug(ConstantValue.serviceName, "WaitForData", "698", "RS232-C Send message :\"" + ManipulateSMDR.commMsg + "\\r\\n\" to Server GUI");
                                    ManipulateSMDR.IsEmergencyFound = false;
                                    ManipulateSMDR.IsWakeUpFound = false;
                                    ManipulateSMDR.commMsg = "";
                                }
                            }
                            else 
                            {
                                // Error row: the raw line and the arrival time are kept with Error
                                // 1 and Call_Type -1. The PBX name is left empty, while the PBX
                                // number still records Index. @dateTime is given the number 0
                                // although its type is String.
                                insertCmd.Parameters.Add("@manipulated", System.Data.DbType.Int32).Value = 0;
                                insertCmd.Parameters.Add("@received_Date", System.Data.DbType.String).Value = DateTime.Now.ToString();
                                insertCmd.Parameters.Add("@error", System.Data.DbType.Int32).Value = 1;
                                insertCmd.Parameters.Add("@rawData", System.Data.DbType.String).Value = srxMessage;
                                insertCmd.Parameters.Add("@pbxName", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@section", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@contactName", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@time", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@date", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@callType", System.Data.DbType.Int32).Value = -1;
                                insertCmd.Parameters.Add("@dateTime", System.Data.DbType.String).Value = 0;
                                insertCmd.Parameters.Add("@ext", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@co", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@dialNum", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@ring", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@duration", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@accCode", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@cd", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@callCharges", System.Data.DbType.Double).Value = 0;
                                insertCmd.Parameters.Add("@pbxNumber", System.Data.DbType.String).Value = Index;
                                insertCmd.Parameters.Add("@phoneNumber", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@phoneName", System.Data.DbType.String).Value = "";
                                insertCmd.Parameters.Add("@autoSaved", System.Data.DbType.Int32).Value = 0;
                                insertCmd.Parameters.Add("@sortDateTime", System.Data.DbType.String).Value = "";

                                //Write data to database
                                try
                                {
                                    insertCmd.ExecuteNonQuery();
                                }
                                catch (System.Data.SQLite.SQLiteException sqlex)
                                {
                                    objLog.Error(sqlex.Source, sqlex.StackTrace, sqlex.Message);
                                }
                            }
                            #endregion check for valid SMDR format

                            try
                            {
                                // The commit is attempted even when the insert failed; its own
                                // error is only logged.
                                myTransaction.Commit();
                            }
                            catch (System.Data.SQLite.SQLiteException sqlex)
                            {
                                objLog.Error(sqlex.Source, sqlex.StackTrace, sqlex.Message);
                            }
                            objLog.Debug(ConstantValue.serviceName, "WaitForData", "755", "RS232-C Finish writing SMDR to database.");

                            // Runs after every stored line, valid or not.
                            UpdatedLastDataTransmit(Index);

                            // The insert command is reused for the count. Its old parameters stay
                            // attached, but the new text uses none of them. Only rows with a
                            // non-empty receive_date are counted.
                            insertCmd.CommandText = "select count (*) from SMDR where receive_date !=''";

                            try
                            {
                                using (System.Data.SQLite.SQLiteDataReader reader = insertCmd.ExecuteReader())
                                {
                                    reader.Read();
                                    // Converting through text accepts whatever numeric type the
                                    // provider returns for the count.
                                    int check = int.Parse(reader.GetValue(0).ToString());
                                    reader.Close();
                                    objLog.Debug(ConstantValue.serviceName, "WaitForData", "767", "Check total row = " + check);

                                    // Example: with MAX_SMDR_DATA at 50000 and 50003 counted rows,
                                    // overValue is 3 and three rows are deleted. The subquery has
                                    // no filter or ORDER BY, so the deleted rows are picked from
                                    // all rows in whatever order SQLite returns them, not only
                                    // from the counted ones.
                                    if (check > CallAccountingSystemWinService.MAX_SMDR_DATA)
                                    {
                                        int overValue = check - CallAccountingSystemWinService.MAX_SMDR_DATA;
                                        string deleteSQL = "delete from SMDR where id in (select ID from SMDR limit " + overValue + ")";
                                        // The reader has been closed above, before this second
                                        // transaction starts on the same connection.
                                        System.Data.SQLite.SQLiteTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);
                                        System.Data.SQLite.SQLiteCommand myDelCommand = new System.Data.SQLite.SQLiteCommand(deleteSQL, conn, transaction);

                                        try
                                        {
                                            myDelCommand.ExecuteNonQuery();
                                            transaction.Commit();
                                        }
                                        catch (System.Data.SQLite.SQLiteException sqlex)
                                        {
                                            objLog.Error(sqlex.Source, sqlex.StackTrace, sqlex.Message);
                                        }
                                    }
                                }
                            }
                            catch (System.Data.SQLite.SQLiteException sqlex)
                            {
                                // Any SQLite error in the count or the delete is logged; the row
                                // written above has already had its commit attempted.
                                objLog.Error(sqlex.Source, sqlex.StackTrace, sqlex.Message);
                            }
                        }
                        catch (System.Data.SQLite.SQLiteException sqlex)
                        {
                            // Catches SQLite errors from SetPassword, Open, BeginTransaction and
                            // the other steps in this block that have no catch of their own.
                            objLog.Error(sqlex.Source, sqlex.StackTrace, sqlex.Message);
                        }
                        conn.Close();
                    }
                }
                catch (System.Data.SQLite.SQLiteException sqlex)
                {
                    // Catches SQLite errors raised outside the inner block, such as while building
                    // the connection object.
                    objLog.Error(sqlex.Source, sqlex.StackTrace, sqlex.Message);
                }
                finally
                {
                    // Releases the shared lock on every path, so the next line from any port can
                    // be written.
                    Monitor.Exit(locker);
                }

            }
            else if (RsPort != null)
            {
                // Reached for an empty read while RsPort is still set, either a bare line ending
                // or an I/O error that left the port in place. The port is then closed and dropped
                // as if the link had been lost.
                Disconnect();
                objLog.Debug(ConstantValue.serviceName, "817", "WaitForData", "RS232-C port is closed.");
                if (ConnectedStatus == false && ReconnectNow == false)
                {
                    CallAccountingSystemWinService.ProcessRequest(0);
                }
            }


        }

        #endregion methods

    }
}
