/*
 * Designer for DecimalBox that adds a smart-tag panel with two entries, each showing a message
 * box. The action list collection is built on the first read of ActionLists and cached in a field
 * for later reads.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace PELSANIA.RALSAVEL.RD.Controls
{
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class DecimalBoxDesigner : System.Windows.Forms.Design.ControlDesigner
    {
        internal class DecimalBoxActionList : DesignerActionList
        {
            public DecimalBoxActionList(IComponent component) : base(component)
            { }
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection Items = new DesignerActionItemCollection();
                // The method is found by its name string on this list, so renaming AboutControl or
                // AboutAuthor needs the string changed too; the true flag also lists the item as a
                // designer verb.
                Items.Add(new DesignerActionMethodItem(this, "AboutControl", "About", true));
                Items.Add(new DesignerActionMethodItem(this, "AboutAuthor", "Author", true));
                return Items;
            }
            void AboutControl()
            {
                MessageBox.Show("DecimalBox is a Control for input decimal value");
            }
            void AboutAuthor()
            {
                MessageBox.Show("DecimalBox is written by Jan Nowak");
            }
        }
        private DesignerActionListCollection actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (actionLists == null)
                {
                    actionLists = new DesignerActionListCollection();
                    actionLists.Add(new DecimalBoxActionList(base.Component));
                }
                return actionLists;
            }
        }
    }
}
