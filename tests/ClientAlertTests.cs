/*
 * Feeds the client messages in the service's caret-separated format, one per "\r\n" line, through
 * MainWindow.FromService and checks the forms that result. Alerts open asynchronously, so each
 * check polls with MainWindow.WaitFor. Open alerts are found through Application.OpenForms, which
 * the tests share, so a test that opens alerts closes them before its window is disposed.
 */
extern alias client;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using client::CallAccountingSystem;
using Xunit;

namespace CallAccounting.Tests
{
    /// <summary>
    /// Client jobs C9 (emergency pop-up), C10 (wake-up pop-up) and C11 (PBX disconnect alert):
    /// service messages through ClientListener to CasMainFm.GetMessage.
    /// </summary>
    [Collection("service")]
    public class ClientAlertTests
    {
        public ClientAlertTests()
        {
            Install.FreshDatabase();
            // Emergency and wake-up get swapped colours, yellow on navy and navy on yellow, so
            // each theory row shows which settings columns its form read.
            Install.Execute("update settings set Emergency_FontColour = @p0, Emergency_BGColour = @p1, Emergency_BlinkChecked = 0, " +
                "WakeUp_FontColour = @p1, WakeUp_BGColour = @p0, WakeUp_BlinkChecked = 0", Color.Yellow.ToArgb(), Color.Navy.ToArgb());
        }

        /// <summary>
        /// The wake-up row expects a FormWakeUp from this filter, so that form passes `is
        /// FormEmergency` and both kinds count here.
        /// </summary>
        static Form[] Alerts() { return Application.OpenForms.Cast<Form>().Where(f => f is FormEmergency && f.Visible).ToArray(); }

        static void CloseAlerts() { foreach (Form alert in Alerts()) alert.Close(); }

        [Theory]
        [InlineData("Emergency", typeof(FormEmergency), "Yellow", "Navy")]
        [InlineData("WakeUp", typeof(FormWakeUp), "Navy", "Yellow")]
        public void ACallMessageOpensItsAlertWithTheCallInTheConfiguredColours(string kind, System.Type form, string font, string back)
        {
            using (var main = new MainWindow())
            {
                main.FromService(kind + "^101^Reception^12/13/25^15:20\r\n");
                Assert.True(MainWindow.WaitFor(() => Alerts().Length == 1));
                Form alert = Alerts()[0];
                Assert.Equal(form, alert.GetType());
                // Intersect keeps the labels' own order and drops every other label, so this
                // passes only when the four call fields appear once each, in this order.
                Assert.Equal(new[] { "101", "Reception", "12/13/25", "15:20" }, alert.Controls.OfType<Label>().Select(l => l.Text).Intersect(new[] { "101", "Reception", "12/13/25", "15:20" }));
                // Colours are compared as ARGB integers, the form the settings columns hold.
                Assert.Equal(Color.FromName(font).ToArgb(), alert.ForeColor.ToArgb());
                Assert.Equal(Color.FromName(back).ToArgb(), alert.BackColor.ToArgb());
                CloseAlerts();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]   // after the service dropped the connection and a request connected again
        public void ADisconnectMessageNamesThePbxNumber(bool dropped)
        {
            string shown = null;
            using (var main = new MainWindow())
            {
                if (dropped) main.DropAndRequest();
                // The handler is registered before the message is sent so the box cannot be
                // missed. Closing the box keeps the test from blocking.
                MainWindow.WhenShown(MainWindow.IsMessageBox, box => { shown = box.Text + ": " + MainWindow.MessageText(box); box.Close(); });
                main.FromService("Disconnect^3\r\n");
                Assert.True(MainWindow.WaitFor(() => shown != null));
            }
            // The text is checked after the window is disposed, once the handler has set it.
            Assert.Equal("Connection Failure: Unable to connect to PBX 3. Please check connection parameters.", shown);
        }

        /// <summary>[WakeUp] popup caps the emergency and wake-up alerts open together; a closed one frees its place.</summary>
        [Fact]
        public void NoMoreThanThePopupSettingAreOpenAtOnce()
        {
            var ini = new client::IniFile(client::ConstantValue.INIPath);
            // The old value is kept so the finally block can put it back for later tests.
            string popup = ini.IniReadValue("WakeUp", "popup");   // a missing file gets its defaults first
            ini.IniWriteValue("WakeUp", "popup", "2");
            try
            {
                using (var main = new MainWindow())
                {
                    main.FromService("Emergency^101^A^12/13/25^15:20\r\nWakeUp^102^B^12/13/25^15:21\r\nEmergency^103^C^12/13/25^15:22\r\n");
                    // Three alerts arrive in one read, but with popup at 2 only two open.
                    Assert.True(MainWindow.WaitFor(() => Alerts().Length == 2));

                    Alerts()[0].Close();
                    main.FromService("WakeUp^104^D^12/13/25^15:23\r\n");
                    Assert.True(MainWindow.WaitFor(() => Alerts().Any(f => f.Controls.OfType<Label>().Any(l => l.Text == "104"))));
                    // The count stays at the cap of 2 after the fourth message fills the freed
                    // place.
                    Assert.Equal(2, Alerts().Length);
                    CloseAlerts();
                }
            }
            finally
            {
                ini.IniWriteValue("WakeUp", "popup", popup);
            }
        }
    }
}
