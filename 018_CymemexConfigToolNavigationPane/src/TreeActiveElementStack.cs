/*
 * Holds one object: Push overwrites it, Pop returns it without clearing it.
 */
namespace Cymemex.ConfigTool.NavigationPane
{
    public  static class TreeActiveElementStack
    {
        static object stackObject { get; set; }

        public static object Pop()
        {
            return stackObject;
        }

        public static void Push(object stat)
        {
            stackObject = stat;
        }

    }
}
