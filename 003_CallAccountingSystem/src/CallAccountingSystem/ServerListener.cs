using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using CallAccountingSystem.SpecialServices;

namespace CallAccountingSystem
{
    public class ServerListener
    {
        TcpListener tcpListener;
        Thread listenThread;
        /// <summary>
        /// Most recent client whose handler has started. SendMessageToClient reads it from other
        /// threads, and a handler clears it on disconnect only if it still holds that handler's own
        /// client.
        /// </summary>
        TcpClient tcpClient;

        Log objLog = new Log(ConstantValue.INIPath);
        public ServerListener()
        {
            objLog.Debug("Server Listener", "Constructor", "34", "Initializing Server Listener.");
            try
            {
                //Instantiate TcpListener class and set both listener's IP and port
                this.tcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), 48888);
                // The TcpListener constructor doesn't bind the port. Binding happens in Start on
                // the new thread, so constructing this object never fails because the port is
                // busy.
                this.listenThread = new Thread(new ThreadStart(ListenForClients));
                try
                {
                    this.listenThread.Start();
                }
                catch (ThreadStartException tse)
                {
                    objLog.Error(tse.Source, tse.StackTrace, tse.Message);
                }
                catch (InvalidOperationException ioe)
                {
                    objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
                }
                catch (OutOfMemoryException om)
                {
                    objLog.Error(om.Source, om.StackTrace, om.Message);
                }
            }
            catch (ArgumentException ae)
            {
                objLog.Error(ae.Source, ae.StackTrace, ae.Message);
            }

