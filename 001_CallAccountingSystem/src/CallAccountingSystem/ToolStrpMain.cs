using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// Tool strip of the main screen (Options, Exit).
    /// </summary>
    public class ToolStrpMain : ToolStrip
    {
    }
}
