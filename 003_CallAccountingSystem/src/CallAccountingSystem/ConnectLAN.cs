/*
 * Keeps a TCP link to one PBX, logs in to its call-record (SMDR) output and stores every received
 * line in the SQLite smdr table. SetConnectionInfo fills in the address, port and password that
 * Connect later parses. Connect retries until the PBX greeting contains a hyphen, then enables
 * keep-alive, marks the PBX connected and hands over to WaitForData. WaitForData sends the user
 * name and then the password, splits each received chunk into lines, and carries a partial last
 * line over to the next chunk. Lines it recognises as call records go through objManipulate to be
 * parsed; other lines are stored raw with the error flag set. When the session ends, Disconnect
 * closes the socket, marks the PBX disconnected and clears objManipulate's duplicate tracking for
 * this PBX before a new connection request is raised.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace CallAccountingSystem
{
    /// <summary>
    /// One instance serves one PBX, named by the inherited Index, which is used in every log line,
    /// status update and client message. The socket, the parser and the partial-line buffer all
    /// belong to this instance. Only the static locker, the static ManipulateSMDR flags and the
    /// database are shared with other instances.
    /// </summary>
    public class ConnectLAN : Connection
    {
        /****Member Variables ****/
	    private Log objLog = new Log(ConstantValue.INIPath);
        /// <summary>
        /// User name that WaitForData sends, followed by a carriage return, as soon as a session
        /// starts. The field is public, so callers can set it directly or through IpUser.
        /// </summary>
        public string ipUser = "SMDR";
        /// <summary>
        /// Dotted IPv4 text that Connect parses with IPAddress.Parse on every attempt. It stays
        /// empty until SetConnectionInfo or the property sets it.
        /// </summary>
        public string ipAddress;
        /// <summary>
        /// Port as text. Connect parses it with int.Parse on each attempt, so "23" becomes port 23.
        /// A number outside 0 to 65535 makes IPEndPoint throw ArgumentOutOfRangeException, which
        /// Connect's retry loop handles.
        /// </summary>
        public string ipPort;
        /// <summary>
        /// Sent in reply to the PBX's "Enter Password:" prompt, with a carriage return after it. A
        /// wrong value shows up as a "Login failed" or "Rejected" reply, which ends the session.
        /// </summary>
        public string ipPassword;
        /// <summary>
        /// The socket Connect, WaitForData and Disconnect all work on. Disconnect sets it to null,
        /// and the other methods test for null before using it.
        /// </summary>
        public Socket clientSocket;

        /// <summary>
        /// Parses single SMDR lines and tracks duplicates. WaitForData reads the parse results from
        /// this object's properties, and Disconnect clears its duplicate counter and this PBX's
        /// slot in its duplicate table.
        /// </summary>
        private ManipulateSMDR objManipulate = new ManipulateSMDR();
        /****Properties ****/
        public string IpAddress
        {
            get
            {
                return ipAddress;
            }
            set
            {
                ipAddress = value;
            }
        }
        /// <summary>
        /// Kept as text and checked only when Connect turns it into an endpoint.
        /// </summary>
        public string IpPort
        {
            get
            {
                return ipPort;
            }
            set
            {
                ipPort = value;
            }
        }
        /// <summary>
        /// Defaults to "SMDR", taken from the field's initialiser.
        /// </summary>
        public string IpUser
        {
            get
            {
                return ipUser;
            }
            set
            {
                ipUser = value;
            }
        }//End IpUser

        /// <summary>
        /// Read only when the PBX's password prompt arrives during WaitForData.
        /// </summary>
        public string IpPassword
        {
            get
            {
                return ipPassword;
            }
            set
            {
                ipPassword = value;
            }
        }//End IpPassword

        /// <summary>
        /// Connect assigns it a new socket on each attempt, Disconnect sets it to null, and
        /// WaitForData returns at once when it is null.
        /// </summary>
        public Socket ClientSock
        {
            get
            {
                return clientSocket;
            }
            set
            {
                clientSocket = value;
            }
        }//End ClientSock

        /// <summary>
        /// Must run before Connect, because Connect parses IpAddress and IpPort on every attempt.
        /// PBX_Name and ConnectedStatus belong to the base class. PBX_Name is later copied into
        /// objManipulate and stored in every parsed row.
        /// </summary>
        public void SetConnectionInfo(string pbxName, bool connected, string IPAddress, string portNumber, string password)
        {
             PBX_Name = pbxName;
            ConnectedStatus = connected;
            IpAddress = IPAddress;
            IpPort = portNumber;
            IpPassword = password;
            objLog.Debug("Web Server Window service", "SetConnectionInfo", "886", "Set LAN connection info for PBX Name : " + pbxName);
        }//End SetConnectionInfo

        public static int countReconnect = 0;

        /******************************/
        /* Setup TCP Keep Alive Value */
        /******************************/

        public void SetKeepAlive(Socket s, bool on, uint time, uint interval)
        {
            // Builds the 12-byte argument for the KeepAliveValues control code from three unsigned
            // 4-byte values. Any argument, state, null or socket exception is only logged, so
            // Connect goes on without keep-alive tuning rather than failing.
            try
            {
                //According to MSDN the size of the buffer is 3 times the sizeof(UINT) 
                //http://msdn.microsoft.com/en-us/library/dd877220(v=vs.85).aspx
                uint dummy = 0;
                //use Marshal here to retrieve the size of an unsigned integer
                byte[] inOptionValues = new byte[Marshal.SizeOf(dummy) * 3];

                //The buffer holds the on/off flag, the keep-alive time and the keep-alive interval
                BitConverter.GetBytes((uint)(on ? 1 : 0)).CopyTo(inOptionValues, 0);
                // The idle time goes at offset 4. Connect passes 12000, so the first probe follows
                // 12000 ms of silence.
                BitConverter.GetBytes((uint)time).CopyTo(inOptionValues, Marshal.SizeOf(dummy));
                // The interval goes at offset 8. Connect passes 1000, so unanswered probes repeat
                // every 1000 ms. BitConverter writes in the machine's byte order, which is what
                // the socket control expects.
                BitConverter.GetBytes((uint)interval).CopyTo(inOptionValues, Marshal.SizeOf(dummy) * 2);

                // Applies all three values in one call. The SetSocketOption KeepAlive call in
                // Connect only switches the feature on, while this call sets its timing.
                s.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
            }
            catch (ArgumentException e1)
            {
                objLog.Error(e1.Source, e1.StackTrace, e1.Message);
            }
            catch (InvalidOperationException e2)
            {
                objLog.Error(e2.Source, e2.StackTrace, e2.Message);
            }
            catch (NullReferenceException e3)
            {
                objLog.Error(e3.Source, e3.StackTrace, e3.Message);
            }
            catch (SocketException e4)
            {
                objLog.Error(e4.Source, e4.StackTrace, e4.Message);
            }
        }//End SetKeepAlive

        /// <summary>
        /// Opens the socket and checks the PBX greeting, retrying on failure. It calls WaitForData
        /// only when a greeting containing a hyphen arrives, so on success the calling thread stays
        /// in the receive loop for as long as the session lasts.
        /// </summary>
        public void Connect()
        {
            // Set only after the hyphen test succeeds. After the retry loops it decides whether
            // WaitForData runs, because the bounded loop can also end by running out of attempts.
            bool passTest = false;

            // A limit of 0 selects the loop that never gives up. It ends only on a successful
            // handshake, or when an exception that none of its handlers catch leaves the method.
            if (CallAccountingSystemWinService.MAX_TIMES_RECONNECT_LAN == 0)
            {
                while (true)
                {
                    // Raised at the start of every attempt and lowered once the retry loop is
                    // over, so other code can tell that a reconnect is in progress.
                    ReconnectNow = true;
                    try
                    {
                        // A fresh socket is needed for each attempt, because Disconnect closes and
                        // drops the socket after a failed one.
                        ClientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        // A malformed address or port text makes Parse throw FormatException. None
                        // of the handlers below catch it, so it leaves Connect.
                        IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(this.IpAddress), int.Parse(this.IpPort));
                        // The connect is started asynchronously so that the wait can be limited to
                        // 5000 ms. A plain Connect call would block for as long as the operating
                        // system allows.
                        IAsyncResult asyncResult = ClientSock.BeginConnect(endPoint, null, null);
                        // A false result means the connect did not finish within 5 seconds. That
                        // attempt is then treated as a socket failure and followed by the
                        // reconnect pause.
                        bool success = asyncResult.AsyncWaitHandle.WaitOne(5000, true);

                        if (success)
                        {
                            objLog.Debug("Web Server Window service", "Connect", "948", "Unlimited - re-connecting to PBX " + Index + " via LAN, SuccessBeginConnect");

                            // The greeting must fit in one read. Any text beyond the first 2048
                            // bytes is left on the socket, where WaitForData will receive it.
                            Byte[] data = new Byte[2048];
                            int receiveByte = 0;
                            try
                            {
                                // MAX_LAN_WAITTIME limits how long the greeting read can block. A
                                // PBX that connects but stays silent then raises an exception, and
                                // this attempt fails instead of hanging.
                                ClientSock.SetSocketOption(SocketOptionLevel.Socket,
                                SocketOptionName.ReceiveTimeout, CallAccountingSystemWinService.MAX_LAN_WAITTIME);

                                // The one-second pause gives the PBX time to send its whole
                                // greeting before the single Receive call reads it.
                                System.Threading.Thread.Sleep(1000);
                                receiveByte = ClientSock.Receive(data);

                                // Only the bytes actually received are decoded. Decoding the whole
                                // buffer would add trailing zero characters.
                                string hyphenSMDRAuth = System.Text.Encoding.ASCII.GetString(data, 0, receiveByte);

                                objLog.Debug("Web Server Window service", "Connect", "1053", "Unlimited - re-connecting to PBX " + Index + " via LAN, hyphenSMDRAuth = " + hyphenSMDRAuth);

                                data = null;

                                // The only test of whether the far end is an SMDR port is that its
                                // greeting contains a hyphen. Any other reply counts as a failed
                                // attempt.
                                if (hyphenSMDRAuth.Contains("-") == true)
                                {
                                    passTest = true;
                                    objLog.Debug("Web Server Window service", "Connect", "1054", "Unlimited - re-connecting to PBX " + Index + " via LAN, it is configured SMDR LAN.");

                                    ClientSock.SetSocketOption(SocketOptionLevel.Socket,
                                     SocketOptionName.KeepAlive, true);
                                    // Keep-alive probes start after 12 seconds without traffic, so
                                    // a dead link is noticed even when the PBX has no calls to
                                    // report.
                                    SetKeepAlive(ClientSock, true, 12000, 1000);

                                    // Records the connected state before the break, so the
                                    // database shows the PBX as connected while WaitForData runs.
                                    UpdatedConnectStatusToDatabase(Index, true);
                                    break;
                                }
                                else
                                {
                                    objLog.Debug("Web Server Window service", "Connect", "1069", "Unlimited - re-connecting to PBX " + Index + " via LAN, it is NOT configured SMDR LAN.");

                                    // Raised on purpose so that this attempt goes through the same
                                    // close-and-pause path as a failed connect.
                                    throw new SocketException();
                                }
                            }
                            catch (Exception e2)
                            {
                                // Every failure during the handshake, including a read timeout and
                                // the deliberate throw just above, becomes a SocketException. The
                                // outer handler therefore closes the socket and pauses before the
                                // next attempt.
                                throw new SocketException();
                            }
                        }
                        else
                        {
                            objLog.Debug("Web Server Window service", "Connect", "992", "Unlimited - re-connecting to PBX " + Index + " via LAN, FailBeginConnect");

                            throw new SocketException();
                        }
                        
                    }
                    catch (SocketException e1)
                    {
                        // The socket is closed before the pause. Disconnect also marks the PBX as
                        // disconnected in the database and clears its duplicate tracking.
                        if (!(ClientSock == null))
                        {
                            Disconnect();
                        }
                        // The pause happens on socket failures and on a port outside the valid
                        // range. The other exceptions below are logged and the loop goes straight
                        // on to the next attempt.
                        System.Threading.Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_LAN);

                        objLog.Debug("Web Server Window service", "Connect", "1005", "Unlimited - re-connecting to PBX " + Index + " via LAN, attempt number is unlimited");
                    }
                    catch (ArgumentOutOfRangeException e2)
                    {
                        // A port outside the valid range lands here. It fails the same way on
                        // every attempt, so the loop keeps logging it after each pause until the
                        // port changes.
                        objLog.Error(e2.Source, e2.StackTrace, e2.Message);
                        // The socket made for this attempt is closed before the next one.
                        Disconnect();
                        System.Threading.Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_LAN);
                    }
                    catch (InvalidOperationException e3)
                    {
                        // These handlers neither close the socket nor pause. The next attempt
                        // starts at once and replaces ClientSock with a new socket.
                        objLog.Error(e3.Source, e3.StackTrace, e3.Message);
                    }
                    catch (NullReferenceException e4)
                    {
                        objLog.Error(e4.Source, e4.StackTrace, e4.Message);
                    }
                }
            }
            else
            {
                // count runs from 0 to the limit inclusive, so a limit of 3 gives 4 attempts: the
                // first connect plus 3 retries.
                for (int count = 0; count <= CallAccountingSystemWinService.MAX_TIMES_RECONNECT_LAN; count++)
                {
                    ReconnectNow = true;
                    try
                    {
                        ClientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(this.IpAddress), int.Parse(this.IpPort));
                        IAsyncResult asyncResult = ClientSock.BeginConnect(endPoint, null, null);
                        // Same 5-second limit on connecting as in the unlimited loop.
                        bool success = asyncResult.AsyncWaitHandle.WaitOne(5000, true);

                        if (success)
                        {
                            objLog.Debug("Web Server Window service", "Connect", "1036", "Re-connecting to PBX " + Index + " via LAN, SuccessBeginConnect");

                            Byte[] data = new Byte[2048];
                            int receiveByte = 0;

                            try
                            {
                                ClientSock.SetSocketOption(SocketOptionLevel.Socket,
                                    SocketOptionName.ReceiveTimeout, CallAccountingSystemWinService.MAX_LAN_WAITTIME);

                                // Same one-second pause before the single greeting read as in the
                                // unlimited loop.
                                System.Threading.Thread.Sleep(1000);
                                receiveByte = ClientSock.Receive(data);

                                string hyphenSMDRAuth = System.Text.Encoding.ASCII.GetString(data, 0, receiveByte);

                                objLog.Debug("Web Server Window service", "Connect", "1053", "Re-connecting to PBX " + Index + " via LAN, hyphenSMDRAuth = " + hyphenSMDRAuth);

                                data = null;

                                // The same hyphen test as in the unlimited loop decides whether
                                // the far end is an SMDR port.
                                if (hyphenSMDRAuth.Contains("-") == true)
                                {
                                    passTest = true;
                                    objLog.Debug("Web Server Window service", "Connect", "1054", "Re-connecting to PBX " + Index + " via LAN, it is configured SMDR LAN.");

                                    ClientSock.SetSocketOption(SocketOptionLevel.Socket,
                                        SocketOptionName.KeepAlive, true);
                                    SetKeepAlive(ClientSock, true, 12000, 1000);

                                    UpdatedConnectStatusToDatabase(Index, true);
                                    // Set only on success in this bounded loop. It is cleared when
                                    // the last attempt fails, so other code can tell whether
                                    // reconnecting is still allowed.
                                    permitReconnect = true;

                                    break;
                                }
                                else
                                {
                                    objLog.Debug("Web Server Window service", "Connect", "1069", "Re-connecting to PBX " + Index + " via LAN, it is NOT configured SMDR LAN.");

                                    throw new SocketException();
                                }
                            }
                            catch (Exception e2)
                            {
                                // As in the unlimited loop, every failure after the connect is
                                // turned into a SocketException so that the retry path below
                                // handles it.
                                throw new SocketException();
                            }
                        }
                        else
                        {
                            objLog.Debug("Web Server Window service", "Connect", "1081", "Re-connecting to PBX " + Index + " via LAN, FailBeginConnect");

                            throw new SocketException();
                        }
                    }
                    catch (SocketException e1)
                    {
                        // Only the final attempt's socket failure tells the client, with
                        // "Disconnect^" and the PBX index, and clears permitReconnect. Earlier
                        // failures just pause and retry.
                        if (count == CallAccountingSystemWinService.MAX_TIMES_RECONNECT_LAN)
                        {
                            CallAccountingSystemWinService.objListener.SendMessageToClient("Disconnect^" + Index + "\r\n");
                            objLog.Debug("Web Server Window service", "Connect", "1090", "Fail to reconnect PBX " + Index + " via LAN after retry = " + count.ToString());

                            permitReconnect = false;
                        }
                        if (!(ClientSock == null))
                        {
                            Disconnect();
                        }
                        // The pause runs even after the last attempt, so a failure with limit N
                        // costs N+1 pauses in total.
                        System.Threading.Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_LAN);
                        // The first attempt, with count 0, is not logged as a retry.
                        if (count != 0)
                        {
                            objLog.Debug("Web Server Window service", "Connect", "1102", "Re-connecting to PBX " + Index + " via LAN, attempt number = " + count);
                        }
                    }
                    catch (ArgumentOutOfRangeException e2)
                    {
                        objLog.Error(e2.Source, e2.StackTrace, e2.Message);
                        // Disconnect is called here without a null check. Disconnect tests for
                        // null itself before closing.
                        Disconnect();
                        System.Threading.Thread.Sleep(CallAccountingSystemWinService.MAX_INTERVAL_RECONNECT_LAN);
                    }
                    catch (InvalidOperationException e3)
                    {
                        objLog.Error(e3.Source, e3.StackTrace, e3.Message);
                    }
                    catch (NullReferenceException e4)
                    {
                        objLog.Error(e4.Source, e4.StackTrace, e4.Message);
                    }
                }
            }
            // Lowered after both retry loops, whether they ended on success or ran out of
            // attempts.
            ReconnectNow = false;
            if(passTest == true)
            {
                // Blocks until the session ends. WaitForData then calls Disconnect and raises a
                // new connection request when the network is available.
                WaitForData();
            }
        }//End Connect
        
        /// <summary>
        /// Safe to call more than once. When ClientSock is already null it skips the close, the
        /// status update and the duplicate reset, and only runs the collection.
        /// </summary>
        public void Disconnect()
        {
            if (!(ClientSock == null))
            {
                try
                {
                    // Close also ends any Receive blocked on this socket in another thread. That
                    // Receive then raises an exception, which WaitForData treats as the end of the
                    // session.
                    ClientSock.Close();
                }
                catch (NullReferenceException e1)
                {
                    objLog.Error(e1.Source, e1.StackTrace, e1.Message);
                }
                // Nulled at once, so WaitForData's null checks and a repeated Disconnect see the
                // connection as gone.
                ClientSock = null;

                objLog.Debug("Web Server Window service", "Disconnect", "1145", "Disconnect PBX LAN " + Index + " connection.");
                // Records the disconnected state for this PBX, the counterpart of the call Connect
                // makes after a successful handshake.
                UpdatedConnectStatusToDatabase(Index, false);

                if (objManipulate != null)
                {
                    // PBX indexes start at 1 while the duplicate table starts at 0, so index "1"
                    // clears slot 0. An index beyond the table's size is ignored by the empty
                    // handler.
                    int pbxNum = Convert.ToInt16(Index) - 1;
                    // Resetting the counter and the slot means the first records after a reconnect
                    // are not compared with records from the previous session.
                    objManipulate.DuplicateCounter = 0;
                    try
                    {
                        objManipulate.DuplicateTable[pbxNum] = null;
                    }
                    catch (IndexOutOfRangeException)
                    {
                    }
                    objLog.Debug("Web Server Window service", "Disconnect", "1161", "Reset Duplicate Table and Counter for PBX " + Index);
                }
            }

            // Forces a full collection and waits for pending finalizers on every disconnect, so
            // the sockets and buffers released above are reclaimed straight away.
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
        }//End Disconnect

        static object locker = new object();

        /* WaitForData */
        public void WaitForData()
        {
            // Returns straight away if Connect's handshake failed and left no socket. After that,
            // the method runs the whole SMDR session on the calling thread until the connection
            // ends.
            if (ClientSock == null)
            {
                return;
            }
            // A timeout of 0 makes Receive block with no time limit. Without it, the handshake
            // timeout Connect set would end quiet sessions between calls.
            ClientSock.SetSocketOption(SocketOptionLevel.Socket,
                                SocketOptionName.ReceiveTimeout, 0);

            // Holds the byte count of the latest read. The do-while repeats only while it is above
            // zero, so a read of 0 bytes, meaning the PBX closed the connection, ends the session.
            int receiveByte = 0;
            // Holds a line cut off at the end of one chunk, so it can be joined to the start of
            // the next. It lives for the whole session and is emptied whenever a join happens.
            String accumulatedResponse = "";

            /* Session started: Go straight into Data Processing */
            objManipulate.PBX_Name = PBX_Name;
            // Index must be numeric text. Convert.ToInt32 throws on anything else, before any data
            // is read.
            objManipulate.PBX_Number = Convert.ToInt32(Index);
            objManipulate.queryLatestSMDR();

            // A failed user send is only logged. The loop still starts, and its first Receive
            // usually fails and ends the session.
            try
            {
                // Send the SMDR user
                ClientSock.Send(Encoding.ASCII.GetBytes(IpUser + "\r"));
            }
            catch (SocketException ex1)
            {
                objLog.Debug("Web Server Window service", "WaitForData", "1198", "PBX: " + Index + ". Fail to send SMDR user. A");
            }
            catch (NullReferenceException ex2)
            {
                objLog.Debug("Web Server Window service", "WaitForData", "1202", "PBX: " + Index + ". Fail to send SMDR user. B");
            }
            catch (ObjectDisposedException ex3)
            {
                objLog.Debug("Web Server Window service", "WaitForData", "1206", "PBX: " + Index + ". Fail to send SMDR user. C");
            }

            /***Loop until the connection is lost***/
            do
            {
                // A new 2048-byte buffer is used for each read, so one chunk never holds bytes
                // left over from the previous one.
                Byte[] data = new Byte[2048];
                receiveByte = 0;
                try
                {                   
                    // Blocks with no time limit because the timeout was set to 0 above. Each call
                    // returns whatever the PBX has sent so far, so a call record can be split
                    // across two reads.
                    receiveByte = ClientSock.Receive(data);
                }//End try
                catch (SocketException ex1)
                {
                    // Every SocketException ends the session, whatever its error code. The code is
                    // logged for diagnosis before the loop is left.
                    objLog.Debug("Web Server Window service", "WaitForData", "1308", "PBX: " + Index + " RejectA");

                    objLog.Debug("Web Server Window service", "WaitForData", "1223", "PBX: " + Index + " SocketErr: " + ex1.ErrorCode.ToString());
                    switch (ex1.ErrorCode)
                    {
                        case 10053:
                        case 10054:
                        case 10055:
                        case 10056:
                        case 10057:
                            break;
                    }//End switch
                    // Exit while loop
                    break;
                }//End catch
                catch (ArgumentNullException ex2)
                {
                    objLog.Debug("Web Server Window service", "WaitForData", "1242", "PBX: " + Index + " RejectB");
                    break;
                }
                catch (ObjectDisposedException ex3)
                {
                    objLog.Debug("Web Server Window service", "WaitForData", "1247", "PBX: " + Index + " RejectC");
                    break;
                }
                catch (NullReferenceException ex4)
                {
                    objLog.Debug("Web Server Window service", "WaitForData", "1252", "PBX: " + Index + " RejectD");
                    break;
                }

                if (receiveByte > 0)
                {
                    lock (locker)
                    {
                        // All ConnectLAN instances share the static locker, so only one PBX's
                        // chunk is processed and written to the database at a time.
                        String rawData = System.Text.Encoding.ASCII.GetString(data, 0, receiveByte);
                        data = null;
                        objLog.Debug("Web Server Window service", "WaitForData", "1264", "PBX: " + Index + " RAWSMDR:" + rawData);

                        bool incomplete_SMDR = false;
                        string[] buffer = null;
                        // Records whether the chunk contains at least one full line break. That
                        // decides below whether the chunk is split into lines or kept as one
                        // piece.
                        bool is_Done_line_feed = rawData.Contains("\r\n");

                        /* Check authentication */
                        if (System.Text.RegularExpressions.Regex.Match(rawData, "Enter Password:", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                        {
                            // The password is sent as soon as the prompt appears. Processing of
                            // the same chunk continues, so text around the prompt can still be
                            // stored or carried over.
                            try
                            {
                                ClientSock.Send(Encoding.ASCII.GetBytes(IpPassword + "\r"));
                            }//End try
                            catch (SocketException ex1)
                            {
                                objLog.Debug("Web Server Window service", "WaitForData", "1413", "PBX: " + Index + " RejectE");
                                break;
                            }
                            catch (NullReferenceException ex2)
                            {
                                objLog.Debug("Web Server Window service", "WaitForData", "1418", "PBX: " + Index + " RejectF");
                                break;
                            }
                            catch (ObjectDisposedException ex3)
                            {
                                objLog.Debug("Web Server Window service", "WaitForData", "1423", "PBX: " + Index + " RejectG");
                                break;
                            }
                        }
                        else if (System.Text.RegularExpressions.Regex.Match(rawData, "Login failed", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                        {
                            // A failed login is reported to the client as "WrongPassword^" with
                            // the index. The break leaves the receive loop, and the session then
                            // ends.
                            CallAccountingSystemWinService.objListener.SendMessageToClient("WrongPassword^" + Index + "\r\n");
                            objLog.Debug("Web Server Window service", "WaitForData", "1430", "PBX: " + Index + " Login Failed.");
                            break;
                        }
                        else if (System.Text.RegularExpressions.Regex.Match(rawData, "Rejected.", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                        {
                            // The pattern "Rejected." is a regular expression, so the dot matches
                            // any character. "Rejected!" ends the session the same way.
                            CallAccountingSystemWinService.objListener.SendMessageToClient("WrongPassword^" + Index + "\r\n");
                            objLog.Debug("Web Server Window service", "WaitForData", "1436", "PBX: " + Index + " Rejected.");
                            break;
                        }//End if

                        // A chunk that starts with a line break or with "S" is taken as the start
                        // of new output. Any text carried over is joined to the front of the chunk
                        // straight away, and the line-break check is then repeated on the joined
                        // text.
                        if (rawData.StartsWith("\r\n") || rawData.StartsWith("\n") || rawData.StartsWith("SMDR") || rawData.StartsWith("S"))
                        {
                            if (accumulatedResponse.Length > 0)
                            {
                                rawData = rawData.Insert(0, accumulatedResponse);
                                accumulatedResponse = "";

                                objLog.Debug("Web Server Window service", "WaitForData", "1383",
                                    "PBX[" + Index + "] The previous incomplete SMDR (" + accumulatedResponse + ") has been merged because current received SMDR starts with [\r\n] or [\n].");
                            }
                            is_Done_line_feed = rawData.Contains("\r\n");
                        }
                        // A chunk that does not end with a line break is marked incomplete, so its
                        // last piece is carried over. The exception is a chunk with the password
                        // prompt after at least one other character, because the pattern's leading
                        // dot needs one.
                        if (!rawData.EndsWith("\r\n") && (!System.Text.RegularExpressions.Regex.Match(rawData, ".Enter Password:", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success))
                        {
                            incomplete_SMDR = true;
                            objLog.Debug("Web Server Window service", "WaitForData", "1372", "PBX[" + Index + "] This whole buffer SMDR needs merging because it's not ends with \r\n.");
                        }

                        // Example: "A\r\nB\r\n" splits into "A" and "B". "A\r\nB" also gives "A"
                        // and "B", but the chunk is marked incomplete, so "B" is carried over.
                        // Empty pieces from doubled line breaks are dropped.
                        if (is_Done_line_feed)
                        {
                            try
                            {
                                string[] u = { "\r\n" };
                                buffer = rawData.Split(u, StringSplitOptions.RemoveEmptyEntries);
                                objLog.Debug("Web Server Window service", "WaitForData", "1393", "Split array of raw SMDR (" + buffer.Length + ").");
                            }
                            catch (ArgumentException ex1)
                            {
                                objLog.Debug("Web Server Window service", "WaitForData", "1397", "Failed to split array of raw SMDR.");
                            }
                        }
                        else
                        {
                            // With no line break, the whole chunk is one piece. This is usually a
                            // fragment that the last-piece checks below will carry over.
                            buffer = new string[1];
                            buffer[0] = rawData;
                            objLog.Debug("Web Server Window service", "WaitForData", "1405", "This raw data has no line feed (\r\n) and needs merging.");
                        }

                        try
                        {
                            // A new connection is opened and closed for every chunk, so the
                            // database is not held open while the thread waits for data.
                            using (SQLiteConnection conn = new SQLiteConnection(
                                     "Data Source=" + CallAccountingSystemWinService.dbConnString))
                            {
                                try
                                {
                                    // The password must be set before Open for the database file
                                    // to be read.
                                    conn.SetPassword(ConstantValue.casPassWord);
                                    conn.Open();
                                    objLog.Debug("Web Server Window service", "WaitForData", "1418", "The database is opened by PBX[" + Index + "]");

                                    // All inserts for one chunk go into one transaction, which is
                                    // committed once after the loop.
                                    var transactionSMDR = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);

                                    string insertStatement = "INSERT INTO smdr ";
                                    insertStatement += "(SortDateTime,Manipulated, Receive_Date, Error, Raw_Data, PBX_Name, Section, Contact_Name, Time, Date, Call_Type, Datetime, Ext, ";
                                    insertStatement += "CO, Dial_number, Ring, Duration, ACC_code, CD, Call_charges, PBX_Number, Phone_Number, Phone_Name, Auto_Saved) ";
                                    insertStatement += "VALUES (@sortDateTime,@manipulated, @received_Date, @error, @rawData, @pbxName, @section, @contactName, @time, @date, @callType, @dateTime, @ext, ";
                                    insertStatement += "@co, @dialNum, @ring, @duration, @accCode, @cd, @callCharges, @pbxNumber, @phoneNumber, @phoneName, @autoSaved) ";

                                    // One command object is reused for every insert in this chunk.
                                    // Each insert adds its parameters to it before running.
                                    var cmdSMDR = new System.Data.SQLite.SQLiteCommand(insertStatement, conn, transactionSMDR);

                                    if (buffer != null)
                                    {
                                        // Pieces are handled in order. A break in this loop skips
                                        // the remaining pieces of the chunk but still reaches the
                                        // carry-over and the commit below.
                                        for (int i = 0; i < buffer.Length; i++)
                                        {
                                            // Carried-over text is still present here only if the
                                            // join at the top did not happen. It is joined to the
                                            // first piece, which then empties the carry-over.
                                            if (accumulatedResponse.Length > 0)
                                            {
                                                // The password prompt is removed from the piece, or
                                                // failing that, leading and trailing asterisks are
                                                // trimmed, so neither gets glued into a joined
                                                // record.
                                                if (buffer[i].IndexOf("Enter Password:") != -1)
                                                {
                                                    buffer[i] = buffer[i].Replace("Enter Password:", string.Empty);
                                                }
                                                else
                                                {
                                                    if (buffer[i].IndexOf("*") != -1)
                                                    {
                                                        buffer[i] = buffer[i].Trim('*');
                                                    }
                                                }

                                                if (accumulatedResponse.IndexOf("Enter Password:") != -1)
                                                {
                                                    accumulatedResponse = accumulatedResponse.Replace("Enter Password:", string.Empty);
                                                }
                                                // Decides how the carried-over text and this piece
                                                // are joined. Up to 80 characters the two are simply
                                                // joined, while longer results are cut down below.
                                                int totalIncomplteLength = accumulatedResponse.Length + buffer[i].Length;

                                                // Example: 30 carried-over characters plus a
                                                // 45-character piece give 75, so they are joined
                                                // unchanged.
                                                if (totalIncomplteLength <= 80)
                                                {
                                                    objLog.Debug("Web Server Window service", "WaitForData", "1457", "Merging of (" + accumulatedResponse + ") with (" + buffer[i] + ") is completed.");
                                                    buffer[i] = buffer[i].Insert(0, accumulatedResponse);
                                                    accumulatedResponse = "";
                                                }
                                                else
                                                {
                                                    // Carried-over text that starts with a form feed is
                                                    // joined whole, whatever the total length, so the
                                                    // header block is not cut.
                                                    if (accumulatedResponse.StartsWith("\f"))
                                                    {
                                                        objLog.Debug("Web Server Window service", "WaitForData", "1457", "Merging of (" + accumulatedResponse + ") with (" + buffer[i] + ") is completed.");
                                                        buffer[i] = buffer[i].Insert(0, accumulatedResponse);
                                                        accumulatedResponse = "";
                                                    }
                                                    else
                                                    {
                                                        // This test always succeeds, because this branch is
                                                        // reached only when the total is above 80. The
                                                        // joined text is then cut down to one record.
                                                        if (totalIncomplteLength > 80)
                                                        {
                                                            objLog.Debug("Web Server Window service", "WaitForData", "1457", "Merging of (" + accumulatedResponse + ") with (" + buffer[i] + ") is completed.");
                                                            buffer[i] = buffer[i].Insert(0, accumulatedResponse);
                                                            accumulatedResponse = "";

                                                            // If the joined text contains a form feed,
                                                            // everything before it is dropped and the header
                                                            // block from the form feed onward is kept.
                                                            if (buffer[i].Contains("\f"))
                                                            {
                                                                int p = buffer[i].IndexOf("\f");
                                                                try
                                                                {
                                                                    buffer[i] = buffer[i].Substring(p, buffer[i].Length - p);
                                                                }
                                                                catch (ArgumentOutOfRangeException ex1)
                                                                {

                                                                }
                                                            }
                                                            else
                                                            {
                                                                // With a trailing carriage return, the last 81
                                                                // characters are kept. Example: 30 + 61 = 91,
                                                                // reduced to 90, so Substring(10, 81) keeps
                                                                // characters 10 to 90, which ends with the carriage
                                                                // return.
                                                                if (buffer[i].EndsWith("\r"))
                                                                {
                                                                    totalIncomplteLength -= 1;
                                                                    try
                                                                    {
                                                                        buffer[i] = buffer[i].Substring(totalIncomplteLength - 80, 81);
                                                                    }
                                                                    catch (ArgumentOutOfRangeException ex1)
                                                                    {
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    try
                                                                    {
                                                                        // Otherwise the last 80 characters are kept.
                                                                        // Example: 30 + 60 = 90, so Substring(10, 80) keeps
                                                                        // characters 10 to 89.
                                                                        buffer[i] = buffer[i].Substring(totalIncomplteLength - 80, 80);
                                                                    }
                                                                    catch (ArgumentOutOfRangeException ex1)
                                                                    {
                                                                    }
                                                                }//End 2nd else
                                                            }//End 1st else                                                            
                                                        }//End if
                                                    }//End else                                                    
                                                }//End else
                                            }//End if

                                            // Only the last piece can be a partial line. These
                                            // checks decide whether it waits for the next chunk
                                            // instead of being stored now.
                                            if (i == (buffer.Length - 1))
                                            {
                                                // A piece of up to 80 characters from an incomplete
                                                // chunk is left unsaved. The carry-over step below
                                                // keeps it for the next chunk.
                                                if (buffer[i].Length <= 80)
                                                {
                                                    if (incomplete_SMDR)
                                                    {
                                                        // Not saved. Wait for the next SMDR that's longer to continue saving.
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // A long piece ending in a carriage return is also
                                                    // held back when the chunk is incomplete.
                                                    if (buffer[i].EndsWith("\r"))
                                                    {
                                                        if (incomplete_SMDR)
                                                        {
                                                            // Not saved. Wait for the next SMDR that's longer to continue saving.
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A form-feed block that ends in "CD" is always held
                                                        // back. When the chunk ended with a line break, this
                                                        // branch marks it incomplete itself, so the
                                                        // carry-over step still keeps it.
                                                        if (buffer[i].StartsWith("\f") && buffer[i].EndsWith("CD"))
                                                        {
                                                            if (incomplete_SMDR)
                                                            {
                                                                // Not saved. Wait for the next SMDR that's longer to continue saving.
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                incomplete_SMDR = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }//End if

                                            // A short piece that does not start with a form feed
                                            // but contains any of these column words is taken as a
                                            // stray header. The break skips it and every later
                                            // piece of this chunk. The matches ignore case and
                                            // find the word anywhere in the piece, so "co" inside
                                            // any word counts. Pieces with "MJ ALM" or "MN ALM"
                                            // are exempt.
                                            if ((buffer[i].StartsWith("\f") == false)
                                                && ((System.Text.RegularExpressions.Regex.Match(buffer[i], "Date", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "Time", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "Ext", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "CO", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "Acc code", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "Dial Number", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "CD", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "Ring", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success
                                                || System.Text.RegularExpressions.Regex.Match(buffer[i], "Duration", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                                                && (buffer[i].Length < 80
                                                && System.Text.RegularExpressions.Regex.Match(buffer[i], "MJ ALM", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success == false
                                                && System.Text.RegularExpressions.Regex.Match(buffer[i], "MN ALM", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success == false)))
                                            {
                                                break;
                                            }

                                            // Pieces that count as call records are parsed and
                                            // stored. All others are stored as raw text with the
                                            // error flag set, in the else branch below.
                                            bool goSave = true;

                                            // Text before a form feed in the middle of a piece is
                                            // dropped, so the piece starts with the form feed and
                                            // the header tests below match.
                                            if (buffer[i].Contains("\f") && !buffer[i].StartsWith("\f"))
                                            {
                                                int p = buffer[i].IndexOf("\f");
                                                try
                                                {
                                                    buffer[i] = buffer[i].Substring(p, buffer[i].Length - p);
                                                }
                                                catch (ArgumentOutOfRangeException ex1)
                                                {

                                                }
                                            }

                                            // A form-feed header without "Cost" sets the shared
                                            // static IsSMDRTypeA flag to true. A header with
                                            // "Cost" sets it to false. The header itself is stored
                                            // raw.
                                            if ((System.Text.RegularExpressions.Regex.Match(buffer[i], "Cost", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success == false)
                                                && (buffer[i].StartsWith("\f")))
                                            {
                                                ManipulateSMDR.IsSMDRTypeA = true;
                                                goSave = false;
                                            }
                                            else if ((System.Text.RegularExpressions.Regex.Match(buffer[i], "Cost", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success == true)
                                                    && (buffer[i].StartsWith("\f")))
                                            {
                                                ManipulateSMDR.IsSMDRTypeA = false;
                                                goSave = false;
                                            }//Result value for operation of Regex.Match is True or not
                                            else if (System.Text.RegularExpressions.Regex.Match(buffer[i], "-{80}", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                                            {
                                                // A run of 80 hyphens is a separator line and is
                                                // stored raw.
                                                goSave = false;
                                            }//Result value for operation of Regex.Match is True or not
                                            else if (System.Text.RegularExpressions.Regex.Match(buffer[i], "Enter Password:", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                                            {
                                                goSave = false;
                                            }//Result value for operation of Regex.Match is True or not
                                            else if (buffer[i].StartsWith("*"))
                                            {
                                                // Lines starting with an asterisk or a hyphen, and
                                                // the banner lines starting with "S" or "MDR", are
                                                // stored raw rather than parsed.
                                                goSave = false;
                                            }
                                            else if (buffer[i].StartsWith("-"))
                                            {
                                                goSave = false;
                                            }
                                            else if (buffer[i].StartsWith("S") || buffer[i].StartsWith("MDR") || buffer[i].StartsWith("SMDR"))
                                            {
                                                goSave = false;
                                            }

                                            objLog.Debug("Web Server Window service", "WaitForData", "1570", "LAN Writing SMDR to database.");

                                            // Only lines that passed every test above reach
                                            // ProcessSMDR. The inserted values are then read back
                                            // from objManipulate's properties.
                                            if (goSave == true)
                                            {
                                                objManipulate.ProcessSMDR(buffer[i]);
                                                // A line the parser marks as a duplicate is not
                                                // inserted at all, and the emergency and wake-up
                                                // check is skipped for it.
                                                if (!objManipulate.DuplicateSMDR)
                                                {
                                                    // Each of these values is bound to a named parameter
                                                    // in the insert statement above.
                                                    cmdSMDR.Parameters.Add("@manipulated", System.Data.DbType.Int32).Value = objManipulate.Manipulated;
                                                    cmdSMDR.Parameters.Add("@received_Date", System.Data.DbType.String).Value = objManipulate.ReceivedDate;
                                                    cmdSMDR.Parameters.Add("@error", System.Data.DbType.Int32).Value = objManipulate.Error;
                                                    cmdSMDR.Parameters.Add("@rawData", System.Data.DbType.String).Value = objManipulate.Raw_Data;
                                                    cmdSMDR.Parameters.Add("@pbxName", System.Data.DbType.String).Value = PBX_Name;
                                                    cmdSMDR.Parameters.Add("@section", System.Data.DbType.String).Value = objManipulate.Section;
                                                    cmdSMDR.Parameters.Add("@contactName", System.Data.DbType.String).Value = objManipulate.Contact_Name;
                                                    cmdSMDR.Parameters.Add("@time", System.Data.DbType.String).Value = objManipulate.Time;
                                                    cmdSMDR.Parameters.Add("@date", System.Data.DbType.String).Value = objManipulate.Date;
                                                    cmdSMDR.Parameters.Add("@callType", System.Data.DbType.Int32).Value = objManipulate.Call_Type;
                                                    cmdSMDR.Parameters.Add("@dateTime", System.Data.DbType.String).Value = objManipulate.Date_Time.ToString();
                                                    cmdSMDR.Parameters.Add("@ext", System.Data.DbType.String).Value = objManipulate.Ext;
                                                    cmdSMDR.Parameters.Add("@co", System.Data.DbType.String).Value = objManipulate.CO;
                                                    cmdSMDR.Parameters.Add("@dialNum", System.Data.DbType.String).Value = objManipulate.Dial_Number;
                                                    cmdSMDR.Parameters.Add("@ring", System.Data.DbType.String).Value = objManipulate.Ring;
                                                    cmdSMDR.Parameters.Add("@duration", System.Data.DbType.String).Value = objManipulate.Duration;
                                                    cmdSMDR.Parameters.Add("@accCode", System.Data.DbType.String).Value = objManipulate.ACC_Code;
                                                    cmdSMDR.Parameters.Add("@cd", System.Data.DbType.String).Value = objManipulate.CD;
                                                    cmdSMDR.Parameters.Add("@callCharges", System.Data.DbType.Double).Value = objManipulate.Call_Charges;
                                                    // The PBX name and index come from this connection,
                                                    // not from the parser.
                                                    cmdSMDR.Parameters.Add("@pbxNumber", System.Data.DbType.String).Value = Index;
                                                    cmdSMDR.Parameters.Add("@phoneNumber", System.Data.DbType.String).Value = objManipulate.Phone_Number;
                                                    cmdSMDR.Parameters.Add("@phoneName", System.Data.DbType.String).Value = objManipulate.Phone_Name;
                                                    cmdSMDR.Parameters.Add("@autoSaved", System.Data.DbType.Int32).Value = objManipulate.Auto_Saved;
                                                    cmdSMDR.Parameters.Add("@sortDateTime", System.Data.DbType.String).Value = objManipulate.SortDateTime;

                                                    // A failed insert is logged and skipped. The
                                                    // remaining pieces go on into the same transaction.
                                                    try
                                                    {
                                                        cmdSMDR.ExecuteNonQuery();
                                                    }
                                                    catch (SQLiteException ex1)
                                                    {
                                                        objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                                                    }

                                                    // The result of the emergency and wake-up check is
                                                    // passed back through static ManipulateSMDR members.
                                                    // They are cleared right after the message is sent,
                                                    // so the next record starts from false.
                                                    objManipulate.Emergency_WakeUp_Check();
                                                    if (ManipulateSMDR.IsEmergencyFound == true || ManipulateSMDR.IsWakeUpFound == true)
                                                    {
                                                        CallAccountingSystemWinService.objListener.SendMessageToClient(ManipulateSMDR.commMsg + "\r\n");
                                                        objLog.Debug("Web Server Window service", "WaitForData", "1100", "LAN Send message :\"" + ManipulateSMDR.commMsg + "\\r\\n\" to Server GUI");

                                                        ManipulateSMDR.IsEmergencyFound = false;
                                                        ManipulateSMDR.IsWakeUpFound = false;
                                                        ManipulateSMDR.commMsg = "";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Non-record lines still get a full row: manipulated
                                                // 0, error 1, call type -1, the current time as the
                                                // receive date and the piece as raw data. The PBX
                                                // index is the only other value filled in.
                                                cmdSMDR.Parameters.Add("@manipulated", System.Data.DbType.Int32).Value = 0;
                                                cmdSMDR.Parameters.Add("@received_Date", System.Data.DbType.String).Value = DateTime.Now.ToString();
                                                cmdSMDR.Parameters.Add("@error", System.Data.DbType.Int32).Value = 1;
                                                cmdSMDR.Parameters.Add("@rawData", System.Data.DbType.String).Value = buffer[i];
                                                cmdSMDR.Parameters.Add("@pbxName", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@section", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@contactName", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@time", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@date", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@callType", System.Data.DbType.Int32).Value = -1;
                                                cmdSMDR.Parameters.Add("@dateTime", System.Data.DbType.String).Value = 0;
                                                cmdSMDR.Parameters.Add("@ext", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@co", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@dialNum", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@ring", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@duration", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@accCode", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@cd", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@callCharges", System.Data.DbType.Double).Value = 0;
                                                cmdSMDR.Parameters.Add("@pbxNumber", System.Data.DbType.String).Value = Index;
                                                cmdSMDR.Parameters.Add("@phoneNumber", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@phoneName", System.Data.DbType.String).Value = "";
                                                cmdSMDR.Parameters.Add("@autoSaved", System.Data.DbType.Int32).Value = 0;
                                                cmdSMDR.Parameters.Add("@sortDateTime", System.Data.DbType.String).Value = "";

                                                try
                                                {
                                                    cmdSMDR.ExecuteNonQuery();
                                                }
                                                catch (SQLiteException ex1)
                                                {
                                                    objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                                                }
                                            }
                                        }
                                    }

                                    // Keeps the last piece of an incomplete chunk for the next
                                    // read. All four branches store the same piece and differ only
                                    // in the log line they write.
                                    if (incomplete_SMDR)
                                    {
                                        try
                                        {
                                            // An empty piece list makes this index throw, and the
                                            // handler below only logs it. In that case nothing is
                                            // carried over and the flag stays set until the next
                                            // chunk resets it.
                                            if (buffer[buffer.Length - 1].Length <= 80)
                                            {
                                                accumulatedResponse = buffer[buffer.Length - 1];
                                                objLog.Debug("Web Server Window service", "WaitForData", "1676", "(" + accumulatedResponse + ") is keep for merging_A.");
                                            }
                                            else
                                            {
                                                if (buffer[buffer.Length - 1].StartsWith("\f") && buffer[buffer.Length - 1].Length >= 80)
                                                {
                                                    accumulatedResponse = buffer[buffer.Length - 1];
                                                    objLog.Debug("Web Server Window service", "WaitForData", "1681", "(" + accumulatedResponse + ") is keep for merging_B.");
                                                }
                                                else
                                                {
                                                    if (buffer[buffer.Length - 1].EndsWith("\r"))
                                                    {
                                                        accumulatedResponse = buffer[buffer.Length - 1];
                                                        objLog.Debug("Web Server Window service", "WaitForData", "1701", "(" + accumulatedResponse + ") is keep for merging_C.");
                                                    }
                                                    else
                                                    {
                                                        accumulatedResponse = buffer[buffer.Length - 1];
                                                        objLog.Debug("Web Server Window service", "WaitForData", "1707", "(" + accumulatedResponse + ") is keep for merging_D.");
                                                    }
                                                }
                                            }
                                            // Cleared only after the carry-over succeeds. The flag
                                            // is set again for each chunk, so this value is not
                                            // used across reads.
                                            incomplete_SMDR = false;
                                        }
                                        catch (IndexOutOfRangeException ex)
                                        {
                                            objLog.Debug("Web Server Window service", "WaitForData", "1691", "Last part of incomplete SMDR is out of range.");
                                        }
                                    }

                                    try
                                    {
                                        // Every insert from this chunk becomes visible at once, or
                                        // none of them does if the commit fails.
                                        transactionSMDR.Commit();
                                    }
                                    catch (SQLiteException ex1)
                                    {
                                        objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                                    }

                                    objLog.Debug("Web Server Window service", "WaitForData", "1704", "LAN Finish writing SMDR to database.");
                                    // Records that this PBX sent data. This runs after every
                                    // chunk, even when no row was inserted.
                                    UpdatedLastDataTransmit(Index);

                                    // Keep only max of 'MAX_SMDR_DATA'
                                    cmdSMDR.CommandText = "select count (*) from SMDR where receive_date !=''";
                                    try
                                    {
                                        // The command is reused for a row count. Only rows with a
                                        // non-empty receive date are counted, and both record and
                                        // raw rows get one when they are inserted.
                                        SQLiteDataReader reader = cmdSMDR.ExecuteReader();

                                        using (reader)
                                        {
                                            reader.Read();
                                            // The count is read back as text and parsed into an
                                            // int.
                                            int total = int.Parse(reader.GetValue(0).ToString());

                                            reader.Close();

                                            objLog.Debug("Web Server Window service", "WaitForData", "1707", "total = " + total);

                                            if (total > CallAccountingSystemWinService.MAX_SMDR_DATA)
                                            {
                                                // Example: 10050 rows with a limit of 10000 gives 50
                                                // rows to delete.
                                                int filterLimit = total - CallAccountingSystemWinService.MAX_SMDR_DATA;

                                                var transaction = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);
                                                // Deletes the first filterLimit rows that the
                                                // subquery returns. The statement has no ORDER BY,
                                                // so which rows go depends on SQLite's scan order.
                                                var statement = "delete from SMDR where id in (select ID from SMDR limit " + filterLimit + ")";
                                                var cmd = new System.Data.SQLite.SQLiteCommand(statement, conn, transaction);
                                                try
                                                {
                                                    cmd.ExecuteNonQuery();
                                                    transaction.Commit();
                                                }
                                                catch (SQLiteException ex1)
                                                {
                                                    objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                                                }
                                            }
                                        }
                                    }
                                    catch (SQLiteException ex1)
                                    {
                                        objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                                    }
                                }
                                catch (System.Data.SQLite.SQLiteException ex1)
                                {
                                    objLog.Debug("Web Server Window service", "WaitForData", "1744", "Fail to process SMDR.");
                                }

                                // Closed explicitly before the using block disposes the
                                // connection. The close log then marks the end of this chunk's
                                // database work.
                                conn.Close();
                                objLog.Debug("Web Server Window service", "WaitForData", "1747", "The database is closed by PBX[" + Index + "]");
                            }
                        }
                        catch (System.Data.SQLite.SQLiteException ex1)
                        {
                            objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                        }
                    }
                }//End if
            }//End while
            while (receiveByte > 0);

            // Runs only when the loop ended while the socket still exists and a network interface
            // is up. If the network is down, no reconnect request is raised from here.
            if (!(ClientSock == null)
                && NetworkInterface.GetIsNetworkAvailable() == true)
            {
                Disconnect();
                // Asks the service to reconnect this PBX by its numeric index once the closed
                // session has been cleaned up.
                CallAccountingSystemWinService.ProcessRequest(Convert.ToInt32(Index));
            }
        }//end of wait for data function 
    }
}
