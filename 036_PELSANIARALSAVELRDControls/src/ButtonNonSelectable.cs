/*
 * Button subclass that turns off the Selectable style in its constructor, so the button cannot
 * take input focus.
 */
using System.Windows.Forms;

namespace PELSANIA.RALSAVEL.RD.Controls
{
    [System.ComponentModel.Description("Button without selectable style")]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class ButtonNonSelectable : Button
    {
        public ButtonNonSelectable() : base() { this.SetStyle(ControlStyles.Selectable, false); }
    }
}