            objLog.Debug("Server Listener", "Constructor", "56", "Finish initializing Server Listener.");
        }
        
        /// <summary>
        /// Listen for any connection from Server GUI
        /// </summary>
        private void ListenForClients()
        {
            // Runs for the life of the process. If Start fails, for example because the port is in
            // use, the error is logged and the thread ends, as there is nothing to accept.
            objLog.Debug("Server Listener", "ListenForClients", "62", "Start listening to server.");
            try
            {
                this.tcpListener.Start();
            }
            catch (SocketException se)
            {
                objLog.Error(se.Source, se.StackTrace, se.Message);
                return;
            }
            catch (ArgumentOutOfRangeException oue)
            {
                objLog.Error(oue.Source, oue.StackTrace, oue.Message);
                return;
            }
            catch (InvalidOperationException ioe)
            {
                objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
                return;
            }
            // AcceptTcpClient blocks until a client connects. A socket or state error is logged,
            // and the loop goes on to wait for the next client.
            while (true)
            {
                try
                {
                    TcpClient client = this.tcpListener.AcceptTcpClient();
                    try
                    {
                        // Each connection is served on its own thread, with the TcpClient passed
                        // as the start argument.
                        Thread clientThread = new Thread(new ParameterizedThreadStart(HandleClientComm));
                        try
                        {
                            clientThread.Start(client);
                        }
                        catch (ThreadStartException tse)
                        {
                            objLog.Error(tse.Source, tse.StackTrace, tse.Message);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
                        }
                        catch (OutOfMemoryException om)
                        {
                            objLog.Error(om.Source, om.StackTrace, om.Message);
                        }
                    }
                    catch (ArgumentNullException anue)
                    {
                        objLog.Error(anue.Source, anue.StackTrace, anue.Message);
                    }
                }
                catch (SocketException soe)
                {
                    objLog.Error(soe.Source, soe.StackTrace, soe.Message);
                }
                catch (InvalidOperationException ioe)
                {
                    objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
                }
            }
        }

        /// <summary>
        /// Method for handling communication with server
        /// </summary>
        /// <param name="client"></param>
        private void HandleClientComm(object client)
        {
            // Overwrites the shared field, so after a second connection, replies go to the newest
            // client. This handler itself works only on its own client.
            tcpClient = (TcpClient)client;
            // Reads from the passed client rather than the field. This keeps the loop on its own
            // connection even if a newer handler overwrites tcpClient.
            NetworkStream clientStream = ((TcpClient)client).GetStream();

            // Each Read is handled as one whole request, so pieces are neither joined nor split.
            // For example, "98" and "1" arriving together read as "981", which matches no code and
            // is ignored.
            byte[] message = new byte[1024];
            int bytesRead = 0;
            string receivedRequest = "";
            do
            {
                bytesRead = 0;
                try
                {
                    receivedRequest = "";
                    //blocks until a client sends a message
                    bytesRead = clientStream.Read(message, 0, 1024);

                    //message has successfully been received
                    receivedRequest = Encoding.ASCII.GetString(message, 0, bytesRead);
                    // Any exception here, including an overflow in ProcessReceivedRequest or one
                    // thrown by ProcessRequest, breaks the loop and closes this client. When the
                    // peer closes, Read returns 0, and the resulting "" is passed on but does
                    // nothing.
                    ProcessReceivedRequest(receivedRequest);
                }
                catch
                {
                    //couldnot read the TCP stream
                    break;
                }
            }
            while (bytesRead != 0);

            try
            {
                // Closing also closes the stream from GetStream. The field is cleared, if it still
                // holds this client, so SendMessageToClient stops writing to it.
                ((TcpClient)client).Close();
                if (tcpClient == client)
                    tcpClient = null;
                GC.Collect(GC.MaxGeneration);
                GC.WaitForPendingFinalizers();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Send connection status to server GUI
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessageToClient(string msg)
        {
            objLog.Debug("Server Listener", "ListenForClients", "157", "Start send message'" + msg  + " ' to client.");
            try
            {
                //check client connection
                if (tcpClient == null || !tcpClient.Connected)
                    return;

                // tcpClient is read again after the check, so another thread can change or clear
                // it in between; a resulting NullReferenceException is caught below. Connected
                // reflects the last socket operation, so a peer that is already gone can pass the
                // check, and Write then throws an IOException, which is also caught.
                NetworkStream clientStream = tcpClient.GetStream();
                // Replies are sent as UTF-8 while requests are read as ASCII. For plain ASCII text
                // both produce the same bytes.
                UTF8Encoding encoder = new UTF8Encoding();
                byte[] buffer = encoder.GetBytes(msg);
                clientStream.Write(buffer, 0, buffer.Length);
                clientStream.Flush();
            }
            catch (ArgumentException ae)
            {
                objLog.Error(ae.Source, ae.StackTrace, ae.Message);
            }
            catch (InvalidOperationException ioe)
            {
                objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
            }
            catch (NullReferenceException nue) //tcpClient is null
            {
                objLog.Error(nue.Source, nue.StackTrace, nue.Message);
            }
            catch (System.IO.IOException ioe)
            {
                objLog.Error(ioe.Source, ioe.StackTrace, ioe.Message);
            }
        }

        /// <summary>
        /// Process request from server GUI
        /// </summary>
        /// <param name="request"></param>
        private void ProcessReceivedRequest(string request)
        {
            objLog.Debug("Server Listener", "ListenForClients", "185", "Received request from server GUI: " + request);
            bool isRequest = true;

            // An empty request is skipped. Because the text was decoded as ASCII, any byte above
            // 127 becomes '?', so IsDigit accepts only '0' to '9'.
            if (request.Length > 0)
            {
                //check whether the request contains only digits
                for (int i = 0; i < request.Length; i++)
                {
                    if (!Char.IsDigit(request[i]))
                    {
                        isRequest = false;
                        break;
                    }
                }

                if (isRequest)
                {
                    // Leading zeros are accepted, so "07" gives 7. More than 10 digits, or a value
                    // above Int32.MaxValue, throws an OverflowException here, which ends the
                    // connection in HandleClientComm.
                    int requestValue = Convert.ToInt32(request);
                    // Only codes 0–8, 50, 98 and 99 are forwarded, each passed on unchanged. Other
                    // numbers, such as 9 or 51, are dropped without a log entry.
                    switch (requestValue)
                    {
                        case 98:
                            CallAccountingSystemWinService.ProcessRequest(98);
                            break;

                        case 99:
                            CallAccountingSystemWinService.ProcessRequest(99);
                            break;

                        case 0:
                            CallAccountingSystemWinService.ProcessRequest(0);
                            break;

                        case 1:
                            CallAccountingSystemWinService.ProcessRequest(1);
                            break;

                        case 2:
                            CallAccountingSystemWinService.ProcessRequest(2);
                            break;

                        case 3:
                            CallAccountingSystemWinService.ProcessRequest(3);
                            break;

                        case 4:
                            CallAccountingSystemWinService.ProcessRequest(4);
                            break;

                        case 5:
                            CallAccountingSystemWinService.ProcessRequest(5);
                            break;

                        case 6:
                            CallAccountingSystemWinService.ProcessRequest(6);
                            break;

                        case 7:
                            CallAccountingSystemWinService.ProcessRequest(7);
                            break;

                        case 8:
                            CallAccountingSystemWinService.ProcessRequest(8);
                            break;

                        case 50:
                            CallAccountingSystemWinService.ProcessRequest(50);
                            break;
                    }
                }
            }
        }
    }
}
