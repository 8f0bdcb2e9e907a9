/*
 * Shows emergency and wake-up alert windows, and connects the GUI to a local service over TCP.
 * PopOutCounter keeps one counter shared by both alert kinds. Each window it shows raises the
 * counter and each closed window lowers it, and while the counter is outside 0 to 9 new alerts are
 * dropped. The constructor starts the counter at ten minus the WakeUp/popup INI value.
 * ClientListener connects to port 48888 on the loopback address and runs a background thread that
 * reads UTF-8 messages and raises responseFromService for each. SendRequest writes ASCII requests,
 * reconnecting and starting a new listen thread when the connection is gone.
 */
using System;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.IO;

namespace CallAccountingSystem
{
    /// <summary>
    /// The class is used to popout the alert message on the view
    /// </summary>
    public class PopOutCounter
    {
        /// <summary>
        ///  the class of emergency object
        /// </summary>
        private int counter;        // the message number for different alert

        /// <summary>
        /// Read only in the constructor, to get the WakeUp/popup value that sets the window limit.
        /// </summary>
        IniFile objIni = new IniFile(ConstantValue.INIPath);  // ini file
        Log objLog = new Log(ConstantValue.INIPath);          // log object 

        public PopOutCounter()
        {
            try
            {
                // Alerts are shown only while the counter is between 0 and 9, so the popup setting
                // is the number of windows that may be open together. With the value 10 that
                // IniReadValue writes when the INI file is missing, the counter starts at 0 and
                // ten windows fit. With 3 it starts at 7 and three fit (7, 8, 9). A value above
                // ten gives a negative start that matches no case and is never raised, so no alert
                // window opens.
                counter = 10 - Convert.ToInt32(objIni.IniReadValue("WakeUp", "popup"));
            }
            catch(FormatException fe)
            {
                objLog.Error(fe.Source, fe.StackTrace, fe.Message);
                objLog.Debug("Pop Out Counter", "Constructor", "66", "Limitation.INI value is not correct.");

                // A value that is not a number falls back to a start of 0, the full ten-window
                // allowance.
                counter = 0;
            }
        }

        #region " Conctruct emergency alert object "

        /// <summary>
        ///  construct alert object
        /// </summary>
        FormEmergency E0;
        FormEmergency E1;
        FormEmergency E2;
        FormEmergency E3;
        FormEmergency E4;
        FormEmergency E5;
        FormEmergency E6;
        FormEmergency E7;
        FormEmergency E8;
        FormEmergency E9;
        #endregion

        #region " Pop out emergency alert "

        /// <summary>
        /// Define popout message 
        /// </summary>
        /// <param name="date"></param>
        /// <param name="time"></param>
        /// <param name="ext"></param>
        /// <param name="extName"></param>
        public void EmergencyPopOut(string date, string time, string ext, string extName)
        {
            // Logged before the switch, so the entry shows the slot about to be used, or an
            // out-of-range value when the alert will be dropped.
            objLog.Debug("Pop Out Counter", "EmergencyPopOut", "81", "Showing Alert message number : " + counter.ToString());

            // Counter values 0 to 9 each pick a field; any other value matches no case and the
            // alert is dropped without a window. The counter counts open windows, not free slots,
            // so a field can be reassigned while its earlier window is still open, and that
            // window's own FormClosed handler still lowers the counter when it closes.
            switch (counter)
            {
                case 0:
                    E0 = new FormEmergency(date, time, ext, extName);
                    // Attached before Show, so every window opened here lowers the counter when it
                    // closes and makes room for another alert.
                    E0.FormClosed += new FormClosedEventHandler(E0_FormClosed);
                    E0.Show();
                    // Raised only after a window is shown. Emergency and wake-up alerts draw on
                    // the same counter, so with a start of 0, six open emergency windows leave
                    // room for four wake-up windows.
                    counter++;
                    break;
                case 1:
                    E1 = new FormEmergency(date, time, ext, extName);
                    E1.FormClosed += new FormClosedEventHandler(E1_FormClosed);
                    E1.Show();
                    counter++;
                    break;
                case 2:
                    E2 = new FormEmergency(date, time, ext, extName);
                    E2.FormClosed += new FormClosedEventHandler(E2_FormClosed);
                    E2.Show();
                    counter++;
                    break;
                case 3:
                    E3 = new FormEmergency(date, time, ext, extName);
                    E3.FormClosed += new FormClosedEventHandler(E3_FormClosed);
                    E3.Show();
                    counter++;
                    break;
                case 4:
                    E4 = new FormEmergency(date, time, ext, extName);
                    E4.FormClosed += new FormClosedEventHandler(E4_FormClosed);
                    E4.Show();
                    counter++;
                    break;
                case 5:
                    E5 = new FormEmergency(date, time, ext, extName);
                    E5.FormClosed += new FormClosedEventHandler(E5_FormClosed);
                    E5.Show();
                    counter++;
                    break;
                case 6:
                    E6 = new FormEmergency(date, time, ext, extName);
                    E6.FormClosed += new FormClosedEventHandler(E6_FormClosed);
                    E6.Show();
                    counter++;
                    break;
                case 7:
                    E7 = new FormEmergency(date, time, ext, extName);
                    E7.FormClosed += new FormClosedEventHandler(E7_FormClosed);
                    E7.Show();
                    counter++;
                    break;
                case 8:
                    E8 = new FormEmergency(date, time, ext, extName);
                    E8.FormClosed += new FormClosedEventHandler(E8_FormClosed);
                    E8.Show();
                    counter++;
                    break;
                case 9:
                    E9 = new FormEmergency(date, time, ext, extName);
                    E9.FormClosed += new FormClosedEventHandler(E9_FormClosed);
                    E9.Show();
                    counter++;
                    break;
            }
        }
        #endregion

