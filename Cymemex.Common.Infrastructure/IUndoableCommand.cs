namespace Cymemex.Common.Infrastructure
{
    /// <summary>
    /// One step that an <see cref="UnDoRedoManager"/> can undo and redo: Execute does (or redoes) it,
    /// UnExecute reverts it.
    /// </summary>
    public interface IUndoableCommand
    {
        void Execute();

        void UnExecute();
    }
}
