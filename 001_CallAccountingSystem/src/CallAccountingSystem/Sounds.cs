using System.Runtime.InteropServices;

namespace CallAccountingSystem
{
    /// <summary>
    /// this class is used to play sound.
    /// </summary>
    public partial class Sounds
    {
        Log objLog = new Log(ConstantValue.INIPath);     // log object

        #region " Sound option "
        /// <summary>
        /// These are Win32 PlaySound flags: 0x40 stops playback, 0x0001 plays asynchronously, and
        /// 0x00020000 treats the name as a file path. Combine them with bitwise OR before passing
        /// to Play.
        /// </summary>
        public int SoundPurge = 0x40,
                SoundAsync = 0x0001,
                SoundFileName = 0x00020000;
        #endregion

        #region " Sound play and stop "

        /// <summary>
        /// play sound
        /// </summary>
        /// <param name="fname"></param>
        public void Play(string fname, int SoundFlags)
        {
            // Without SoundAsync this call blocks the caller until the sound finishes.
            PlaySound(fname, 0,SoundFlags);
        }

        /// <summary>
        /// Stop palying sound
        /// </summary>
        public void StopPlay()
        {
            // Passing a null name with the purge flag stops the sound that is currently playing.
            PlaySound(null, 0, SoundPurge);
        }
        #endregion

    }
}
