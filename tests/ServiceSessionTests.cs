/*
 * Runs the service's LAN collection against a PbxStandIn on the loopback address that serves the
 * Calls lines from pbx.smdr. The tests check the SMDR rows, the PBX valid flag and the messages
 * sent to desktop clients. The constructor rebuilds cas.db, sets the static limits and slot
 * arrays, starts PbxStandIn, points PBX 1 at its port and sends request 50. Each test then sends
 * requests of its own: 98 or 1 to connect, 99 to disconnect, 0 for the serial PBX 0. Dispose
 * brings PbxStandIn down and disconnects until no connecting thread or LAN slot is left, because
 * these statics carry over to the next test.
 */
extern alias service;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using service::CallAccountingSystem;
using Xunit;
using WinService = service::CallAccountingSystem.CallAccountingSystemWinService;

namespace CallAccounting.Tests
{
    /// <summary>
    /// The service's LAN collection behind the licence check: the limits are set as OnStart sets
    /// them from Limitation.ini (small retry and interval), PBX 1 in cas.db points at the PBX
    /// stand-in on 127.0.0.1, and the service's own ProcessRequest starts the connections. A client
    /// on the service's listener (127.0.0.1:48888) receives its messages.
    /// </summary>
    [Collection("service")]
    public class ServiceSessionTests : IDisposable
    {
        /// <summary>
        /// Five outcomes: an emergency call to 110 from 101, an answered incoming call with a
        /// 12-hour time, the same caller unanswered (NA), a timed reminder on 104, and a record
        /// with the invalid date 13/45/24.
        /// </summary>
        public static readonly string[] Calls =
        {
            ServiceRecordTests.Line("02/01/24", "14:05", "101", "01", "110"),
            ServiceRecordTests.Line("02/01/24", "02:10PM", "103", "02", "<I>0398765432", duration: "00:02'00"),
            ServiceRecordTests.Line("02/01/24", "14:12", "103", "02", "<I>0398765432", "0'15", "00:00'00", "NA"),
            ServiceRecordTests.Line("02/02/24", "06:30", "104", "", "Timed Reminder/No Answer", "", ""),
            ServiceRecordTests.Line("13/45/24", "14:20", "105", "01", "0312345678"),
        };

        readonly PbxStandIn pbx;
        readonly string file = Install.Path("pbx.smdr");

        public ServiceSessionTests()
        {
            Install.FreshDatabase();
            WinService.MAX_SMDR_DATA = 100000;
            WinService.MAX_LAN_CONNECT = 8;
            WinService.MAX_RS232C_CONNECT = 1;
            WinService.MAX_TIMES_RECONNECT_LAN = 1;
            // One retry at a 1000 ms interval lets a lost PBX give up within seconds. The new slot
            // arrays drop any connection objects left by an earlier test.
            WinService.MAX_TIMES_RECONNECT_RS232C = 1;
            WinService.MAX_INTERVAL_RECONNECT_LAN = 1000;
            WinService.MAX_INTERVAL_RECONNECT_RS232C = 1000;
            WinService.MAX_LAN_WAITTIME = 2000;
            WinService.connectLan = new ConnectLAN[8];
            WinService.connectRs232 = new ConnectRS232C[1];
            File.WriteAllLines(file, Calls);
            pbx = new PbxStandIn(0, "PCCSMDR", file);
            pbx.Up();
            // Port_LAN is a text column, so the port is passed as a string.
            Install.Execute("UPDATE PBX SET name = 'PBX1', ip = '127.0.0.1', Port_LAN = @p0, Password = 'PCCSMDR' WHERE PBX_Number = 1", pbx.Port.ToString());
            // Two emergency numbers separated by a comma and a space; Calls[0] dials the first
            // one.
            Install.Execute("UPDATE Settings SET Emergency_No = '110, 119', DateFormat = 0");
            Install.Execute("INSERT INTO Contacts (ext_flag, last_name, first_name, section, phone_office, pbx_id) VALUES " +
                "(0, 'Tanaka', 'Ken', 'Sales', '101', 1), (0, 'Room', '104', 'Guests', '104', 1)");
            // Request 50 makes the service read these Settings values; TakesTheClientsRequests
            // checks this for DateFormat and Emergency_No.
            WinService.ProcessRequest(50);
        }

