using System;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// Options dialog of the Call Accounting System
    /// </summary>
    public class CasOptionsFm : System.Windows.Forms.Form
    {
        public int SelectedNode;

        public CasOptionsFm(int selectedTabIndex, ClientListener listener)
        {
            SelectedNode = selectedTabIndex;
        }
    }
}
