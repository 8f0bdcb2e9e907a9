/*
 * Builds the alert pop-up and runs its blink and sound from one half-second timer. The public
 * constructor or a subclass reads the settings, then calls InitializeAlert. InitializeAlert fills
 * the labels, translates the control texts, stores the colours and timing, and hooks the tick
 * handler to both the timer and the Shown event. Each tick works out from the elapsed seconds
 * whether to swap colours and whether the sound should be on. Closing the form stops the timer and
 * any sound, then disposes the timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// Pop-up for an emergency call reported by the service: extension, name, date and time in the
    /// alert colours of the settings. It is shown modeless and stays until the user closes it;
    /// closing raises FormClosed once, which PopOutCounter counts.
    /// </summary>
    public class FormEmergency : Form
    {
        Sounds objSounds = new Sounds();                  // sound player
        Timer objAlertTimer = new Timer();                // blink and sound steps, every 0.5 s
        Log objLog = new Log(ConstantValue.INIPath);      // log object

        private Color fontColour, bgColour;
        private bool blinkChecked, soundOn;
        private string sound;
        private int interval, repeat, ringDuration;
        /// <summary>
        /// seconds is the elapsed time, raised by 0.5 at the end of each tick. soundOn records
        /// whether playback was started and not yet stopped.
        /// </summary>
        private double soundDuration, seconds;

        private Label lblTitle;
        private Label lblExt;
        private Label lblExtValue;
        private Label lblName;
        private Label lblNameValue;
        private Label lblDate;
        private Label lblDateValue;
        private Label lblTime;
        private Label lblTimeValue;
        private Button btnOK;

        public FormEmergency(string date, string time, string ext, string extName)
        {
            // Each Get call loads one group of values into the Settings fields, and those fields
            // are read only after all the calls.
            Settings objSettings = new Settings();
            objSettings.GetEmergencyFontColour();
            objSettings.GetEmergencyBGColour();
            objSettings.GetEmergencyBlinkChecked();
            objSettings.GetEmergencySound();
            objSettings.GetEmergencySoundSettings();
            objSettings.GetEmergencySoundDuration();
            InitializeAlert("Emergency Call", date, time, ext, extName, objSettings.emergencyFontColour, objSettings.emergencyBGColour,
                objSettings.emergencyBlinkChecked, objSettings.emergencySound, objSettings.emergencyInterval, objSettings.emergencyRepeat,
                objSettings.emergencyRingDuration, objSettings.emergencySoundDuration);
        }

        /// <summary>
        /// For FormWakeUp, which shows the same alert with the wake-up settings.
        /// </summary>
        protected FormEmergency()
        {
        }

        /// <summary>
        /// Colours are ARGB values. The alert blinks (swaps its two colours) for ringDuration
        /// seconds when blink is checked. The sound plays repeat times, each time for soundDuration
        /// seconds with interval seconds between.
        /// </summary>
        protected void InitializeAlert(string title, string date, string time, string ext, string extName, int fontColour, int bgColour,
            bool blinkChecked, string sound, int interval, int repeat, int ringDuration, double soundDuration)
        {
            objLog.Debug("Alert Screen", "InitializeAlert", "67", title + " : " + ext + " " + extName + " " + date + " " + time);
            InitializeComponent();
            Multilingual objMultilingual = new Multilingual();
            lblTitle.Text = title;
            // A control's current text is both the lookup key and the fallback for GetText. The
            // title is set first so it is translated too. The value labels are still empty here
            // and are filled after the loop, so their values are never translated.
            foreach (Control objControl in this.Controls)
            {
                objControl.Text = objMultilingual.GetText(objControl.Text, objControl.Text);
            }
            this.Text = lblTitle.Text;
            lblExtValue.Text = ext;
            lblNameValue.Text = extName;
            lblDateValue.Text = date;
            lblTimeValue.Text = time;

            this.fontColour = Color.FromArgb(fontColour);
            this.bgColour = Color.FromArgb(bgColour);
            this.blinkChecked = blinkChecked;
            this.sound = sound;
            this.interval = interval;
            this.repeat = repeat;
            this.ringDuration = ringDuration;
            this.soundDuration = soundDuration;
            ForeColor = this.fontColour;
            BackColor = this.bgColour;

            objAlertTimer.Interval = 500;
            objAlertTimer.Tick += new EventHandler(objAlertTimer_Tick);
            // Shown also runs the tick handler, so the first blink and sound step happens as the
            // form appears, not 0.5 s later. That handler is what starts the timer.
            this.Shown += new EventHandler(objAlertTimer_Tick);
            this.FormClosed += new FormClosedEventHandler(FormEmergency_FormClosed);
        }

        private void objAlertTimer_Tick(object sender, EventArgs e)
        {
            // Blinking swaps the current colours on each tick while seconds is below ringDuration.
            // After that, the configured colours are put back, so the form ends in its normal
            // colours.
            if (blinkChecked && seconds < ringDuration)
            {
                Color objColour = BackColor;
                BackColor = ForeColor;
                ForeColor = objColour;
            }
            else
            {
                ForeColor = fontColour;
                BackColor = bgColour;
            }

            // Each cycle lasts soundDuration plus interval seconds. For example, with
            // soundDuration 2, interval 3 and repeat 2, each cycle is 5 s. At 6.5 s, play is 1 and
            // the offset is 1.5, which is below 2, so the sound is playing. At 8 s the offset is
            // 3, so it is silent. From 10 s on, play equals repeat, so it stays silent.
            int play = (int)(seconds / (soundDuration + interval));
            bool playing = play < repeat && seconds - play * (soundDuration + interval) < soundDuration;
            // Play or StopPlay is called only when the state changes, so a running sound is not
            // restarted on every tick.
            if (playing && !soundOn)
                objSounds.Play(sound, objSounds.SoundAsync | objSounds.SoundFileName);
            else if (!playing && soundOn)
                objSounds.StopPlay();
            soundOn = playing;

            // The timer stops once all repeats are done and the blink time is over. With the
            // numbers above and ringDuration 4, it stops on the tick at 10 s.
            if (play >= repeat && seconds >= ringDuration)
                objAlertTimer.Stop();
            else
                objAlertTimer.Start();
            seconds += objAlertTimer.Interval / 1000.0;
        }

        private void FormEmergency_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer is stopped first so that no tick runs after the sound is stopped and the
            // timer disposed.
            objAlertTimer.Stop();
            if (soundOn)
                objSounds.StopPlay();
            objAlertTimer.Dispose();
        }

        private Label NewLabel(int left, int top, string text)
        {
            Label objLabel = new Label();
            objLabel.AutoSize = true;
            // A transparent background lets the blinking form colour show behind each label.
            objLabel.BackColor = Color.Transparent;
            objLabel.Location = new Point(left, top);
            objLabel.Text = text;
            return objLabel;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.lblTitle = new Label();
            this.lblTitle.BackColor = Color.Transparent;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.lblTitle.Location = new Point(0, 10);
            this.lblTitle.Size = new Size(340, 30);
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            this.lblExt = NewLabel(40, 55, "Extension :");
            this.lblExtValue = NewLabel(150, 55, "");
            this.lblName = NewLabel(40, 80, "Name :");
            this.lblNameValue = NewLabel(150, 80, "");
            this.lblDate = NewLabel(40, 105, "Date :");
            this.lblDateValue = NewLabel(150, 105, "");
            this.lblTime = NewLabel(40, 130, "Time :");
            this.lblTimeValue = NewLabel(150, 130, "");
            this.btnOK = new Button();
            this.btnOK.BackColor = SystemColors.Control;
            this.btnOK.ForeColor = SystemColors.ControlText;
            this.btnOK.Location = new Point(130, 165);
            this.btnOK.Size = new Size(80, 25);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(btnOK_Click);
            this.AcceptButton = this.btnOK;
            this.ClientSize = new Size(340, 205);
            this.Controls.AddRange(new Control[] { lblTitle, lblExt, lblExtValue, lblName, lblNameValue, lblDate, lblDateValue,
                lblTime, lblTimeValue, btnOK });
            this.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
