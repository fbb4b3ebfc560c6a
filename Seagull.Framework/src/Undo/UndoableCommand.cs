/*
 * Provides a disposable scope that suppresses an undo/redo operation and a composite command that
 * runs a list of undoable commands as one unit.
 */
using System;
using System.Collections.Generic;

namespace Seagull.Framework.Undo
{
    public class UndoRedoSuppressor : IDisposable
    {
        private UndoRedoOperation _undoRedoOperation;
        private bool _suppressed;

        /// <summary>Initializes a new instance of the UndoRedoSuppressor class</summary>
        public UndoRedoSuppressor(UndoRedoOperation undoRedo)
        {
            _undoRedoOperation = undoRedo;

            // The previous Suppressed value is saved so Dispose restores it instead of forcing
            // false; nested suppressors therefore unwind correctly, the inner restoring true and
            // the outer the original value. A null operation makes both steps no-ops.
            if (_undoRedoOperation != null)
            {
                _suppressed = _undoRedoOperation.Suppressed;
                _undoRedoOperation.Suppressed = true;
            }
        }
        public void Dispose()
        {
            if (_undoRedoOperation != null)
            {
                _undoRedoOperation.Suppressed = _suppressed;
            }
        }
    }

    public class UndoableCommandGroup : IUndoableCommand
    {
        private List<IUndoableCommand> _commandGroup;

        public UndoableCommandGroup()
        {
            _commandGroup = new List<IUndoableCommand>();
            IsMinor = false;
        }

        public int Count { get { return _commandGroup.Count; } }

        public void Add(IUndoableCommand command)
        {
            _commandGroup.Add(command);
        }
        public void Clear()
        {
            _commandGroup.Clear();
        }
        public void Insert(int index, IUndoableCommand command)
        {
            _commandGroup.Insert(index, command);
        }
        public void RemoveAt(int index)
        {
            _commandGroup.RemoveAt(index);
        }

        #region IUndoableCommand Members

        public IUndoableCommand this[int index]
        {
            get { return _commandGroup[index]; }
            set { _commandGroup[index] = value; }
        }

        public bool IsMinor { get; set; }

        /// <summary>
        /// Runs commands in list order; if one throws, the rest are skipped and those already run
        /// stay executed.
        /// </summary>
        public void Execute()
        {
            foreach (IUndoableCommand cmd in _commandGroup)
            {
                cmd.Execute();
            }
        }

        public void Unexecute()
        {
            // Undoes in reverse order so each command is reversed only after the commands added
            // after it, which may depend on its effects; A, B, C unexecutes as C, B, A.
            for (int i = _commandGroup.Count - 1; i >= 0; i--)
            {
                _commandGroup[i].Unexecute();
            }
        }

        #endregion IUndoableCommand Members

        #region IUndoableCommand Actions

        public Action<IUndoableCommand> CommandExecuted { get; set; }
        public Action<IUndoableCommand> CommandUnExecuted { get; set; }

        #endregion IUndoableCommand Actions
    }
}
