/*
 * Covers service start-up and its helpers outside a PBX session: OnStart when the licence limits
 * are zero, a second listener on a port already in use, the error log without its settings file,
 * and the parse of CallLine. CallLine is the fixed 80-column record that WebChargeTests also
 * prices under other dates. Every test starts from a rebuilt cas.db.
 */
extern alias service;
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using service::CallAccountingSystem;
using Xunit;

namespace CallAccounting.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        public const string CallLine = "02/01/24 14:05     101 01 0312345678                0'05 00:01'23 1234          ";

        public ServiceTests() { Install.FreshDatabase(); }

        [Fact]
        public void StartOnExpiredLicenceConnectsNothingAndListens()
        {
            CallAccountingSystemWinService.MAX_LAN_CONNECT = 0;
            CallAccountingSystemWinService.connectLan = null;
            var svc = new CallAccountingSystemWinService();
            // OnStart is protected, so it is called through reflection. Afterwards CAS.DAT exists
            // and IsExpired reports expiry, yet the limit stays 0, no LAN slots are made, and the
            // listener on 48888 still accepts a client.
            typeof(CallAccountingSystemWinService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(svc, new object[] { new string[0] });

            Assert.True(File.Exists(Install.Path("CAS.DAT")));
            Assert.True(new IsExpired().Expire);
            Assert.Equal(0, CallAccountingSystemWinService.MAX_LAN_CONNECT);
            Assert.Null(CallAccountingSystemWinService.connectLan);
            using (var client = new TcpClient())
            {
                client.Connect("127.0.0.1", 48888);
                Assert.True(client.Connected);
            }
        }

        [Fact]
        public void ListenerThatCannotListenEndsItsThread()
        {
            Assert.NotNull(CallAccountingSystemWinService.objListener);
            // The assert before this line checks that the service's listener exists. A second
            // ServerListener then cannot bind the same port, and its private listen thread has to
            // end within 5 s.
            var second = new ServerListener();
            var thread = (Thread)typeof(ServerListener).GetField("listenThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(second);
            Assert.True(ServiceSessionTests.Until(() => !thread.IsAlive, 5));
        }

        [Fact]
        public void ErrorLogWithoutSettingsFileKeepsEarlierEntries()
        {
            var log = new service::Log(Install.Path("missing.ini"));
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            // Both GUID entries remain in errorlog.txt, so the second write appends rather than
            // replacing the first. GUIDs keep the entries apart from any older log text.
            log.Error("test", "", first);
            log.Error("test", "", second);
            string text = File.ReadAllText(Install.Path("Log/Error/WebServer/errorlog.txt"));
            Assert.Contains(first, text);
            Assert.Contains(second, text);
        }

        [Fact]
        public void ParsesAnEightyColumnCallRecord()
        {
            CallAccountingSystemWinService.MAX_LAN_CONNECT = 8;
            Settings.SMDRDateFormat = 0;
            ManipulateSMDR.IsSMDRTypeA = true;
            var smdr = new ManipulateSMDR();
            smdr.PBX_Number = 1;

            smdr.ProcessSMDR(CallLine);

            Assert.Equal(0, smdr.Error);
            Assert.Equal(3, smdr.Call_Type);
            Assert.Equal("02/01/24", smdr.Date);
            Assert.Equal("14:05", smdr.Time);
            Assert.Equal("202402011405", smdr.SortDateTime);
            Assert.Equal("101", smdr.Ext);
            Assert.Equal("01", smdr.CO);
            Assert.Equal("0312345678", smdr.Phone_Number);
            Assert.Equal("0'05", smdr.Ring);
            Assert.Equal("00:01'23", smdr.Duration);
            // Date_Time is the record's date and time as a Windows file time, counted as UTC.
            Assert.Equal(new DateTime(2024, 2, 1, 14, 5, 0, DateTimeKind.Utc).ToFileTimeUtc(), smdr.Date_Time);
        }
    }
}
