// Stand-in for the runtime library Produire.WinControl: shows the engine's messages in a
// message box.
using System.Windows.Forms;
using Produire.TypeModel;

namespace Produire.CoreLibrary
{
    public class WinFormMessageNotifier : IMessageNotifier
    {
        public void Show(string message)
        {
            MessageBox.Show(message);
        }
    }
}
