using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// One of the four number fields of CIPTextBox. Pasting is refused (WM_PASTE), so a field only
    /// takes what CIPTextBox's key handlers let through.
    /// </summary>
    public class CIPSubTextBox : TextBox
    {
        private const int WM_PASTE = 770;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PASTE)
                return;
            base.WndProc(ref m);
        }
    }
}