        public void Dispose()
        {
            pbx.Down();
            // PbxStandIn goes down first so no new session can start. Request 99 is then repeated,
            // at most 10 times and 300 ms apart, until the connecting thread has ended and every
            // LAN slot is null.
            for (int i = 0; i < 10 && ((WinService.startConnectingLANs != null && WinService.startConnectingLANs.IsAlive) || Array.Exists(WinService.connectLan, c => c != null)); i++)
            {
                WinService.ProcessRequest(99);
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Polls every 100 ms until the deadline, then checks once more, so a condition that turns
        /// true at the last moment still counts.
        /// </summary>
        public static bool Until(Func<bool> done, int seconds = 10)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (done()) return true;
            return done();
        }

        static DataTable Rows(string sql)
        {
            var table = new DataTable();
            using (var conn = Install.Open())
                new SQLiteDataAdapter(sql, conn).Fill(table);
            return table;
        }

        static long Count(string where = "1", params object[] values)
        {
            // The default where, 1, matches every row. Values bind as @p0, @p1 and so on, and
            // SQLite returns count(*) as a 64-bit integer, hence the cast to long.
            return (long)Install.Scalar("SELECT count(*) FROM SMDR WHERE " + where, values);
        }

        static string Valid()
        {
            return Install.Scalar("SELECT valid FROM PBX WHERE PBX_Number = 1").ToString();
        }

        /// <summary>The desktop client's side of 127.0.0.1:48888: sends requests, collects messages.</summary>
        public sealed class GuiClient : IDisposable
        {
            readonly TcpClient tcp = new TcpClient();
            readonly StringBuilder got = new StringBuilder();

            public GuiClient()
            {
                tcp.Connect("127.0.0.1", 48888);
                // The reader appends what arrives, decoded as UTF-8, under a lock on got, because
                // Receives reads it from the test thread. It ends when the stream ends or throws
                // an IOException, and it runs as a background thread so it never keeps the process
                // alive. The 300 ms pause lets the service take the client before the test acts.
                new Thread(() =>
                {
                    var buffer = new byte[1024];
                    int n;
                    try { while ((n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0) lock (got) got.Append(Encoding.UTF8.GetString(buffer, 0, n)); }
                    catch (IOException) { }
                }) { IsBackground = true }.Start();
                Thread.Sleep(300);
            }

            public void Send(string request)
            {
                // The byte count is request.Length, which matches because ASCII encodes each
                // character of these numeric requests as one byte. The pause lets the service act
                // before the next request.
                tcp.GetStream().Write(Encoding.ASCII.GetBytes(request), 0, request.Length);
                Thread.Sleep(300);
            }

            public bool Receives(string message, int seconds = 10)
            {
                return Until(() => { lock (got) return got.ToString().Contains(message); }, seconds);
            }

            public void Dispose() { tcp.Close(); }
        }

        [Fact]
        public void CollectsTheLinesOfASessionIntoSmdr()
        {
            // Request 98 starts the session. PbxStandIn sends its header first, so SMDR ends with
            // one row more than Calls has lines.
            WinService.ProcessRequest(98);

            Assert.True(Until(() => Count() == 1 + Calls.Length));
            Assert.Equal("1", Valid());
            Assert.NotEqual("", Install.Scalar("SELECT Last_Date FROM PBX WHERE PBX_Number = 1"));
            DataTable rows = Rows("SELECT Error, Call_Type, Date, Time, Ext, Phone_Number, Contact_Name, Section, PBX_Name, PBX_Number, Raw_Data FROM SMDR ORDER BY ID");
            Assert.Equal(PbxStandIn.Header, rows.Rows[0]["Raw_Data"]);
            // The header row is stored with Error 1 and Call_Type -1. Row 1 is the emergency call,
            // with names from Contacts and PBX1; rows 2 to 4 have types 2, 1 and 4; and the
            // 13/45/24 record is kept with Error 3 and its raw text.
            Assert.Equal(new object[] { 1L, -1L }, new[] { rows.Rows[0]["Error"], rows.Rows[0]["Call_Type"] });
            Assert.Equal(new object[] { 0L, 3L, "02/01/24", "14:05", "101", "110", "Tanaka Ken", "Sales", "PBX1", 1L },
                new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }.Select(c => rows.Rows[1][c]));
            Assert.Equal(new object[] { 2L, 1L, 4L }, new[] { 2, 3, 4 }.Select(r => rows.Rows[r]["Call_Type"]));
            Assert.Equal(new object[] { 3L, Calls[4] }, new[] { rows.Rows[5]["Error"], rows.Rows[5]["Raw_Data"] });
        }

        [Fact]
        public void AlertsTheClientOfEmergencyAndWakeUpCalls()
        {
            var earlier = new GuiClient();
            using (var client = new GuiClient())
            {
                // The first client is closed before any message goes out, so the alerts must still
                // reach the second one. Each alert is caret-separated: kind, extension, contact
                // name, date and time.
                earlier.Dispose();
                Thread.Sleep(300);
                WinService.ProcessRequest(98);
                Assert.True(client.Receives("Emergency^101^Tanaka Ken^02/01/24^14:05\r\n"));
                Assert.True(client.Receives("WakeUp^104^Room 104^02/02/24^06:30\r\n"));
            }
        }

        [Fact]
        public void RepeatInANewSessionIsSuppressedAndLogged()
        {
            // Deleting the log first means it holds only what this test writes.
            File.Delete(Install.Path("Log/Error/Duplicate_SMDR.log"));
            WinService.ProcessRequest(98);
            Assert.True(Until(() => Count() == 6));

            File.AppendAllText(file, ServiceRecordTests.Line("02/03/24", "09:00", "101", "01", "119") + "\r\n");
            pbx.Close();

            // Nine is the first 6 rows plus the new session's header, the 13/45/24 record again
            // (both Error 3 copies are kept) and the appended call. The repeats of Calls[0] to
            // Calls[3] are not stored; they are written to Duplicate_SMDR.log in order.
            Assert.True(Until(() => pbx.Sessions == 2 && Count() == 9));
            Assert.Equal(1, Count("Raw_Data = @p0", Calls[0]));
            Assert.Equal(2, Count("Error = 3"));
            string[] logged = File.ReadAllLines(Install.Path("Log/Error/Duplicate_SMDR.log"));
            Assert.Equal(new[] { Calls[0], Calls[1], Calls[2], Calls[3] }, logged);
        }

        [Fact]
        public void KeepsAtMostTheRegistNumberOfRows()
        {
            WinService.MAX_SMDR_DATA = 3;
            WinService.ProcessRequest(98);

            // With room for 3 rows, the session's 6 rows leave only IDs 4, 5 and 6, so the oldest
            // rows go first.
            Assert.True(Until(() => Count() == 3));
            Assert.Equal(new object[] { 4L, 5L, 6L }, Rows("SELECT ID FROM SMDR ORDER BY ID").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void TellsTheClientDisconnectOnceThePbxIsGoneAndRetriesEnd()
        {
            using (var client = new GuiClient())
            {
                WinService.ProcessRequest(98);
                Assert.True(Until(() => Valid() == "1" && pbx.Sessions == 1));

                pbx.Down();

                // Once PbxStandIn is down, the single retry at a 1000 ms interval fails. The
                // service then sets valid to 0, sends Disconnect^1 and clears permitReconnect, and
                // the 15 s wait allows for all of this.
                Assert.True(client.Receives("Disconnect^1\r\n", 15));
                Assert.Equal("0", Valid());
                Assert.False(WinService.connectLan[0].permitReconnect);
            }
        }

        [Fact]
        public void TellsTheClientWrongPasswordWhenThePbxRefusesTheLogin()
        {
            Install.Execute("UPDATE PBX SET Password = 'WRONG' WHERE PBX_Number = 1");
            using (var client = new GuiClient())
            {
                WinService.ProcessRequest(98);
                Assert.True(client.Receives("WrongPassword^1\r\n"));
            }
            // The login is refused, so PbxStandIn counts no session and not even the header
            // reaches SMDR.
            Assert.Equal(0, pbx.Sessions);
            Assert.Equal(0, Count());
        }

        [Fact]
        public void TakesTheClientsRequests()
        {
            Install.Execute("UPDATE Settings SET Emergency_No = '118', DateFormat = 2");
            using (var client = new GuiClient())
            {
                client.Send("50");
                Assert.True(Until(() => Settings.SMDRDateFormat == 2 && Settings.emergencyNo == "118"));

                client.Send("1");
                Assert.True(Until(() => pbx.Sessions == 1 && Valid() == "1"));

                client.Send("99");
                Assert.True(Until(() => Valid() == "0" && WinService.connectLan[0] == null));

                // After 99 has emptied slot 0, requests 3 and 98 bring PBX 1 back in a second
                // session.
                client.Send("3");
                client.Send("98");
                Assert.True(Until(() => pbx.Sessions == 2 && Valid() == "1"));

                // PBX 0 uses the serial settings. With parity 2, request 0 ends in Disconnect^0.
                // With parity 1, the serial connecting thread finishes and its connection reports
                // ParityBit 1.
                Install.Execute("UPDATE PBX SET name = 'CallServer', Port_RS = 3, Parity = 2, Stop_Bit = 2 WHERE PBX_Number = 0");
                client.Send("0");
                Assert.True(client.Receives("Disconnect^0\r\n"));

                Install.Execute("UPDATE PBX SET Parity = 1 WHERE PBX_Number = 0");
                client.Send("0");
                Assert.True(Until(() => !WinService.startConnectingRS.IsAlive));
                Assert.Equal(1, WinService.connectRs232[0].ParityBit);
            }
        }

        [Fact]
        public void LeavesAPbxAboveTheLanLimitUnconnected()
        {
            // With only two LAN slots, PBX 3 on the same port stays at valid 0 once connecting has
            // finished, while PBX 1 connects.
            WinService.MAX_LAN_CONNECT = 2;
            WinService.connectLan = new ConnectLAN[2];
            Install.Execute("UPDATE PBX SET name = 'PBX3', ip = '127.0.0.1', Port_LAN = @p0, Password = 'PCCSMDR' WHERE PBX_Number = 3", pbx.Port.ToString());

            WinService.ProcessRequest(98);

            Assert.True(Until(() => pbx.Sessions == 1 && Valid() == "1" && !WinService.startConnectingLANs.IsAlive));
            Assert.Equal("0", Install.Scalar("SELECT valid FROM PBX WHERE PBX_Number = 3").ToString());
        }

        [Fact]
        public void WaitsBetweenUnlimitedRetriesOnAPortOutOfRange()
        {
            // A retry count of 0 lets retries go on without end, and port 70000 is above 65535, so
            // every attempt fails. Finding the thread asleep in at least 5 of 10 samples taken 100
            // ms apart shows that it waits between attempts.
            WinService.MAX_TIMES_RECONNECT_LAN = 0;
            Install.Execute("UPDATE PBX SET Port_LAN = '70000' WHERE PBX_Number = 1");

            WinService.ProcessRequest(1);

            Assert.True(Until(() => WinService.connectLan[0] != null && WinService.connectLan[0].ConnectThread != null));
            Thread connect = WinService.connectLan[0].ConnectThread;
            Assert.True(Enumerable.Range(0, 10).Count(i => { Thread.Sleep(100); return connect.ThreadState == ThreadState.WaitSleepJoin; }) >= 5);
        }

        [Fact]
        public void StopsAndRestartsLanConnectionsWhenTheNetworkIsLost()
        {
            WinService.ProcessRequest(98);
            Assert.True(Until(() => pbx.Sessions == 1 && Valid() == "1"));

            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // NetworkAvailabilityEventArgs has no public constructor, so reflection builds one
            // that reports the network as lost. The private handler runs on its own thread, so
            // valid 0 and an empty slot can be checked before Join, and a second session after it.
            var lost = (NetworkAvailabilityEventArgs)Activator.CreateInstance(typeof(NetworkAvailabilityEventArgs), flags, null, new object[] { false }, null);
            var handler = new Thread(() => typeof(WinService).GetMethod("OnAvailabilityChanged", flags).Invoke(new WinService(), new object[] { null, lost }));
            handler.Start();

            Assert.True(Until(() => Valid() == "0" && WinService.connectLan[0] == null, 5));
            handler.Join();
            Assert.True(Until(() => pbx.Sessions == 2 && Valid() == "1"));
        }
    }
}