        #region " Conctruct wake-up alert object "

        /// <summary>
        ///  construct alert object
        /// </summary>
        FormWakeUp W0;
        FormWakeUp W1;
        FormWakeUp W2;
        FormWakeUp W3;
        FormWakeUp W4;
        FormWakeUp W5;
        FormWakeUp W6;
        FormWakeUp W7;
        FormWakeUp W8;
        FormWakeUp W9;
        #endregion

        #region " Pop out wake-up alert "

        /// <summary>
        /// Define popout message 
        /// </summary>
        /// <param name="date"></param>
        /// <param name="time"></param>
        /// <param name="ext"></param>
        /// <param name="extName"></param>
        public void WakeUpPopOut(string date, string time, string ext, string extName)
        {
            objLog.Debug("Pop Out Counter", "WakeUpPopOut", "174", "Showing Alert message number : " + counter.ToString());

            // Same counter as EmergencyPopOut, so the limit covers both alert kinds together, and
            // values outside 0 to 9 again drop the alert without a window.
            switch (counter)
            {
                case 0:
                    W0 = new FormWakeUp(date, time, ext, extName);
                    // Closing this window lowers the shared counter through its handler, as for
                    // the emergency windows.
                    W0.FormClosed += new FormClosedEventHandler(W0_FormClosed);
                    W0.Show();
                    counter++;
                    break;
                case 1:
                    W1 = new FormWakeUp(date, time, ext, extName);
                    W1.FormClosed += new FormClosedEventHandler(W1_FormClosed);
                    W1.Show();
                    counter++;
                    break;
                case 2:
                    W2 = new FormWakeUp(date, time, ext, extName);
                    W2.FormClosed += new FormClosedEventHandler(W2_FormClosed);
                    W2.Show();
                    counter++;
                    break;
                case 3:
                    W3 = new FormWakeUp(date, time, ext, extName);
                    W3.FormClosed += new FormClosedEventHandler(W3_FormClosed);
                    W3.Show();
                    counter++;
                    break;
                case 4:
                    W4 = new FormWakeUp(date, time, ext, extName);
                    W4.FormClosed += new FormClosedEventHandler(W4_FormClosed);
                    W4.Show();
                    counter++;
                    break;
                case 5:
                    W5 = new FormWakeUp(date, time, ext, extName);
                    W5.FormClosed += new FormClosedEventHandler(W5_FormClosed);
                    W5.Show();
                    counter++;
                    break;
                case 6:
                    W6 = new FormWakeUp(date, time, ext, extName);
                    W6.FormClosed += new FormClosedEventHandler(W6_FormClosed);
                    W6.Show();
                    counter++;
                    break;
                case 7:
                    W7 = new FormWakeUp(date, time, ext, extName);
                    W7.FormClosed += new FormClosedEventHandler(W7_FormClosed);
                    W7.Show();
                    counter++;
                    break;
                case 8:
                    W8 = new FormWakeUp(date, time, ext, extName);
                    W8.FormClosed += new FormClosedEventHandler(W8_FormClosed);
                    W8.Show();
                    counter++;
                    break;
                case 9:
                    W9 = new FormWakeUp(date, time, ext, extName);
                    W9.FormClosed += new FormClosedEventHandler(W9_FormClosed);
                    W9.Show();
                    counter++;
                    break;
            }
        }
        #endregion

