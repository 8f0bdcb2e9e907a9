using System;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    public partial class FormEmergency : Form
    {
        public FormEmergency(string date, string time, string ext, string extName)
        {
        }
    }
}
