// The hook handler program's own constants (namespace CYMEMEXHookHandler): the id of the logic workbench variable property that tells whether a variable may be written.
namespace CYMEMEXHookHandler
{
    public static class MainProgram
    {
        /// <summary>
        /// Property id, in the K5DB property calls on a variable, of its "writeable" flag: the text "true" or "false"
        /// (K5DBClient lists the variables holding "false" as read-only). It is kept apart from the ids the client writes
        /// beside it: 256 (user group) and 4096 (embedded).
        /// </summary>
        public const uint WriteableProperty = 512U;
    }
}
