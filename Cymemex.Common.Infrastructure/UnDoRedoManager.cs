using System.Collections.Generic;

namespace Cymemex.Common.Infrastructure
{
    /// <summary>
    /// Undo and redo history of commands that were already carried out: Push records a done command,
    /// Undo reverts the latest step and makes it redoable, Redo carries it out again. A new Push clears
    /// the redo history. The commands pushed between two marks (InsertMarkInUnDoRedo) form one step.
    /// </summary>
    public class UnDoRedoManager
    {
        #region Mark class
        /// <summary>
        /// Bound of a group of commands in the undo history; it does nothing itself.
        /// </summary>
        private sealed class Mark : IUndoableCommand
        {
            public void Execute()
            {
            }

            public void UnExecute()
            {
            }
        }
        #endregion

        #region Redo step class
        private sealed class RedoStep
        {
            public RedoStep(List<IUndoableCommand> commands, bool grouped)
            {
                Commands = commands;
                Grouped = grouped;
            }

            /// <summary>In the order they were first carried out.</summary>
            public List<IUndoableCommand> Commands { get; private set; }

            public bool Grouped { get; private set; }
        }
        #endregion

        #region Fields

        private readonly Stack<IUndoableCommand> undoStack = new Stack<IUndoableCommand>();
        private readonly Stack<RedoStep> redoStack = new Stack<RedoStep>();

        #endregion

        #region Methods

        /// <summary>
        /// Records a command whose action has already been done.
        /// </summary>
        public void Push(IUndoableCommand command)
        {
            undoStack.Push(command);
            redoStack.Clear();
        }

        /// <summary>
        /// Opens or closes a group: the commands pushed between two marks are undone and redone as one
        /// step.
        /// </summary>
        public void InsertMarkInUnDoRedo()
        {
            undoStack.Push(new Mark());
        }

        /// <summary>
        /// Reverts the latest step. A group that holds no command is skipped, so each Undo reverts
        /// something while anything is left.
        /// </summary>
        public void Undo()
        {
            while (undoStack.Count > 0)
            {
                IUndoableCommand top = undoStack.Pop();
                if (!(top is Mark))
                {
                    top.UnExecute();
                    redoStack.Push(new RedoStep(new List<IUndoableCommand> { top }, false));
                    return;
                }

                // The closing mark of a group: everything down to the opening mark is one step.
                var undone = new List<IUndoableCommand>();
                while (undoStack.Count > 0)
                {
                    IUndoableCommand command = undoStack.Pop();
                    if (command is Mark)
                    {
                        break;
                    }
                    command.UnExecute();
                    undone.Insert(0, command);
                }
                if (undone.Count > 0)
                {
                    redoStack.Push(new RedoStep(undone, true));
                    return;
                }
            }
        }

        /// <summary>
        /// Carries out again the step most recently undone.
        /// </summary>
        public void Redo()
        {
            if (redoStack.Count == 0)
            {
                return;
            }
            RedoStep step = redoStack.Pop();
            if (step.Grouped)
            {
                undoStack.Push(new Mark());
            }
            foreach (IUndoableCommand command in step.Commands)
            {
                command.Execute();
                undoStack.Push(command);
            }
            if (step.Grouped)
            {
                undoStack.Push(new Mark());
            }
        }

        public bool CanUndo()
        {
            foreach (IUndoableCommand command in undoStack)
            {
                if (!(command is Mark))
                {
                    return true;
                }
            }
            return false;
        }

        public bool CanRedo()
        {
            return redoStack.Count > 0;
        }

        /// <summary>
        /// Forgets the whole history, for example when another configuration is loaded.
        /// </summary>
        public void ClearStacks()
        {
            undoStack.Clear();
            redoStack.Clear();
        }

        #endregion
    }
}
