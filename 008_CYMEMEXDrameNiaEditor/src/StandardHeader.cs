/*
 * A UserControl subclass with an empty constructor and no members of its own.
 */
namespace CYMEMEX.DrameNia.Editor { public class StandardHeader : System.Windows.Controls.UserControl {
    public StandardHeader()
    { } }  }
