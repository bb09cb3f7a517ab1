using System;

namespace Cymemex.Common.Infrastructure.Services
{
    /// <summary>
    /// Makes everything pushed to an <see cref="UndoRedoManager"/> during a using block one undo step,
    /// for example <c>using (new UndoTransaction(UndoRedo, "AutoMap", true)) { ... }</c>. A transaction
    /// opened inside another one joins it, unless it is isolated: then it is recorded as a step of its
    /// own when it ends.
    /// </summary>
    public class UndoTransaction : IDisposable
    {
        private readonly UndoRedoManager manager;
        private UndoRedoManager.Step step;

        public UndoTransaction(UndoRedoManager manager, string description, bool isolated)
        {
            this.manager = manager;
            step = manager.BeginStep(description, isolated);
        }

        public void Dispose()
        {
            manager.EndStep(step);
            step = null;
        }
    }
}
