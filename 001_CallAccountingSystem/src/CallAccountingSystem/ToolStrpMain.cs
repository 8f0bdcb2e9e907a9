using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// Tool strip of the main screen (Options, Exit). It draws no background or border of its own,
    /// so that it sits on the form's background like the rest of the screen.
    /// </summary>
    public class ToolStrpMain : ToolStrip
    {
        public ToolStrpMain()
        {
            this.Renderer = new BorderlessRenderer();
        }

        private class BorderlessRenderer : ToolStripSystemRenderer
        {
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
            }

            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
            {
            }
        }
    }
}
