// Stand-in for a PBX's SMDR port on the LAN (there is no PBX here). A small TCP server on 127.0.0.1
// that talks to the call-record service as the PBX does: "-" when a client connects, then it waits
// for "SMDR\r", asks "Enter Password:" and answers "Login failed" to a wrong password; otherwise it
// sends a form-feed header line (no "Cost") and every line of a text file, each ending "\r\n", and
// keeps the connection. The file is read again for each session.
//   mono PbxStandIn.exe <port> <password> <SMDR text file>
// Commands on standard input: "close" ends the session (the service reconnects), "down" also stops
// listening (the service's retries then fail), "up" listens again.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class PbxStandIn
{
    public const string Header = "\f Date     Time    Ext   CO Dial Number               Ring Duration Acc code  CD";

    public int Port;
    public int Sessions;
    readonly string password, file;
    TcpListener listener;
    Socket session;

    public PbxStandIn(int port, string password, string file)
    {
        Port = port;
        this.password = password;
        this.file = file;
    }

    public static void Main(string[] args)
    {
        var pbx = new PbxStandIn(int.Parse(args[0]), args[1], args[2]);
        pbx.Up();
        Console.WriteLine("PBX stand-in on 127.0.0.1:" + pbx.Port);
        string command;
        while ((command = Console.ReadLine()) != null)
        {
            if (command == "close") pbx.Close();
            else if (command == "down") pbx.Down();
            else if (command == "up") pbx.Up();
        }
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Listens on 127.0.0.1 (port 0 takes a free one, kept for later Up calls).</summary>
    public void Up()
    {
        listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start(listener);
    }

    public void Close()
    {
        Socket s = session;
        if (s != null) s.Close();
    }

    public void Down()
    {
        if (listener != null) listener.Stop();
        listener = null;
        Close();
    }

    void Accept(object state)
    {
        var l = (TcpListener)state;
        try
        {
            while (true) Serve(l.AcceptSocket());
        }
        catch (SocketException) { }
        catch (InvalidOperationException) { }
    }

    void Serve(Socket s)
    {
        session = s;
        try
        {
            Send(s, "-");
            ReadUntil(s, "SMDR\r");
            Send(s, "Enter Password:");
            if (ReadUntil(s, "\r") != password + "\r")
            {
                Send(s, "Login failed\r\n");
                return;
            }
            Sessions++;
            var text = new StringBuilder(Header + "\r\n");
            foreach (string line in File.ReadAllLines(file)) text.Append(line + "\r\n");
            Send(s, text.ToString());
            while (s.Receive(new byte[256]) > 0) { }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            s.Close();
        }
    }

    static void Send(Socket s, string text)
    {
        s.Send(Encoding.ASCII.GetBytes(text));
    }

    static string ReadUntil(Socket s, string end)
    {
        var text = new StringBuilder();
        var one = new byte[1];
        while (!text.ToString().EndsWith(end))
        {
            if (s.Receive(one) == 0) throw new SocketException();
            text.Append((char)one[0]);
        }
        return text.ToString();
    }
}
