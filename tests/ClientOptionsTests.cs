/*
 * Exercises the client's options dialog, language files, CSV auto-save and demo database against
 * fresh copies of cas.db and demo_cas.db. Dialogs are built without a message loop and driven by
 * PerformClick. Message boxes are closed and counted by a polling timer. The main form's auto-save
 * tick runs by reflection on an instance whose constructor never ran. Results are read back
 * through a new Settings, Install.Scalar and the service's static Settings, which this same
 * process hosts.
 */
extern alias client;
extern alias service;
using System;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using client::CallAccountingSystem;
using Xunit;
using ServiceSettings = service::CallAccountingSystem.Settings;
using WinService = service::CallAccountingSystem.CallAccountingSystemWinService;

namespace CallAccounting.Tests
{
    /// <summary>Client jobs C7 (options), C8 (display language), C12 (CSV auto-save), C14 (demo database).</summary>
    [Collection("service")]
    public class ClientOptionsTests
    {
        public ClientOptionsTests()
        {
            Install.FreshDatabase();
            Install.FreshDatabase("demo_cas.db");
            Install.Execute("update settings set Display_Languages = 1");
        }

        /// <summary>
        /// The search covers nested containers, and a misspelt name throws
        /// IndexOutOfRangeException.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }

        /// <summary>The OK button clicks only on a shown form.</summary>
        static void PressOK(Form form)
        {
            form.Show();
            Find<Button>(form, "btnOK").PerformClick();
            // The form is hidden again so later tests do not find it among the open forms; its
            // DialogResult is read afterwards.
            form.Hide();
        }

        static bool WaitFor(Func<bool> done)
        {
            // This waits up to 100 polls of 100 ms, about 10 s, then evaluates once more so the
            // result reflects the final state.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        /// <summary>Closes every message box the code under test shows (from any thread) and counts them.</summary>
        sealed class MessageBoxes : IDisposable
        {
            /// <summary>
            /// Timer callbacks run on pool threads and can overlap, so Count is incremented
            /// atomically.
            /// </summary>
            public int Count;
            public string Text;   // of the last one
            readonly System.Threading.Timer timer;
            public MessageBoxes() { timer = new System.Threading.Timer(_ => Close(), null, 100, 100); }
            void Close()
            {
                // The box is found by type name and its text read from a private field, since
                // neither is public. ToArray takes a snapshot because closing changes OpenForms,
                // and BeginInvoke runs Close on the box's own thread.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToArray())
                {
                    Interlocked.Increment(ref Count);
                    Text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.BeginInvoke((Action)box.Close);
                }
            }
            /// <summary>
            /// After the timer stops, a 300 ms wait and a final sweep also count a box that
            /// appeared just before.
            /// </summary>
            public void Dispose() { timer.Dispose(); Thread.Sleep(300); Close(); }
        }

        [Fact]
        public void SavedOptionsReachSettingsAndTheServiceReloadsItsCopy()
        {
            Assert.NotNull(WinService.objListener);   // the service's listener on 48888
            // Resetting the service's copy to 0 means only a reload can produce the 2 waited for
            // below.
            ServiceSettings.SMDRDateFormat = 0;
            // The first argument chooses the page the dialog opens on, the one SelectedNode
            // reports. The listener carries the save to the service; other tests pass null.
            var options = new CasOptionsFm(0, new ClientListener());
            Find<RadioButton>(options, "rbTaskbar").Checked = true;
            Find<TextBox>(options, "txtEmergencyNo").Text = "110,119";
            // Index 2 is SMDR_DATEFORMAT.YYMMDD, the value the service must end up holding.
            Find<ComboBox>(options, "cboDateFormat").SelectedIndex = 2;
            Find<Button>(options, "emergencyBGColour").BackColor = Color.Blue;
            Find<TextBox>(options, "wakeUpRepeat").Text = "7";

            PressOK(options);

            Assert.Equal(DialogResult.OK, options.DialogResult);
            // Each Get call loads its own group of fields, so only the three read here are filled.
            var settings = new Settings();
            settings.GetDisplayRadioButtonTrayChecked();
            settings.GetEmergencyBGColour();
            settings.GetWakeUpSoundSettings();
            // Choosing the taskbar button leaves the tray option unchecked.
            Assert.False(settings.displayRadioButtonTrayChecked);
            Assert.Equal(Color.Blue.ToArgb(), settings.emergencyBGColour);
            Assert.Equal(7, settings.wakeUpRepeat);
            // The service reloads on its own thread, so this polls rather than asserting at once.
            Assert.True(WaitFor(() => ServiceSettings.SMDRDateFormat == 2 && ServiceSettings.emergencyNo == "110,119"));
        }

        [Theory]
        [InlineData("emergencyRepeat", "1000")]
        [InlineData("wakeUpInterval", "-1")]
        [InlineData("emergencySoundDuration", "x")]
        public void RefusesAnAlertValueOutsideTheIniBounds(string box, string value)
        {
            var options = new CasOptionsFm(0, null);
            Find<TextBox>(options, box).Text = value;
            using (var boxes = new MessageBoxes())
            {
                PressOK(options);
                Assert.Equal(1, boxes.Count);
            }
            Assert.Equal(DialogResult.None, options.DialogResult);
            // A refused value keeps the dialog open and selects the page holding the box: page 2
            // for emergency fields, page 3 for wake-up ones.
            Assert.Equal(box.StartsWith("emergency") ? 2 : 3, options.SelectedNode);
            // Emergency_Repeat still holds 3, so a refused value saves none of the options.
            Assert.Equal(3L, Install.Scalar("select Emergency_Repeat from settings"));
        }

        [Fact]
        public void AnAddedLanguageFileTranslatesAndEnglishBringsTheTextsBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "cas-test-lang.xml");
            File.WriteAllText(file, "<language><descriptor><culture_info>de-DE</culture_info></descriptor><category name=\"main\">" +
                "<item id=\"Options\"><message>Optionen</message></item></category></language>");
            var options = new CasOptionsFm(1, null);
            Find<RadioButton>(options, "rbAdded").Checked = true;
            Find<TextBox>(options, "txtLanguageFile").Text = file;
            PressOK(options);

