using System.Windows.Forms;

namespace UsbUirt
{
    public partial class ResultDialog : Form
    {

    }
}
