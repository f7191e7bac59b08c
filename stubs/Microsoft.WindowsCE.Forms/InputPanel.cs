// Stand-in for Microsoft.WindowsCE.Forms (a device: the Windows CE soft keyboard). Plain: a desktop
// has a real keyboard, so the panel only keeps whether it was asked to show.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : System.ComponentModel.Component
    {
        public bool Enabled { get; set; }
    }
}