            // A changed language returns Retry, and the test rebuilds the dialog on the same page,
            // as its caller would.
            Assert.Equal(DialogResult.Retry, options.DialogResult);
            Assert.Equal("Optionen", new Multilingual().GetText("Options", "Options"));
            Assert.Equal("de-DE", new Multilingual().GetCultureInfo());
            options = new CasOptionsFm(options.SelectedNode, null);
            Assert.Equal("Optionen", options.Text);

            Find<RadioButton>(options, "rbPreInstalled").Checked = true;
            // Language id 1 restores the English texts, as the next assertion checks.
            Find<ComboBox>(options, "cboLanguage").SelectedValue = 1L;
            PressOK(options);

            Assert.Equal(DialogResult.Retry, options.DialogResult);
            Assert.Equal("Options", new CasOptionsFm(1, null).Text);
            // Adding the file put a copy under the install's Language folder, so that copy is the
            // one removed.
            File.Delete(Install.Path("Language/cas-test-lang.xml"));
        }

        [Fact]
        public void RefusesACorruptLanguageFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "cas-test-bad.xml");
            // The unclosed elements make the file unreadable as XML.
            File.WriteAllText(file, "<language><category>");
            var options = new CasOptionsFm(1, null);
            Find<RadioButton>(options, "rbAdded").Checked = true;
            Find<TextBox>(options, "txtLanguageFile").Text = file;
            using (var boxes = new MessageBoxes())
            {
                PressOK(options);
                Assert.Equal(1, boxes.Count);
            }
            Assert.True(Multilingual.wrongXML);
            // Display_Pre_Add stays 0, so the pre-installed language remains selected.
            Assert.Equal(0L, Install.Scalar("select Display_Pre_Add from settings"));
        }

        /// <summary>The main form's auto-save timer with only the fields its tick reads (no window, services or listener).</summary>
        static CasMainFm AutoSaveForm(DateTime due)
        {
            // Skipping the constructor creates no window or handles. SuppressFinalize keeps the
            // finalizer away from the half-built form, and the connection opens with the password
            // cas.db needs.
            var form = (CasMainFm)FormatterServices.GetUninitializedObject(typeof(CasMainFm));
            GC.SuppressFinalize(form);
            var connection = new SQLiteConnection("Data Source=" + Install.Path("cas.db"));
            connection.SetPassword(Install.Password);
            connection.Open();
            Set(form, "objLog", new client::Log(client::ConstantValue.INIPath));
            Set(form, "objSettings", new Settings());
            Set(form, "objConnection", connection);
            Set(form, "objAutoSaveTimer", new System.Windows.Forms.Timer());
            Set(form, "saveTime", due);
            return form;
        }

        static void Set(object target, string field, object value)
        {
            // A renamed field shows up here as a NullReferenceException.
            typeof(CasMainFm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static void Tick(CasMainFm form)
        {
            // An exception from the handler arrives wrapped in TargetInvocationException.
            typeof(CasMainFm).GetMethod("objAutoSaveTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>An empty auto-save folder, set daily at 00:00, and SMDR rows (Raw_Data, PBX_Number, Auto_Saved, Error, Call_Type).</summary>
        static string AutoSaveFolder(string rows)
        {
            string folder = Path.Combine(Path.GetTempPath(), "cas-autosave-test");
            // Clearing old files means the single CSV found later belongs to this run.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            Install.Execute("update settings set AutoSave_Checked = 1, AutoSave_Path = @p0, AutoSave_Frequency = 0, AutoSave_Time = '00:00'", folder);
            Install.Execute("insert into SMDR (Raw_Data, PBX_Number, Auto_Saved, Error, Call_Type) values " + rows);
            return folder;
        }

        [Fact]
        public void AnAutoSaveThatFallsDueWritesTheUnsavedRowsAndMarksThem()
        {
            // Only the two rows with Auto_Saved 0, 'first' and 'a,b', should be written; 'old' is
            // already saved.
            string folder = AutoSaveFolder("('old', 1, 1, 0, 3), ('first', 1, 0, 0, 3), ('a,b', 2, 0, 0, 3)");

            while (DateTime.Now.Second < 3) Thread.Sleep(100);   // the due time falls in this minute
            using (var boxes = new MessageBoxes())
            {
                // A due time 2 s back lies in the current minute, so this tick performs the save.
                Tick(AutoSaveForm(DateTime.Now.AddSeconds(-2)));
                // The save reports its outcome in a message box, which marks its end.
                Assert.True(WaitFor(() => boxes.Count > 0));
            }
            Assert.Equal(0L, Install.Scalar("select count(*) from SMDR where Auto_Saved = 0"));

            string csv = Directory.GetFiles(folder, "*.CSV").Single();
            Assert.Matches(@"^\d{14}\.CSV$", Path.GetFileName(csv));
            string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            // Each line is Raw_Data, then PBX_Number, joined by the culture's list separator.
            // 'a,b' is quoted only when that separator is a comma.
            Assert.Equal(new[] { "first" + sep + "1", (sep == "," ? "\"a,b\"" : "a,b") + sep + "2" }, File.ReadAllLines(csv));
        }

        /// <summary>
        /// An auto-save that cannot mark the rows as saved, as another writer holds cas.db, keeps
        /// them unsaved, leaves no CSV and says it failed.
        /// </summary>
        [Fact]
        public void AnAutoSaveThatCannotMarkTheRowsKeepsThemUnsavedAndSaysSo()
        {
            string folder = AutoSaveFolder("('first', 1, 0, 0, 3)");
            using (var writer = Install.Open())
            using (writer.BeginTransaction())
            using (var boxes = new MessageBoxes())
            {
                // The save is called directly, with the open transaction holding cas.db.
                new CSVAutoSave().preformAutoSave();
                Assert.Equal("CSV auto-save failed. The database may be corrupted.", boxes.Text);
            }
            Assert.Equal(1L, Install.Scalar("select count(*) from SMDR where Auto_Saved = 0"));
            // No CSV is left behind when the rows cannot be marked.
            Assert.Empty(Directory.GetFiles(folder));
        }

        /// <summary>Next due time at AutoSave_Time 00:00: daily, weekly (three days on), monthly on a day, monthly day 0 = the 31st.</summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 0)]
        [InlineData(2, 15)]
        [InlineData(2, 0)]
        public void ScheduleRules(int frequency, int dayOfMonth)
        {
            DateTime today = DateTime.Today;
            // This puts the weekly day three days ahead; if today is Monday (1), (1 + 3) % 7 = 4,
            // Thursday.
            int dayOfWeek = ((int)today.DayOfWeek + 3) % 7;
            Install.Execute("update settings set AutoSave_Frequency = @p0, AutoSave_DayOfWeek = @p1, AutoSave_DayOfMonth = @p2, AutoSave_Time = '00:00'",
                frequency, dayOfWeek, dayOfMonth);
            // The tick finds the due time past and only reschedules.
            var form = AutoSaveForm(DateTime.Now.AddDays(-1).AddSeconds(30));   // past, outside the save window

            Tick(form);

            // Daily gives tomorrow at 00:00, and weekly today plus three days.
            DateTime expected = today.AddDays(frequency == 0 ? 1 : 3);
            if (frequency == 2)
            {
                int day = dayOfMonth == 0 ? 31 : dayOfMonth;
                expected = DateTime.MinValue;
                // The loop takes the first month whose clipped day lies after now. With day 15 and
                // today the 20th, it moves on to next month's 15th; in a 30-day month the 31st
                // becomes the 30th.
                for (var month = new DateTime(today.Year, today.Month, 1); expected <= DateTime.Now; month = month.AddMonths(1))
                    expected = month.AddDays(Math.Min(day, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
            }
            Assert.Equal(expected, typeof(CasMainFm).GetField("saveTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
            // The stored text is DateTime.ToString() in the current culture.
            Assert.Equal(expected.ToString(), Install.Scalar("select AutoSave_DateTime from settings"));
        }

        [Fact]
        public void TheDemoDatabaseGetsTheUsersOfCasDb()
        {
            // The user is added to cas.db only, so finding them in demo_cas.db shows that the copy
            // took place.
            Install.Execute("insert into Users (username, password, retry_next, retry_count, active_session, display) values ('clerk', 'x', '', 0, '', 20)");

            // The type is looked up by name and its static method invoked with no arguments.
            typeof(CasMainFm).Assembly.GetType("CallAccountingSystem.InitializeDemo").GetMethod("initializeDemoDB").Invoke(null, null);

            using (var demo = Install.Open("demo_cas.db"))
            using (var cmd = new SQLiteCommand("select group_concat(username) from (select username from Users order by username)", demo))
                Assert.Equal("admin,clerk", cmd.ExecuteScalar());
        }
    }
}
