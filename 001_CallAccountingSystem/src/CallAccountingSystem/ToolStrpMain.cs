using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// Tool strip of the main screen (Options, Exit). It draws no border of its own, so the form's
    /// background picture shows around the buttons.
    /// </summary>
    public class ToolStrpMain : ToolStrip
    {
        public ToolStrpMain()
        {
            this.Renderer = new BorderlessRenderer();
        }

        private class BorderlessRenderer : ToolStripSystemRenderer
        {
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
            {
            }
        }
    }
}
