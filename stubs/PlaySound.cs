// Stand-in for the Win32 WinMM function PlaySound, which does not exist off Windows. Same
// signature as the DllImport declaration it replaces (Sounds.cs). There is no sound card here, so
// it plays nothing and reports success, as PlaySound does for a sound it started or stopped.
namespace CallAccountingSystem
{
    public partial class Sounds
    {
        public static bool PlaySound(string fname, int mod, int flag)
        {
            return true;
        }
    }
}
