using System.Windows.Forms;

namespace CallAccountingSystem
{
}