        #region " Decrease counter for emergency alert "
        /// <summary>
        /// Every close handler only lowers the shared counter. None clears its field or checks
        /// which window closed, so the next alert goes to the slot given by the new count.
        /// </summary>
        void E0_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E1_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E2_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E3_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E4_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        
        void E5_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E6_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E7_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E8_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void E9_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        #endregion

        #region " Decrease counter for wake-up alert "

        /// <summary>
        /// As with the emergency handlers, a closed wake-up window frees one place in the shared
        /// limit.
        /// </summary>
        void W0_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W1_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W2_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W3_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W4_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W5_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W6_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W7_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W8_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        void W9_FormClosed(object sender, FormClosedEventArgs e)
        {
            counter--;
        }
        #endregion
    }
    /// <summary>
    /// delegate for service information passing
    /// </summary>
    /// <param name="msg"></param>
    public delegate void ResponseEventHandler(string msg);
   /// <summary>
    /// This class is used to communicate from Server GUI to Server windows service
    /// </summary>
    public class ClientListener
    {

        /// <summary>
        /// Reset to empty by the listen thread before each read and set again after each decode, so
        /// it holds the last message while the next read waits.
        /// </summary>
        public string msgFromService = "";   // message which is got from windows service
        /// <summary>
        /// Replaced by SendRequest when it finds the connection gone. The listen thread and
        /// SendRequest both use whatever this field holds at the time.
        /// </summary>
        TcpClient client;                  // TCP client
        IPEndPoint serverEndPoint;         // TCP server endpoint which is listening to server IP address and port 48888        
        public Thread listenThread;          // thread for listening to windows service
        /// <summary>
        /// Raised through OnChanged on the listen thread, once for each successful read.
        /// </summary>
        public event ResponseEventHandler responseFromService;   // delegate for getting response from windows service
        public bool serviceNotRunning;      // flag for checking windows service is running or not 
        
        Log objLog = new Log(ConstantValue.INIPath);              // log object

      
        #region " Start listening "
        /// <summary>
        /// Create client, trying to connect sevice and create a thread to listening service.
        /// </summary>
        public ClientListener()
        {
            objLog.Debug("Client Listener", "Constructor", "65", "Initializing.");

            try
            {
                client = new TcpClient();
                // The service endpoint is fixed to the loopback address and port 48888, the same
                // values SendRequest uses when it reconnects.
                serverEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 48888);
                // Connect blocks until the service accepts or refuses. On refusal the
                // SocketException is logged, no listen thread starts, and the unconnected client
                // is left for SendRequest to replace.
                client.Connect(serverEndPoint);

                // A background thread, so while it is blocked in Read it does not keep the process
                // alive.
                listenThread = new Thread(ListenFromService);
                listenThread.IsBackground = true;
                listenThread.Start();
            }
            catch (SocketException se)
            {
                objLog.Error(se.Source, se.StackTrace, se.Message);
            }
            catch (ArgumentException ae)
            {
                objLog.Error(ae.Source, ae.StackTrace, ae.Message);
            }
            catch (ObjectDisposedException oe)
            {
                objLog.Error(oe.Source, oe.StackTrace, oe.Message);
            }
            catch (NotSupportedException noe)
            {
                objLog.Error(noe.Source, noe.StackTrace, noe.Message);
            }

            objLog.Debug("Client Listener", "Constructor", "65", "Finish initializing.");
        }

        #endregion

