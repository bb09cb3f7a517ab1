using System.Windows.Controls;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// One row of the ordering dialog (ElementOrder): a page, diagram or drawing object with its
    /// order, texts and either an image of it (Rep) or an enabled flag. Code lets the caller match
    /// the row back to its object after the dialog.
    /// </summary>
    public class ElementDataOrder
    {
        public int Order;
        public string ID;
        public string Name;
        public string Desc;
        public string Info;
        public bool Enabled;
        public Image Rep;
        public int Code;

        public ElementDataOrder(int order, string id, string name, string desc, string info, bool enabled)
        {
            Order = order;
            ID = id;
            Name = name;
            Desc = desc;
            Info = info;
            Enabled = enabled;
            Rep = null;
        }

        /// <summary>
        /// A row shown by its image; such rows are always enabled.
        /// </summary>
        public ElementDataOrder(int order, string id, string name, string desc, string info, Image rep)
            : this(order, id, name, desc, info, true)
        {
            Rep = rep;
        }
    }
}
