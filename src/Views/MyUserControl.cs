using System.Windows.Controls;

namespace RalbeNia.Views
{
    /// <summary>
    /// Base of the measuring views: SerialPortHelper hands them the received data, and PageManager
    /// stops them when another page is loaded.
    /// </summary>
    public class MyUserControl : UserControl
    {
        public virtual void ReveiceComData(byte[] bufSend)
        {
        }

        public virtual void Stop()
        {
        }
    }
}