        #region " Listen for sevice "
        /// <summary>
        /// listen for incomming request from windows server
        /// </summary>
        private void ListenFromService()
        {
            // The loop runs until a read fails, the service closes the socket, or decoding fails.
            // After that the client is closed and listening stops until SendRequest connects again.
            while (true)
            {
                msgFromService = "";

                int iRead = 0;

                // The buffer is made again on each pass at the socket's receive-buffer size. One
                // Read returns whatever bytes are available up to that size, and the code adds no
                // framing of its own, so each read is passed on as one message.
                Byte[] bytesFrom = new Byte[client.ReceiveBufferSize];

                //Get message from server        
                try
                {
                    // Read blocks until data arrives or the connection ends. Any of these failures
                    // ends the loop, and the client is then closed below.
                    iRead = client.GetStream().Read(bytesFrom, 0, client.ReceiveBufferSize);
                }
                catch (IOException ioe)
                {
                    objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
                    break;
                }
                catch (ArgumentException arge)
                {
                    objLog.Error(arge.Source, arge.StackTrace, arge.Message);
                    break;
                }
                catch (ObjectDisposedException ode)
                {
                    objLog.Error(ode.Source, ode.StackTrace, ode.Message);
                    break;
                }

                // connection closed by the windows service
                if (iRead == 0)
                    break;

                // Decoding and raising the event both run on this background thread.
                try
                {
                    // Getting message from WinService
                    msgFromService = Encoding.UTF8.GetString(bytesFrom, 0, iRead);

                    // Getting respond
                    OnChanged(msgFromService);
                }
                catch (ArgumentException ae)
                {
                    objLog.Error(ae.Source, ae.StackTrace, ae.Message);
                    break;
                }

            }

            //Clean up
            client.Close();
        }
        #endregion

        #region " Delegate information to GUI "

        /// <summary>
        /// Delegate information to GUI
        /// </summary>
        /// <param name="msg"></param>
        public void OnChanged(string msg)
        {
            //Trigger event
            try
            {
                // Invoke runs the subscribers on the listen thread, so a handler that updates
                // WinForms controls must marshal to the UI thread itself. With no subscriber the
                // event is null, and the resulting exception is caught and logged, so the message
                // is dropped.
                responseFromService.Invoke(msg);
            }
            catch (Exception e)
            {
                objLog.Error(e.Source, e.StackTrace, e.Message);
            }
        }
        #endregion

        #region " Send request to service "
        /// <summary>
        /// send request to Server windows service
        /// </summary>
        /// <param name="request"></param>
        public void SendRequest(string request)
        {
            objLog.Debug("Client Listener", "SendRequest", "119", "Server GUI sent : " + request + " to Server windnow service.");

            try
            {
                // A lost connection (closed by the listen thread when it ended) is replaced with
                // a new TcpClient, and a new listen thread reads the responses on it.
                if (client.Client == null || !client.Connected)      // if previous connection to windows service is lost, re-connect it
                {
                    // The old client is closed first so its socket is released. The new listen
                    // thread starts only after Connect succeeds, because a failed Connect throws
                    // straight into the SocketException handler below.
                    client.Close();
                    client = new TcpClient();
                    serverEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 48888);
                    client.Connect(serverEndPoint);
                    listenThread = new Thread(ListenFromService);
                    listenThread.IsBackground = true;
                    listenThread.Start();
                }

                // GetStream needs a connected client, which is why the reconnect check comes
                // first.
                NetworkStream clientStream = client.GetStream();
                // Requests are encoded as ASCII, so characters outside that range are sent as
                // question marks, while responses are decoded as UTF-8.
                ASCIIEncoding encoder = new ASCIIEncoding();
                byte[] buffer = encoder.GetBytes(request);
                clientStream.Write(buffer, 0, buffer.Length);
                clientStream.Flush();

            }
            catch (SocketException se)
            {
                // A refused reconnect lands here. The request is not queued or retried, and the
                // next call tries to connect again.
                objLog.Error(se.Source, se.StackTrace, se.Message);
                objLog.Debug("Client Listener", "SendRequest", "139", "Web Server window service is not running.");

            }
            catch (IOException ioe)
            {
                objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
                objLog.Debug("Client Listener", "SendRequest", "139", "Web Server window service is not running.");
            }

        }
        #endregion
    }
}
