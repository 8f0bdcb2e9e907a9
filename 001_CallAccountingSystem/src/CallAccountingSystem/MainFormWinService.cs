using System.Net.Sockets;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.ServiceProcess;

namespace CallAccountingSystem
{
}
