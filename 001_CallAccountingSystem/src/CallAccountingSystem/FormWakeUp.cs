using System;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    public partial class FormWakeUp : Form
    {
        public FormWakeUp(string date, string time, string ext, string extName)
        {
        }
    }
}
