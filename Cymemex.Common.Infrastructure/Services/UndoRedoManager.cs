using System;
using System.Collections.Generic;

namespace Cymemex.Common.Infrastructure.Services
{
    /// <summary>
    /// Undo and redo history of a view model. Before a change, its undo is pushed: an operation and
    /// the data that puts the previous state back (typically the old value and a setter). Undo runs
    /// the latest step's operations, newest first; since those operations go through the same setters,
    /// they push their own reverse, which becomes the redo step (and a redo's pushes become the undo
    /// step again). A push outside undo and redo clears the redo history. Pushes made inside an
    /// <see cref="UndoTransaction"/> form one step.
    /// </summary>
    public class UndoRedoManager
    {
        #region Step class
        internal sealed class Step
        {
            public Step(string description)
            {
                Description = description;
                Operations = new List<Action>();
            }

            public string Description { get; private set; }

            /// <summary>In the order they were pushed.</summary>
            public List<Action> Operations { get; private set; }
        }
        #endregion

        #region Fields

        private enum Mode { Recording, Undoing, Redoing }

        private readonly Stack<Step> undoStack = new Stack<Step>();
        private readonly Stack<Step> redoStack = new Stack<Step>();
        private readonly Stack<Step> openSteps = new Stack<Step>();
        private Mode mode = Mode.Recording;

        #endregion

        #region Public methods

        /// <summary>
        /// Records how to undo the change about to be made: <paramref name="undoOperation"/> called with
        /// <paramref name="undoData"/>.
        /// </summary>
        public void Push<T>(Action<T> undoOperation, T undoData, string description)
        {
            Action operation = () => undoOperation(undoData);
            if (openSteps.Count > 0)
            {
                openSteps.Peek().Operations.Add(operation);
                return;
            }
            Step step = new Step(description);
            step.Operations.Add(operation);
            Commit(step);
        }

        public void Undo()
        {
            if (undoStack.Count == 0)
            {
                return;
            }
            Replay(undoStack.Pop(), Mode.Undoing);
        }

        public void Redo()
        {
            if (redoStack.Count == 0)
            {
                return;
            }
            Replay(redoStack.Pop(), Mode.Redoing);
        }

        public bool CanUndo()
        {
            return undoStack.Count > 0;
        }

        public bool CanRedo()
        {
            return redoStack.Count > 0;
        }

        /// <summary>
        /// Forgets the whole history.
        /// </summary>
        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Opens a step that collects the pushes until it is closed. Inside another open step it joins
        /// that one, unless <paramref name="isolated"/>; it returns the step it opened, or null.
        /// </summary>
        internal Step BeginStep(string description, bool isolated)
        {
            if (openSteps.Count > 0 && !isolated)
            {
                return null;
            }
            Step step = new Step(description);
            openSteps.Push(step);
            return step;
        }

        /// <summary>
        /// Closes a step opened by BeginStep and records it, unless nothing was pushed in it.
        /// </summary>
        internal void EndStep(Step step)
        {
            if (step == null || openSteps.Count == 0 || openSteps.Peek() != step)
            {
                return;
            }
            openSteps.Pop();
            if (step.Operations.Count > 0)
            {
                Commit(step);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A step pushed while undoing is the redo of what was undone; otherwise it is an undo step.
        /// </summary>
        private void Commit(Step step)
        {
            if (mode == Mode.Undoing)
            {
                redoStack.Push(step);
            }
            else
            {
                undoStack.Push(step);
                if (mode == Mode.Recording)
                {
                    redoStack.Clear();
                }
            }
        }

        private void Replay(Step step, Mode replayMode)
        {
            Mode previousMode = mode;
            mode = replayMode;
            // The pushes made by the operations are collected into the reverse step.
            Step reverse = BeginStep(step.Description, true);
            try
            {
                for (int i = step.Operations.Count - 1; i >= 0; i--)
                {
                    step.Operations[i]();
                }
            }
            finally
            {
                EndStep(reverse);
                mode = previousMode;
            }
        }

        #endregion
    }
}
