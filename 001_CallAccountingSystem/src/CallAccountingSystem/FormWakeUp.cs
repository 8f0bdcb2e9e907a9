namespace CallAccountingSystem
{
    /// <summary>
    /// Pop-up for a wake-up (timed reminder) call: the emergency alert with the wake-up colours,
    /// blink and sound settings.
    /// </summary>
    public class FormWakeUp : FormEmergency
    {
        public FormWakeUp(string date, string time, string ext, string extName)
        {
            Settings objSettings = new Settings();
            objSettings.GetWakeUpFontColour();
            objSettings.GetWakeUpBGColour();
            objSettings.GetWakeUpBlinkChecked();
            objSettings.GetWakeUpSound();
            objSettings.GetWakeUpSoundSettings();
            objSettings.GetWakeUpSoundDuration();
            InitializeAlert("Wake Up Call", date, time, ext, extName, objSettings.wakeUpFontColour, objSettings.wakeUpBGColour,
                objSettings.wakeUpBlinkChecked, objSettings.wakeUpSound, objSettings.wakeUpInterval, objSettings.wakeUpRepeat,
                objSettings.wakeUpRingDuration, objSettings.wakeUpSoundDuration);
        }
    }
}
