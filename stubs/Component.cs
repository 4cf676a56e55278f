// Plain stand-in for the host program's controls (VisionCore.Component), which can't be had here:
// plain Windows Forms text boxes with the members that the plug-in calls.
using Kintai.VisionCore;
using System.Windows.Forms;

namespace VisionCore.Component
{
    public enum EControlType
    {
        /// <summary>The control holds a link to another step's output.</summary>
        引用,
        /// <summary>The control holds a typed value.</summary>
        数值,
    }

    /// <summary>A link control: its Text is a number or a link name.</summary>
    public class LinkControl : TextBox
    {
        public DataType DataType { get; set; }
        public EControlType ControlType { get; set; }
    }

    public class CTextBox : TextBox
    {
        public string TextStr
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
